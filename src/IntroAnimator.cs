/*
 * Runs the intro sequence: a typewriter text reveal driven by Update, and a chain of animator
 * states advanced by taps through ContinueIntro. The sequence begins from LoginGuest or, once the
 * Facebook login event reports success, from LoginFB; both play IntroStart. The AnimateFirst,
 * Second and ThirdText methods set which localized line Update reveals, and Play records the
 * current state name so ContinueIntro can pick the next one. After the last state the shipyard
 * hidden in Awake is shown again and the server login continues.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Facebook.Unity;

public class IntroAnimator : MonoBehaviour 
{
    [SerializeField] private Text m_text;
    [SerializeField] private Animator m_animator;
    [SerializeField] private Animator m_tapToContinue;
    [SerializeField] private GameObject m_loadingCircle;

    /// <summary>
    /// Count of revealed characters; it keeps growing past the text length, so Update clamps it.
    /// </summary>
    private int m_currentTextShownLength;

    private List<string> m_texts = new List<string>();
    private string m_currentText = string.Empty;
    private float m_timer;
    private float m_textShowTick = 0.01f;
    private string m_animation = string.Empty;
    private Shipyard m_shipyard;

    // Use this for initialization
    private void Awake()
    {
        m_shipyard = BehaviourSingleton<Shipyard>.Instance;
        m_shipyard.gameObject.SetActive(false);

        m_loadingCircle.SetActive(false);
        m_tapToContinue.gameObject.SetActive(false);
    }
	
	// Update is called once per frame
	private void Update () 
    {
        // Adds one character per tick, but a frame longer than the 0.01 s tick still adds only
        // one, so at 60 fps (about 0.0167 s a frame) the rate is about 60 characters a second.
        m_timer -= Time.deltaTime;
        if (m_timer < 0.0f)
        {
            m_timer = m_textShowTick;
            m_currentTextShownLength++;
            // Fires only on exact equality, so the prompt plays once per text; ContinueIntro plays
            // it itself when it jumps past this value.
            if (m_currentTextShownLength == m_currentText.Length)
            {
                m_tapToContinue.Play("Show");
            }
        }

        int shownLength = m_currentTextShownLength;
        if (shownLength > m_currentText.Length)
        {
            shownLength = m_currentText.Length;
        }
        m_text.text = m_currentText.Substring(0, shownLength);
	}

    public void AnimateFirstText()
    {
        m_currentText = BehaviourSingleton<Utils.Localizer>.Instance.Convert("%INTRO_TEXT_1%");
        m_currentTextShownLength = 1;
    }

    public void AnimateSecondText()
    {
        m_currentText = BehaviourSingleton<Utils.Localizer>.Instance.Convert("%INTRO_TEXT_2%");
        m_currentTextShownLength = 1;
    }

    public void AnimateThirdText()
    {
        m_currentText = BehaviourSingleton<Utils.Localizer>.Instance.Convert("%INTRO_TEXT_3%");
        m_currentTextShownLength = 1;
    }

    private void Play(string animation)
    {
        m_animation = animation;
        m_animator.Play(animation);
    }

    public void ContinueIntro()
    {
        // A first tap on a partly shown text reveals all of it; a later tap moves to the next
        // animator state.
        if (m_currentTextShownLength < m_currentText.Length)
        {
            m_tapToContinue.Play("Show");
            m_currentTextShownLength = m_currentText.Length;
        }
        else
        {
            m_tapToContinue.Play("Hide");

            // Clearing the text stops the reveal until an Animate method sets new text.
            m_currentText = string.Empty;
            m_currentTextShownLength = 0;
            if (m_animation.Equals("IntroStart"))
            {
                Play("IntroContinueZoom");
            }
            else if (m_animation.Equals("IntroContinueZoom"))
            {
                Play("IntroContinueStation");
            }
            else if (m_animation.Equals("IntroContinueStation"))
            {
                Play("IntroStationText");
            }
            else if (m_animation.Equals("IntroStationText"))
            {
                // Marks the intro as seen, on the server too, before the server login goes on.
                BehaviourSingleton<Achievements>.Instance.Set("IntroShown", 1);
                BehaviourSingleton<Achievements>.Instance.UploadFile();
                BehaviourSingleton<UI.Doors>.Instance.Close();
                m_shipyard.gameObject.SetActive(true);
                BehaviourSingleton<ServerManager>.Instance.ContinueLogin();
            }
        }
    }

    public void LoginFB()
    {
        BehaviourSingleton<UI.Popup.PopupManager>.Instance.ShowLoadPopup();
        // Attached before the login call so the result is not missed; OnFBLogin detaches it so it
        // runs once.
        EventManager.Attach<ServerManager.FBLoginEvent>(OnFBLogin);
        BehaviourSingleton<ServerManager>.Instance.FacebookLogin();
    }

    private void OnFBLogin(ServerManager.FBLoginEvent e)
    {
        EventManager.Detach<ServerManager.FBLoginEvent>(OnFBLogin);
        BehaviourSingleton<UI.Popup.PopupManager>.Instance.HideLoadPopup();
        if (e.success)
        {
            BehaviourSingleton<AnalyticsManager>.Instance.TrackFacebookLogin("LandingScreen");
            m_tapToContinue.gameObject.SetActive(true);
            Play("IntroStart");
        }
        else
        {
            BehaviourSingleton<UI.Popup.PopupManager>.Instance.ShowOkPopup("%LOGIN_FAILED%", "%LOGIN_FAILED_MESSAGE%", "%OK%", null);
        }
    }

    public void LoginGuest()
    {
        PlayerPrefs.SetString("NewShip", string.Empty);
        m_tapToContinue.gameObject.SetActive(true);
        Play("IntroStart");
    }
}
