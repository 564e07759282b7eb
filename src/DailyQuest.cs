/*
 * Shows the daily quest card once per scene instance, after free play begins, the doors are open,
 * and the battle manager reports neither canSellLastShip nor shipEmptied. AutoPlay runs the card
 * only when the daily is complete or its timer has run out. After a won match or a completion it
 * slides the card in, shows the previous progress and then flashes the current one, pays the
 * static rewards through a popup on completion, and slides the card back. Static fields carry the
 * completion flag, the rewards and the last shown progress across scene loads. Toggle slides the
 * card by hand unless the daily is complete.
 */
using Data;
using TorveTor;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using UI.Popup;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DailyQuest : NonPersistentSingleton<DailyQuest>
{  
    [SerializeField] private Text m_progressText;
    [SerializeField] private RectTransform m_backgroundRectTransform;

    [SerializeField] private float m_openAmount;
    [SerializeField] private float m_closedAmount;

    [SerializeField] private Image m_toggleArrows;
    [SerializeField] private Sprite m_toggleArrowsOpen;
    [SerializeField] private Sprite m_toggleArrowsClosed;

    [SerializeField] private UI.Popup.DailyCompletePopup m_dailyPopup;

    [SerializeField] private Animator m_animator;

    [SerializeField] private RectTransform m_dailyCompleteMessageContainer;

    [SerializeField] private GameObject m_uiBlocker;

    public static bool dailyComplete = false;

    public static int rewardHard;
    public static int rewardSoft;
    public static int rewardXP;

    private bool m_isOpen;

    /// <summary>
    /// Progress shown by the previous run; each run displays it first, then stores the current
    /// value for the next run.
    /// </summary>
    private static int m_previusDailyProgress;

    private bool m_opened = false; 


    private void Update()
    {
 		// Runs AutoPlay once per scene, only after the doors have opened and the first free-play
 		// state (AfterFlow) is reached.
 		if (BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() >= FirstTimeFlow.FlowState.AfterFlow && BehaviourSingleton<UI.Doors>.Instance.IsOpen() && m_opened == false && !BehaviourSingleton<BattleManager>.Instance.canSellLastShip && !BehaviourSingleton<BattleManager>.Instance.shipEmptied)
        {
            // StartCoroutine runs AutoPlay up to its first yield at once, so m_opened is already
            // true on the next Update and the sequence starts only once.
            StartCoroutine(this.AutoPlay());
        }
    }
    
    private IEnumerator AutoPlay()
    {
        // Open the daily
        m_opened = true;

		if (dailyComplete || (PlayerData.timeToNextDaily <= 0)) 
		{
 			// The blocker is raised only for a completion, holding input until the reward sequence
 			// ends.
 			m_uiBlocker.gameObject.SetActive(dailyComplete);

            m_progressText.text = m_previusDailyProgress + "/" + BehaviourSingleton<Settings>.Instance.dailyTaskLimit;
            m_previusDailyProgress = PlayerData.dailyProgress;



            m_dailyCompleteMessageContainer.gameObject.SetActive(false);

            // If won, open the daily
            if (BehaviourSingleton<BattleManager>.Instance.PlayerWonLastMatch || dailyComplete)
            {
                m_isOpen = true;

                Vector2 openPos = new Vector2(m_openAmount, m_backgroundRectTransform.anchoredPosition.y);
                HOTween.To(m_backgroundRectTransform, 0.3f, "anchoredPosition", openPos);

                m_toggleArrows.sprite = m_toggleArrowsOpen;

                //Wait for the card to roll up and after the message is displayed again
                yield return new WaitForSeconds(0.4f);

                if (dailyComplete)
                {
                    // A completion forces progress to the limit so the flash reads full, e.g. 5/5
                    // with a limit of 5.
                    PlayerData.dailyProgress = BehaviourSingleton<Settings>.Instance.dailyTaskLimit;
                }

                // Play the progress flash...
                m_progressText.text = PlayerData.dailyProgress + "/" + BehaviourSingleton<Settings>.Instance.dailyTaskLimit;
                m_animator.Play("FlashProgress");

                // Wait a second
                yield return new WaitForSeconds(1);

                if (dailyComplete)
                {
                    // Cleared before paying so the rewards are granted once and Toggle works
                    // again.
                    dailyComplete = false;

                    m_dailyCompleteMessageContainer.gameObject.SetActive(true);

                    var popup = GameObject.Instantiate(m_dailyPopup);

                    popup.SetRewards(rewardHard, rewardSoft, rewardXP);

                    PlayerData.hardCurrency += rewardHard;
                    PlayerData.softCurrency += rewardSoft;
                    PlayerData.AddExperience(rewardXP);

                    BehaviourSingleton<PopupManager>.Instance.ShowCustomPopup(popup, false);
                }

                // The slide-out below runs only if m_isOpen is still true; with no blocker up,
                // Toggle can close the card during the waits, and then this step is skipped.
                yield return new WaitForSeconds(0.4f);

                // Close the daily
                if (m_isOpen)
                {
                    Vector2 closedPos = new Vector2(m_closedAmount, m_backgroundRectTransform.anchoredPosition.y);
                    HOTween.To(m_backgroundRectTransform, 0.3f, "anchoredPosition", closedPos);

                    m_toggleArrows.sprite = m_toggleArrowsClosed;

                    m_isOpen = false;
                }
            }

            m_uiBlocker.gameObject.SetActive(false);
        }
        else
        {
            // With the daily neither complete nor due, only the complete message is shown.
            m_dailyCompleteMessageContainer.gameObject.SetActive(true);
        }
    }

    public void Toggle()
    {
        if (dailyComplete == true)
        {
            return;
        }

        // Flips the state and slides the card's x to the open or closed amount over half a second,
        // keeping y.
        m_isOpen = !m_isOpen;

        if (m_isOpen)
        {
            Vector2 openPos = new Vector2(m_openAmount, m_backgroundRectTransform.anchoredPosition.y);
            HOTween.To(m_backgroundRectTransform, 0.5f, "anchoredPosition", openPos);

            m_toggleArrows.sprite = m_toggleArrowsOpen;
        }
        else
        {
            Vector2 closedPos = new Vector2(m_closedAmount, m_backgroundRectTransform.anchoredPosition.y);
            HOTween.To(m_backgroundRectTransform, 0.5f, "anchoredPosition", closedPos);

            m_toggleArrows.sprite = m_toggleArrowsClosed; ;
        }
    }
}
