/*
 * Shows the soft and hard rewards of a finished daily and animates the experience gained. Once the
 * counter finishes, any popups it collected go to PopupManager's queue.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup {
  public class DailyCompletePopup : Popup {

    [SerializeField]
    private Text m_softCount;

    [SerializeField]
    private Text m_hardCount;

    [SerializeField]
    private ExperienceCounter m_experienceCounter;


    public void SetRewards(int hard, int soft, long exp)
    {
      m_softCount.text = TextNumberDotDivider.Convert(soft.ToString());
      m_hardCount.text = TextNumberDotDivider.Convert(hard.ToString());

      m_experienceCounter.SetStats(exp, PlayerData.playerExperience, PlayerData.playerLevel);
      m_experienceCounter.Animate();

      StartCoroutine(WaitForCounter());
    }

    System.Collections.IEnumerator WaitForCounter()
    {
      // Polls every 0.1 s until the counter reports done; afterwards the queue is shown only if it
      // holds any popups.
      while (!m_experienceCounter.isDone)
        yield return new WaitForSeconds(0.1f);

      if (m_experienceCounter.popupQueue.Count > 0)
        BehaviourSingleton<PopupManager>.Instance.ShowPopupQueue(m_experienceCounter.popupQueue);
    }
  }
}
