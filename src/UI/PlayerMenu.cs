/*
 * Runs the main menu's panel switching along with its start-up and resume checks. Every GoTo
 * method first calls DisableAll, which hides all panels, destroys the shipyard's ships and resets
 * every button to its inactive sprite. It then shows one panel and marks that panel's button
 * active. Start opens the shipyard, applies the first-time flow's menu limits and may show a
 * retention summary or a one-time rating prompt. Update handles the back key, and
 * OnApplicationPause logs in again after a resume.
 */
using UnityEngine;
using UnityEngine.UI;
using ShipBuilding.Modules;
using DG.Tweening;
using Holoville.HOTween;
using UI.Popup;

namespace UI {
	public class PlayerMenu : NonPersistentSingleton<PlayerMenu> {
		[SerializeField]
		private GameObject m_techTree;
		[SerializeField]
		private GameObject m_social;
		[SerializeField]
		private GameObject m_leaderboards;
		[SerializeField]
		private GameObject m_profile;
		[SerializeField]
		private GameObject m_options;
		[SerializeField]
		private GameObject m_menuBar;
		[SerializeField]
		private GameObject m_ffa;
		[SerializeField]
		private GameObject m_ffaBattle;


		[SerializeField]
		private ShipyardUI m_shipyard;

		[SerializeField]
		private RectTransform m_mainBarTransform;

		[SerializeField]
		private UI.Popup.RetentionPopup m_retentionPopupPrefab;

		[SerializeField]
		private Button m_profileButton;
		[SerializeField]
		private Button m_shipyardButton;
		[SerializeField]
		private Button m_socialButton;
		[SerializeField]
		private Button m_leaderboardButton;
		[SerializeField]
		private Button m_teachTreeButton;
		[SerializeField]
		private Button m_optionsButton;
		[SerializeField]
		private Button m_techTreeButton;
		[SerializeField]
		private Button m_ffaButton;

		[SerializeField]
		private Sprite m_profileActive;
		[SerializeField]
		private Sprite m_profileInactive;
		[SerializeField]
		private Sprite m_shipyardActive;
		[SerializeField]
		private Sprite m_shipyardInactive;
		[SerializeField]
		private Sprite m_socialActive;
		[SerializeField]
		private Sprite m_socialInactive;
		[SerializeField]
		private Sprite m_leaderboardActive;
		[SerializeField]
		private Sprite m_leaderboardInactive;
		[SerializeField]
		private Sprite m_techTreeActive;
		[SerializeField]
		private Sprite m_techTreeInactive;
		[SerializeField]
		private Sprite m_optionsActive;
		[SerializeField]
		private Sprite m_optionsInactive;
		[SerializeField]
		private Sprite m_ffaActive;
		[SerializeField]
		private Sprite m_ffaInactive;

		void Start () {
			GoToShipyard ();
			SetupButtons ();

			// Counts wins and losses and sums the money from ServerManager's retentionBattles; the
			// popup appears only if there was at least one battle.
			int wins = 0, losses = 0;
			long softCount = 0, xpCount = 0;
			foreach (var battle in ServerManager.Instance.retentionBattles) {
				if (battle.result)
					wins++;
				else
					losses++;
				softCount += battle.rewardMoney;
				xpCount += battle.rewardXP;
			}
			if (wins > 0 || losses > 0) {
				var popup = Instantiate (m_retentionPopupPrefab);
				popup.wins = wins;
				popup.losses = losses;
				popup.softCount = softCount;

				PopupManager.Instance.ShowCustomPopup (popup, false);
			}

			// From level 9 the rating prompt is shown once; the PlayerPrefs key is set before it
			// is shown, so it never appears again.
			if (PlayerData.playerLevel >= 9) {
				if (!PlayerPrefs.HasKey ("RatePopupSeen")) {
					PlayerPrefs.SetInt ("RatePopupSeen", 1);
					PopupManager.Instance.ShowRateGamePopup ("%RATE_TITLE%", "%RATE_MESSAGE%", "%RATE_OK%", "%RATE_NO%", OpenAndroidLink, null);
				}
			}
		}

		public void OpenAndroidLink() {
			Application.OpenURL("market://details?id=YOUR_ANDROID_APP_ID");
		}

		public void OpenIosLink() {
			Application.OpenURL("itms-apps://itunes.apple.com/app/idYOUR_IOS_APP_ID");
		}

		void Update() {
			// The free-for-all timer counts down every frame, whichever panel is shown.
			PlayerData.FFATimer -= Time.deltaTime;
			// The back key returns to the shipyard from any other panel and closes closable
			// popups, unless a load is in progress or the free-for-all battle is open. On the
			// shipyard itself it does nothing.
			if (Input.GetKeyDown (KeyCode.Escape)) {
				if (m_shipyard == null || !m_shipyard.gameObject.activeSelf) {
					if (!PopupManager.Instance.IsLoading() && !m_ffaBattle.activeSelf) {
						PopupManager.Instance.CloseAllClosable();
						GoToShipyard();
					}
				}
			}
		}

		void OnApplicationPause (bool pauseStatus) {
			// This acts only after the first-time flow is done, and only on resume with the
			// shipyard missing, hidden or reporting isBuildDeactive. The doors then close and a
			// fresh login follows, unless the shop is open or fbLoginGoingOn is set, in which case
			// only the timers are fetched again.
			if (FirstTimeFlow.Instance.GetCurrentState () >= FirstTimeFlow.FlowState.AllDone) {
				if (m_shipyard == null || !m_shipyard.gameObject.activeSelf || m_shipyard.isBuildDeactive()) {
					if (!pauseStatus) {
                        if (!ShopPopup.shopOpen && !ServerManager.Instance.fbLoginGoingOn) {
							Doors.Instance.CloseWithCallback(OnDoorsClosed);
						} else {
							ServerManager.Instance.FetchTimers();
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs as the doors' close callback, so login starts only after the close finishes.
		/// </summary>
		void OnDoorsClosed() {
			ServerManager.Instance.Login ();
		}

		public void SetupButtons() {
			var fData = FirstTimeFlow.Instance.data;
			// When the menu is locked every button is disabled, but the tech tree button then
			// follows isTechTreeButtonInteractable.
			if(!fData.isMainMenuInteractable) {
				m_profileButton.interactable = false;
				m_shipyardButton.interactable = false;
				m_socialButton.interactable = false;
				m_leaderboardButton.interactable = false;
				m_teachTreeButton.interactable = false;
				m_optionsButton.interactable = false;

				m_teachTreeButton.interactable = fData.isTechTreeButtonInteractable;
			}

			if (!fData.isMainMenuVisible) {
				m_menuBar.SetActive (false);
			}
		}

		public void GoToShipyard() {
			DisableAll();

			m_shipyard.gameObject.SetActive(true);
			m_shipyard.ResetFrameLateHack ();

			NonPersistentSingleton<ModulePicker>.Instance.Setup();

			m_shipyardButton.GetComponent<Image>().sprite = m_shipyardActive;
		}

		public void GoToTechTree() {
			DisableAll();
			m_techTree.gameObject.SetActive(true);

			var fData = FirstTimeFlow.Instance.data;
			if(fData.OnEnterTechTree != null) {
				fData.OnEnterTechTree();
			}

			m_teachTreeButton.GetComponent<Image>().sprite = m_techTreeActive;
		}

		public void GoToSocial() {
			DisableAll();
			m_social.gameObject.SetActive(true);
			m_socialButton.GetComponent<Image>().sprite = m_socialActive;
		}

		/// <summary>
		/// The leaderboard request is made before the panel is shown.
		/// </summary>
		public void GoToLeaderboards() {
			ServerManager.Instance.LoadLeaderboard ();
			DisableAll();
			m_leaderboards.gameObject.SetActive(true);
			m_leaderboardButton.GetComponent<Image>().sprite = m_leaderboardActive;
		}

		public void GoToFFA() {
			DisableAll ();
			m_ffa.gameObject.SetActive (true);
			m_ffaButton.GetComponent<Image>().sprite = m_ffaActive;
		}

		public void GoToFFABattle() {
			// The battle panel has no menu button, so no sprite is marked active.
			DisableAll ();
			m_ffaBattle.gameObject.SetActive(true);
		}

		public void GoToProfile() {
			DisableAll();
			m_profile.gameObject.SetActive(true);
			m_profileButton.GetComponent<Image>().sprite = m_profileActive;
		}

		public void GoToOptions() {
			DisableAll();
			m_options.gameObject.SetActive(true);
			m_optionsButton.GetComponent<Image>().sprite = m_optionsActive;
		}

		public void GoToShop() {
			PopupManager.Instance.ShowShop();
		}

		private void DisableAll() {
			NonPersistentSingleton<ShipyardUI>.Instance.DestroyShips ();

			m_shipyard.gameObject.SetActive(false);
			m_techTree.gameObject.SetActive(false);
			m_social.gameObject.SetActive(false);
			m_leaderboards.gameObject.SetActive(false);
			m_profile.gameObject.SetActive(false);
			m_options.gameObject.SetActive(false);
			m_ffa.gameObject.SetActive (false);
			m_ffaBattle.gameObject.SetActive(false);

			m_optionsButton.GetComponent<Image>().sprite = m_optionsInactive;
			m_shipyardButton.GetComponent<Image>().sprite = m_shipyardInactive;
			m_teachTreeButton.GetComponent<Image>().sprite = m_techTreeInactive;
			m_socialButton.GetComponent<Image>().sprite = m_socialInactive;
			m_leaderboardButton.GetComponent<Image>().sprite = m_leaderboardInactive;
			m_profileButton.GetComponent<Image>().sprite = m_profileInactive;
			m_optionsButton.GetComponent<Image>().sprite = m_optionsInactive;
			m_ffaButton.GetComponent<Image>().sprite = m_ffaInactive;

			// At level 3 or above, with highlightSlotPurchase set, any panel change ends the
			// first-time highlight.
			var fData = FirstTimeFlow.Instance.data;
			if (PlayerData.playerLevel >= 3 && fData.highlightSlotPurchase )
				NonPersistentSingleton<FTFHighlighter>.Instance.StopHighlight ();
		}

		/// <summary>
		/// Tweens the bar's anchored position over 0.5 s to y 200 to hide it; ShowMenuBar brings it
		/// back to y -108.5.
		/// </summary>
		public void HideMenuBar() {
			HOTween.To(m_mainBarTransform,0.5f,"anchoredPosition",new Vector2(0, 200));
		}

		public void ShowMenuBar() {
			HOTween.To(m_mainBarTransform,0.5f,"anchoredPosition",new Vector2(0, -108.5f));
		}

		/// <summary>
		/// Enables the shipyard button and disables the tech tree button; the other buttons keep
		/// their state.
		/// </summary>
		internal void OnlyShipyardInteractable()
		{
			m_shipyardButton.interactable = true;
			m_teachTreeButton.interactable = false;
		}

		internal void DisableShipyardInteractable()
		{
			m_shipyardButton.interactable = false;
		}
	}
}
