using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI {
  /// <summary>
  /// Displays some stats on the profile screen.
  /// </summary>
  public class ProfileStats : MonoBehaviour {
    [SerializeField] private Text m_text; // all the text (prepopulated with strings)

    /// <summary>
    /// Update the profile stats.
    /// </summary>
    public void UpdateStats() {
      // get XP for next level
      long nextLevelXp =
        Settings.Instance.GetXPRequirementForLevel(PlayerData.playerLevel + 1);

      // get league
      PlayerData.LeagueData league = PlayerData.GetLeagueForRating(PlayerData.rating);

      // The %KEY% tokens are localized all at once by Convert below. Plain values pass through
      // unchanged.
      string content = "%LEVEL%: " + PlayerData.playerLevel + 
                       "\n%EXPERIENCE%: " + PlayerData.playerExperience + "/" + 
                       nextLevelXp +
                       "\n%LEAGUE%: " + league.name +
                       "\n%RATING%: " + PlayerData.rating +
                       "\n%VICTORIES%: " + Achievements.Instance.Get("BattlesWon") +
                       "\n%DEFEATS%: " + Achievements.Instance.Get("BattlesLost") +
                       "\n%TECHS_UNLOCKED%: " + Achievements.Instance.Get("TechsUnlocked") +
                       "\n%SHIPS_DESTROYED%: " + Achievements.Instance.Get("ShipsDestroyed");

      m_text.text = Localizer.Instance.Convert(content);
    }
  }
}
