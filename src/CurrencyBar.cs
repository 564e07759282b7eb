/*
 * Keeps the level, soft currency and hard currency labels in step with PlayerData. Each frame the
 * labels show the private display values. Whenever a PlayerData amount differs from last frame's,
 * the running tween for it is killed and a half-second tween moves the display value to the new
 * amount, so counts roll instead of jumping. The shop button and icon are disabled until the
 * first-time flow reaches AfterFlow.
 */
using System;
using TorveTor;
using UI.Popup;
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.UI;

public class CurrencyBar : MonoBehaviour
{
    [SerializeField]
    private Text m_levelText;

    [SerializeField]
    private Text m_softText;

    [SerializeField]
    private Text m_hardText;

    [SerializeField]
    private Button m_shopButton;

    [SerializeField]
    private Image m_shopIcon;
    [SerializeField]
    private Sprite m_shopIconNormal;
    [SerializeField]
    private Sprite m_shopIconDisabled;

    private int m_softCurrency = -1;
    private int m_hardCurrency = -1;
    /// <summary>
    /// Previous-frame amounts start at -2, so the first Update starts both tweens unless an amount
    /// is exactly -2.
    /// </summary>
    private int m_oldSoftCurrency = -2;
    private int m_oldHardCurrency = -2;
    private Tweener m_softTween;
    private Tweener m_hardTween;

    void Start()
    {
        // Initial set so that a possbile tween will start from correct value.
        m_softText.text = TextNumberDotDivider.Convert(PlayerData.softCurrency.ToString());
        m_hardText.text = TextNumberDotDivider.Convert(PlayerData.hardCurrency.ToString());
    }

    void Update()
    {
        m_softText.text = TextNumberDotDivider.Convert(m_softCurrency.ToString());
        m_hardText.text = TextNumberDotDivider.Convert(m_hardCurrency.ToString());

        int soft = PlayerData.softCurrency;
        int hard = PlayerData.hardCurrency;

        if (soft != m_oldSoftCurrency)
        {
            if (m_softTween != null)
            {
                m_softTween.Kill();
            }
            // Tweens the private field by name; the labels written at the top of Update pick up
            // each new value on the following frame.
            m_softTween = HOTween.To(this, 0.5f, new TweenParms().Prop("m_softCurrency", soft));
        }

        if (hard != m_oldHardCurrency)
        {
            if (m_hardTween != null)
            {
                m_hardTween.Kill();
            }
            m_hardTween = HOTween.To(this, 0.5f, new TweenParms().Prop("m_hardCurrency", hard));
        }

        m_oldSoftCurrency = soft;
        m_oldHardCurrency = hard;

        m_levelText.text = PlayerData.playerLevel.ToString();

        // The shop button is turned off before the flow reaches AfterFlow, and turned back on
        // once it is past it if this bar turned it off.
        if (BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState()  < FirstTimeFlow.FlowState.AfterFlow)
        {
            m_shopButton.interactable = false;
            m_shopIcon.sprite = m_shopIconDisabled;
        }
        else
        {
            // After the first frame past AfterFlow the icon is already normal, so later frames
            // leave interactable alone.
            if (m_shopIcon.sprite == m_shopIconDisabled)
            {
                m_shopButton.interactable = true;
            }
            m_shopIcon.sprite = m_shopIconNormal;
        }
    }

    public int softCurrency
    {
        get { return m_softCurrency; }
        set { m_softCurrency = value; }
    }

    public int hardCurrency
    {
        get { return m_hardCurrency; }
        set { m_hardCurrency = value; }
    }
}
