/*
 * Shows the end-of-battle result screen and plays its reward animation. SetStats stores the
 * ratings and gains, picks the victory or defeat header, ray colours, music and button text, and
 * starts the "VictoryOpen" animation. StartAnimation then runs AnimateRewards, which flashes and
 * updates the rating, experience and soft currency, fills the league progress bar, and queues a
 * league-up popup and the experience counter's popups for PopupManager. The OK button stays
 * disabled until that queue closes. SetStats must run before StartAnimation, because the coroutine
 * reads only the fields SetStats filled.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using UI.Popup;

using Holoville.HOTween;
using DG.Tweening;

public class BattleResultPopup : NonPersistentSingleton<BattleResultPopup>
{
    // Animation.
    Holoville.HOTween.Sequence m_sequence;

    // Background and foreground ray colors.
    [SerializeField] Color m_defeatBgRayColor;
    [SerializeField] Color m_defeatFgRayColor;
    [SerializeField] Color m_victoryBgRayColor;
    [SerializeField] Color m_victoryFgRayColor;

    // Sprites for victory and defeat headers.
    [SerializeField] Sprite m_victoryTopSprite;
    [SerializeField] Sprite m_defeatTopSprite;
    [SerializeField] Sprite m_defeatTopSpriteBlink;
    [SerializeField] Image m_topImage;

    // Ray images.
    [SerializeField] Image m_bgRays;
    [SerializeField] Image m_fgRays;

    // League progress bar and icons.
    [SerializeField] Image m_leagueProgressFill;
    [SerializeField] Image m_leftLeagueIcon;
    [SerializeField] Image m_rightLeagueIcon;

    // Video sharing icon.
    [SerializeField] Image m_shareVideonIcon;

    // Animator.
    [SerializeField] Animator m_animator;

    // Text.
    [SerializeField] Text m_opponentText;
    [SerializeField] Text m_killingBlowText;
    [SerializeField] Text m_softAmount;
    [SerializeField] Text m_okButtonText;
    [SerializeField] Text m_enemyRatingText;
    [SerializeField] Text m_playerRatingText;
    [SerializeField] Text m_tipText;
    [SerializeField] Text m_leagueProgressPercentageText;

    // Containers.
    [SerializeField] GameObject m_alreadyInMasterLeagueContainer;
    [SerializeField] GameObject m_leagueContainer;
    [SerializeField] GameObject m_tipPlate;

    // League up popup.
    [SerializeField] LeagueUp m_leagueUpPopup;

    // Experience counter.
    [SerializeField] UI.ExperienceCounter m_experienceCounter;
    // Input.
    // Was the player defeated?
    bool m_wasDefeat;

    // Player's current level.
    int m_playerLevel;

    // Player's new rating and old rating.
    int m_newRating;
    int m_oldRating;

    // Player's accumulated experience.
    long m_playerExperience;

    // Experience earned from battle.
    long m_experienceGained;

    // Currency earned from battle.
    long m_softGained;
    long m_hardGained;
    // Popups to show after this one.
    List<Popup> m_popupQueue = new List<Popup>();

    float m_thumbnailTimer;

    // Pulsate between normal defeat and blinking defeat headers.
    void Update()
    {
        if (m_wasDefeat)
        {
            // After a defeat, each frame has about a 1% chance of showing the blink sprite.
            // Because the next frame usually restores the normal sprite, a blink normally lasts a
            // single frame.
            if (UnityEngine.Random.value < 0.01f)
            {
                m_topImage.sprite = m_defeatTopSpriteBlink;
            }
            else
            {
                m_topImage.sprite = m_defeatTopSprite;
            }
        }
    }

    /// <summary>
    /// The player rating text shows playerRating here; newRating is written only later by
    /// AnimateRewards, so the change can be animated.
    /// </summary>
    public void SetStats(bool victory, string opponentName, string killBlow, int playerLevel, long playerExperience, long experienceGained, int playerSoft, int playerHard, int softGained, int hardGained, int playerRating, int newRating, int enemyRating, string tip)
    {
        // Starts a new queue so that popups added for an earlier result are not carried into this
        // one.
        m_popupQueue = new List<Popup>();

        // Prepare stats.
        m_opponentText.text = opponentName;
        m_playerLevel = playerLevel;
        m_playerExperience = playerExperience;
        m_softGained = softGained;
        m_hardGained = hardGained;
        m_experienceGained = experienceGained;
        m_newRating = newRating;
        // The old rating is kept so that AnimateRewards can compare it with the new one for the
        // flash colour and the league checks.
        m_oldRating = playerRating;

        // Music.
        Audio.AudioManager.Instance.StopMusic();
        if (victory)
        {
            Audio.AudioManager.Instance.PlayMusic(Audio.AudioManager.Music.BattleVictory, false, false);
        }
        else
        {
            Audio.AudioManager.Instance.PlayMusic(Audio.AudioManager.Music.BattleDefeat, false, false);
        }

        // Prepare for a victory.
        if (victory)
        {
            m_topImage.sprite = m_victoryTopSprite;

            m_bgRays.color = m_victoryBgRayColor;
            m_fgRays.color = m_victoryFgRayColor;

            string[] texts = Settings.Instance.victoryTexts;
            // The integer Random.Range excludes its upper bound, so with three texts the index is
            // 0, 1 or 2.
            m_okButtonText.text = Utils.Localizer.Instance.Convert(texts[UnityEngine.Random.Range(0, texts.Length)]);
        }

        // Prepare for defeat.
        else
        {
            // This flag turns on the header blinking in Update. Only this branch sets it.
            m_wasDefeat = true;
            m_topImage.sprite = m_defeatTopSprite;

            m_bgRays.color = m_defeatBgRayColor;
            m_fgRays.color = m_defeatFgRayColor;

            string[] texts = Settings.Instance.defeatTexts;
            m_okButtonText.text = Utils.Localizer.Instance.Convert(texts[UnityEngine.Random.Range(0, texts.Length)]);
        }

        // Apply texts.
        m_killingBlowText.text = killBlow;

        // A null or empty tip hides the whole plate rather than showing a blank one.
        if (string.IsNullOrEmpty(tip))
        {
            m_tipPlate.gameObject.SetActive(false);
        }
        else
        {
            m_tipPlate.gameObject.SetActive(true);
            m_tipText.text = tip;
        }

        // Setup the player's experience.
        m_experienceCounter.SetStats(experienceGained, m_playerExperience, m_playerLevel);

        // Setup the other players' info.
        m_enemyRatingText.text = enemyRating.ToString();

        // Set player rating.
        m_playerRatingText.text = m_oldRating.ToString();

        // Remove soft for animation at the beginning.
        m_softAmount.text = 0 + "";

        m_thumbnailTimer = 2f;

        // Play open animation.
        GetComponent<Animator>().Play("VictoryOpen");
    }

    /// <summary>
    /// Runs the reward sequence as a coroutine, so the waits inside it do not block the frame.
    /// </summary>
    public void StartAnimation()
    {
        StartCoroutine(AnimateRewards());
    }

    // Animate rewards after a delay.
    IEnumerator AnimateRewards()
    {
        yield return new WaitForSeconds(1f);

        // Animate player's rating.
        if (m_newRating < m_oldRating)
        {
            // A drop flashes red with no pause. A rise flashes white and waits 0.3 s. An unchanged
            // rating gets no flash. In every case the new number is written next.
            FlashText(m_playerRatingText, Color.red);
        }
        else if (m_newRating > m_oldRating)
        {
            FlashText(m_playerRatingText, Color.white);
            yield return new WaitForSeconds(0.3f);
        }

        m_playerRatingText.text = m_newRating.ToString();

        // Player's experience.
        if (m_experienceGained > 0)
        {
            FlashText(m_experienceCounter.experienceAmount, Color.white);
            m_experienceCounter.Animate();
            yield return new WaitForSeconds(0.3f);
        }

        // Soft currency.
        if (m_softGained > 0)
        {
            FlashText(m_softAmount, Color.white);
            // The getter parses the current text, which SetStats left as "0". The count then runs
            // from 0 up to m_softGained over 0.5 s, and each step is formatted through
            // TextNumberDotDivider.
            DOTween.To(() => Convert.ToInt32(m_softAmount.text), value => m_softAmount.text = TextNumberDotDivider.Convert(value.ToString()), m_softGained, 0.5f);
            yield return new WaitForSeconds(0.3f);
        }

        // Show popup if player obtained a new league!
        if (m_newRating > m_oldRating)
        {
            // League indices are compared, so a rise that stays inside the same league queues no
            // popup.
            int newLeagueIndex = PlayerData.GetLeagueIndexForRating(m_newRating);
            int oldLeagueIndex = PlayerData.GetLeagueIndexForRating(m_oldRating);

            // New league.
            if (newLeagueIndex > oldLeagueIndex)
            {
                var league = PlayerData.GetLeagueForRating(m_newRating);
                Achievements.Instance.UnlockLeagueAchi(league.achievementName);

                // The achievement unlocks on any league rise. The popup and the analytics event
                // happen only when the new rating reaches the Achievements maximum.
                if (m_newRating >= Achievements.Instance.GetMaxRating())
                {
                    AnalyticsManager.Instance.TrackLeagueIncrease(league.name);

                    // The copy is deactivated so it stays hidden until PopupManager shows it from
                    // the queue.
                    var popup = Instantiate<LeagueUp>(m_leagueUpPopup);
                    popup.gameObject.SetActive(false);

                    popup.EnterLeague(Utils.Localizer.Instance.Convert(league.name), BundleLoadTest.Instance.GetSprite(Settings.Instance.leagueLogos[newLeagueIndex]), league);
                    m_popupQueue.Add(popup);
                }

                DebugWrapper.Log("showing league popup!!");
            }

            else
            {
                // Same league but different rank.
                DebugWrapper.Log("new index " + newLeagueIndex + " old: " + oldLeagueIndex);
            }
        }
        else
        {
            DebugWrapper.Log("new rating: " + m_newRating + " old: " + m_oldRating);
        }

        m_playerRatingText.text = m_newRating.ToString();
        // Progress is measured from the old rating's league toward the league after it. For
        // example, old minimum 1000, next minimum 1500 and new rating 1200 give 200/500 = 0.4,
        // shown as "40%" and a fill of 0.4.
        var oldLeague = PlayerData.GetLeagueForRating(m_oldRating);

        var nextLeague = PlayerData.GetNextLeague(oldLeague);

        // With no next league, the percentage text and the fill bar are left unchanged.
        if (nextLeague != null)
        {

            // The float casts keep the division from being integer division, which would truncate
            // 0.4 to 0.
            float percentage = (m_newRating - oldLeague.minRating) / ((float)nextLeague.minRating - (float)oldLeague.minRating);

            // League progress percentage and bars.
            m_leagueProgressPercentageText.text = Mathf.FloorToInt(percentage * 100f) + "%";
            HOTween.To(m_leagueProgressFill, 0.5f, "fillAmount", percentage);
        }

        if (m_experienceGained > 0)
        {
            // Waits one frame at a time for the experience counter to finish. Its popups are then
            // appended after any league-up popup, so that popup comes first.
            while (!m_experienceCounter.isDone)
            {
                yield return null;
            }

            m_popupQueue.AddRange(m_experienceCounter.popupQueue);
        }

        // The OK button is disabled only when there is something to show; OnPopupQueueClosed turns
        // it back on.
        if (m_popupQueue.Count > 0)
        {
            DisableOkButton();
            PopupManager.Instance.ShowPopupQueue(m_popupQueue, OnPopupQueueClosed);
        }

        DebugWrapper.Log("finished here!");
        yield return null;
    }

    /// Flash text color and scale.
    static void FlashText(Text text, Color color)
    {
        // The colour is captured before any tween starts, so the restore step returns to the
        // original colour and not to the flash colour.
        Color old = text.color;
        // The first pair tweens to the flash colour and 1.1 scale over 0.5 s. The second pair
        // waits 0.5 s and then returns, so one flash takes 1 s. The scale always returns to 1,
        // whatever it was before.
        HOTween.To(text, 0.5f, "color", color, false, EaseType.EaseOutExpo, 0f);
        HOTween.To(text.transform, 0.5f, "localScale", new Vector3(1.1f, 1.1f, 1f), false, EaseType.EaseOutExpo, 0f);

        HOTween.To(text, 0.5f, "color", old, false, EaseType.EaseInExpo, 0.5f);
        HOTween.To(text.transform, 0.5f, "localScale", new Vector3(1f, 1f, 1f), false, EaseType.EaseInExpo, 0.5f);
    }

    // Go back to starting screen.
    public void OkButtonPressed()
    {
        UI.Doors.Instance.Close();

        var flowData = FirstTimeFlow.Instance.data;
        // The battle-end callback is optional and runs before any exit.
        if (flowData.OnBattleEnd != null)
        {
            flowData.OnBattleEnd();
        }

        // When the first-time flow marks a special battle end, this method does not exit the
        // battle.
        if (!flowData.specialBattleEnd)
            BattleManager.Instance.ExitBattle(true);
    }

    internal void DisableOkButton()
    {
        // The Button is looked up on the parent of the OK text, so the text must stay a direct
        // child of the button.
        m_okButtonText.transform.parent.GetComponent<Button>().interactable = false;
    }

    /// Reenable buttons.
    void OnPopupQueueClosed()
    {
        m_okButtonText.transform.parent.GetComponent<Button>().interactable = true;
    }
}
