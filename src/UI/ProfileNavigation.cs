/*
 * Switches between the profile tab and the stats tab. Each Go method first deactivates both tabs
 * and dims both buttons, then activates one tab, highlights its button and refreshes its stats.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI {
  /// <summary>
  /// Switches between the profile and the stats tab.
  /// </summary>
  public class ProfileNavigation : MonoBehaviour {
    [SerializeField] private Profile m_profile;    
    [SerializeField] private ProfileStats m_stats;    
    [SerializeField] private Image m_profileButton;
    [SerializeField] private Image m_statsButton;
    [SerializeField] private Sprite m_activeButtonSprite, m_inactiveButtonSprite;

    void Start() {
      // The screen always opens on the profile tab.
      GoToProfile();
    }

    public void GoToProfile() {
      DisableAll();
      m_profileButton.sprite = m_activeButtonSprite;
      m_profile.gameObject.SetActive(true);
      // The stats are refreshed every time the tab is opened, not only the first time.
      m_profile.UpdateStats();
    }

    public void GoToStats() {
      DisableAll();
      m_statsButton.sprite = m_activeButtonSprite;
      m_stats.gameObject.SetActive(true);
      m_stats.UpdateStats();
    }
    /// <summary>
    /// Deactivate all tabs.
    /// </summary>
    private void DisableAll() {
      // Resetting both sprites here leaves exactly one highlighted button after each Go call.
      m_profileButton.sprite = m_inactiveButtonSprite;
      m_statsButton.sprite = m_inactiveButtonSprite;
      m_profile.gameObject.SetActive(false);
      m_stats.gameObject.SetActive(false);
    }
  }
}
