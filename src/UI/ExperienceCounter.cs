/*
 * Animates an experience gain. SetStats stores the gained XP, current XP and level, draws the ring
 * fill and resets the count text to 0. Animate then starts a coroutine that counts the gain up and
 * steps through each level the gain reaches. After the counting, it queues a level-up popup and
 * that level's blueprint-unlock popups for each level gained. SetStats must run first, since the
 * coroutine reads those fields and parses the count text. The popups are only collected in
 * popupQueue, and isDone turns true when the coroutine ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Data;
using Holoville.HOTween;
using UnityEngine;

namespace UI
{
    public class ExperienceCounter : MonoBehaviour
    {
        [SerializeField]
        private UI.Popup.TimeoutPopup m_levelUpPopup;

        [SerializeField]
        private UnityEngine.UI.Image m_experienceCircleFill;

        [SerializeField]
        private UnityEngine.UI.Text m_playerLevelText;

        [SerializeField]
        private UnityEngine.UI.Text m_experienceAmount;

        [SerializeField]
        private UI.Popup.BlueprintUnlockPopup m_blueprintUnlockPopupPrefab;


        private long m_experienceGained;
        private long m_playerExperience;
        private int m_playerLevel;


        /// <summary>
        /// Set true at the end of the coroutine; nothing here sets it back.
        /// </summary>
        public bool isDone = false;

        List<UI.Popup.Popup> m_popupQueue = new List<UI.Popup.Popup>();

        public List<UI.Popup.Popup> popupQueue { get { return m_popupQueue; } }
        public UnityEngine.UI.Text experienceAmount { get { return m_experienceAmount; } }

        public void SetStats(long experienceGained, long playerExperience, int playerLevel)
        {
            m_experienceGained = experienceGained;
            m_playerExperience = playerExperience;
            m_playerLevel = playerLevel;

            // Ring fill is experience over the next level's requirement, e.g. 150 of 200 gives
            // 0.75.
            float fillAmount = (float)m_playerExperience / (float)BehaviourSingleton<Settings>.Instance.GetXPRequirementForLevel(m_playerLevel + 1);
            m_experienceCircleFill.fillAmount = fillAmount;
            experienceAmount.text = "0";
            m_playerLevelText.text = m_playerLevel.ToString();
        }    

        public void Animate()
        {
            StartCoroutine(this.AnimationCoroutine());
        }

        private IEnumerator AnimationCoroutine()
        {
            long xpLeft = m_experienceGained;
            long levelXP = m_playerExperience;
            int levelGained = 0;

            // Parsed once from the text, which SetStats resets to "0"; every count-up starts from
            // it (text with dot separators would fail to parse).
            long currentXP = Convert.ToInt32(m_experienceAmount.text);


             //3 seconds animation
            float totalTime = 3.0f;
            float t = 0;

            while (t < totalTime)
            {
                // Each step waits about a frame and adds deltaTime, so a count-up takes about
                // three seconds.
                yield return new WaitForSeconds(Time.deltaTime);
                t += Time.deltaTime;
                // Counts from the value shown at the start; the last step lands on it plus xpLeft.
                long xpToAdd = (int)Mathf.Lerp(0, xpLeft, t / totalTime);
                m_experienceAmount.text = TextNumberDotDivider.Convert((currentXP + xpToAdd).ToString());
            }

             yield return new WaitForSeconds(1.0f);

            // Consumes the gain a level at a time; each pass either finishes a level or counts the
            // remainder and stops.
            while (xpLeft > 0)
            {
                // The requirement of the level after those already gained in this loop.
                long xpRequired = BehaviourSingleton<Settings>.Instance.GetXPRequirementForLevel(m_playerLevel + levelGained + 1);

                // A level is gained when the remaining gain plus the XP already in the level meets
                // the requirement.
                if (xpLeft + levelXP >= xpRequired)
                {
                    t = 0;

                    // XP still needed in the current level, e.g. 200 required with 150 held leaves
                    // 50.
                    long targetToLevelUp = xpRequired - levelXP;

                    while (t < totalTime)
                    {
                        yield return new WaitForSeconds(Time.deltaTime);
                        t += Time.deltaTime;
                        long xpToAdd = (int)Mathf.Lerp(0, targetToLevelUp, t / totalTime);
                        m_experienceAmount.text = TextNumberDotDivider.Convert((currentXP + xpToAdd).ToString());
                    }

                    yield return new WaitForSeconds(0.25f);

                    // The circle fills up for the level reached.
                    HOTween.To(m_experienceCircleFill, 0.5f, "fillAmount", 1);
                    yield return new WaitForSeconds(0.5f);
                    // Carries the remainder into the next level, e.g. 80 gained plus 150 held
                    // minus 200 leaves 30 with levelXP reset to 0.
                    xpLeft = (xpLeft + levelXP) - xpRequired;
                    levelXP = 0;
                    ++levelGained;
               }
                else
                {
                    t = 0;

                    while (t < totalTime)
                    {
                        yield return new WaitForSeconds(Time.deltaTime);
                        t += Time.deltaTime;
                        long xpToAdd = (int)Mathf.Lerp(0, xpLeft, t / totalTime);
                        m_experienceAmount.text = TextNumberDotDivider.Convert((currentXP + xpToAdd).ToString());
                    }

                    yield return new WaitForSeconds(0.25f);
                    // Partial fill for the level the gain stops in, e.g. 30 of 300 gives 0.1.
                    HOTween.To(m_experienceCircleFill, 0.5f, "fillAmount", (xpLeft + levelXP) / (float)xpRequired);
                    yield return new WaitForSeconds(0.5f);
                    break;
                }
            }

            // Show level up popup if any
            for (int i = 0; i < levelGained; ++i)
            {
                var popup = UnityUtil.Instantiate(m_levelUpPopup);
                popup.SetFriendlyText(string.Format("Congratulations! You are now level {0}.", m_playerLevel + i + 1));
                
                popup.time = 4;
                m_popupQueue.Add(popup);

                m_playerLevelText.text = (m_playerLevel + i + 1).ToString();
                
                m_experienceCircleFill.fillAmount = 0;
                yield return new WaitForSeconds(0.5f);

                // The ships unlocked at the level just reached.
                var blueprints = Data.BattleData.GetBlueprintsUnlockedAtLevel(m_playerLevel + i + 1);

                foreach (var bp in blueprints)
                {
                    var blueprintPopup = UnityUtil.Instantiate(m_blueprintUnlockPopupPrefab);
                    blueprintPopup.blueprint = bp;

                    m_popupQueue.Add(blueprintPopup);
                }

                m_experienceAmount.text = 0.ToString();

                // Uses the final remainder over the requirement of the level after the one just
                // shown, e.g. from level 5 with two levels gained, i = 1 shows level 7 and divides
                // by level 8's requirement.
                float fillAmount = (float)(levelXP + xpLeft) / (float)BehaviourSingleton<Settings>.Instance.GetXPRequirementForLevel(m_playerLevel + i + 2);

                m_experienceCircleFill.fillAmount = fillAmount;

            }

            this.isDone = true;
            
        }
    }
}
