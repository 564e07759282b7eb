/*
 * Announces entry into a new league with its logo and name, and offers a Facebook share built from
 * the stored league data. The share button is hidden when the player is not logged in.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Facebook.Unity;

namespace UI.Popup {
  public class LeagueUp : Popup {
  
    [SerializeField]
    private Image m_logo;

    [SerializeField]
    private Text m_leagueText;

    [SerializeField]
    private Animator m_animator;

    [SerializeField]
    private Button m_shareButton;

    private PlayerData.LeagueData m_league;

    public void EnterLeague(string league, Sprite logo, PlayerData.LeagueData data) {
      // A null logo keeps the sprite the prefab already has.
      if(logo != null)
        m_logo.sprite = logo;

      m_leagueText.text = league;
      m_league = data;

      if(!FB.IsLoggedIn) {
        m_shareButton.gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Shares a title built from the league name together with its image URL. It then hides the
    /// button, so one popup shares at most once, and records the share in analytics.
    /// </summary>
    public void ShareInFB() {
      string imageUrl = m_league.shareImageUrl;
      string title = "I have entered " + m_league.name;
      string leagueName = m_league.name;

      BehaviourSingleton<ServerManager>.Instance.ShareInFacebook(title, imageUrl, leagueName);
      m_shareButton.gameObject.SetActive(false);

      BehaviourSingleton<AnalyticsManager>.Instance.TrackFacebookShare(leagueName);
    }
  }
}
