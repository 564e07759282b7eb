/*
 * Backs the options screen: the toggles start from the stored settings, and their handlers write
 * changes back, applying sound through AudioManager and reporting expert view to analytics. The
 * Facebook button logs out when logged in, and otherwise logs in and listens once for the result.
 */
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using Audio;
using UI.Popup;
using Utils;

public class Options:MonoBehaviour
{
	
	[SerializeField]
	private Toggle m_soundToggle;
	[SerializeField]
	private Toggle m_expertToggle;
	[SerializeField]
	private Credits m_creditsPopup;
	[SerializeField]
	private Text m_facebookLabel;
	
	void Start()
	{
		m_soundToggle.isOn = BehaviourSingleton<Settings>.Instance.soundEnabled;
		m_expertToggle.isOn = BehaviourSingleton<Settings>.Instance.expertModuleView;
	}
	
	void Update()
	{
		// Refreshed every frame so the label follows login changes made anywhere.
		if(FB.IsLoggedIn) {
			m_facebookLabel.text = BehaviourSingleton<Localizer>.Instance.Convert ("%CONNECTED%");
		} else {
			m_facebookLabel.text = BehaviourSingleton<Localizer>.Instance.Convert ("%CONNECT%");
		}
	}
	
	public void ToggleSound()
	{
		BehaviourSingleton<Settings>.Instance.soundEnabled = m_soundToggle.isOn;
		BehaviourSingleton<AudioManager>.Instance.SetSoundEnabled(BehaviourSingleton<Settings>.Instance.soundEnabled);
	}
	
	public void ShowCredits()
	{
		// The popup manager's result is cast back to Credits to start its rolling.
		Credits cred = (Credits)BehaviourSingleton<PopupManager>.Instance.InstantiateCustom(m_creditsPopup);
		cred.StartRolling ();
	}
	
	public void ToggleExpertModuleView()
	{
		BehaviourSingleton<Settings>.Instance.expertModuleView = m_expertToggle.isOn;
		BehaviourSingleton<AnalyticsManager>.Instance.TrackExpertView(m_expertToggle.isOn);
	}
	
	public void ConnectToFB()
	{
		if(FB.IsLoggedIn) {
			BehaviourSingleton<ServerManager>.Instance.Logout();
		} else {
			EventManager.Attach<ServerManager.FBLoginEvent>(OnFBLogin);
			BehaviourSingleton<ServerManager>.Instance.FacebookLogin();
		}
	}
	
	private void OnFBLogin(ServerManager.FBLoginEvent e)
	{
		// Detached on arrival, so the handler runs once per attach made in ConnectToFB; analytics
		// records only successful logins.
		EventManager.Detach<ServerManager.FBLoginEvent>(OnFBLogin);
		
		if(e.success) {
			BehaviourSingleton<AnalyticsManager>.Instance.TrackFacebookLogin("Options");
		}
	}
	
}
