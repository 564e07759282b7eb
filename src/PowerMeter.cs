using Holoville.HOTween;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main UI widget on the battle scene shows a indicator on how ur doing
/// power wise.
/// </summary>
public class PowerMeter : NonPersistentSingleton<PowerMeter> {
  private const float MAX_FLASH_TIME = 0.3f;

  [SerializeField]
  private Image m_greenBar;

  [SerializeField]
  private Image m_redBar;

  [SerializeField]
  private Image m_indicator; // the indicator needle

  [SerializeField]
  private EaseType m_easeType;

  [SerializeField]
  private float m_tweenDuration;

  [SerializeField]
  private float m_tweenDelay;

  [SerializeField]
  private Text m_text;

  private bool m_flashing;
  private float m_oldUse;

  /// <summary>
  /// Update the power meter UI part.
  /// </summary>
  /// <param name="gain">Total power of your fleet.</param>
  /// <param name="use">Total power of enemy fleet.</param>
  /// <param name="percentage">Total power of your fleet</param>
  public void UpdateMeter(float gain, float use, float percentage) {
    // An infinite percentage shows a full bar (fill 1). NaN shows as 0.
    bool infinity = float.IsInfinity(percentage);
    percentage = (infinity || float.IsNaN(percentage)) ? 0 : percentage;
    float fill = percentage;
    
    if (infinity) {
      fill = 1;
    }
    // gain or use 0, gray color
    if (gain == 0 || use == 0) {
      m_redBar.color = Color.gray;
      m_flashing = false;
    } else {
      // It flashes only when use exceeds gain and use changed since the last call, so repeated
      // updates with the same value do not flash again.
      if (gain < use && use != m_oldUse) {
        m_flashing = true;
      } else {
        m_flashing = false;
      }
      m_redBar.color = Color.red;
    }
    m_oldUse = use;

    // Running tweens are killed first so a new update does not fight the old fill or flash.
    HOTween.Kill(m_redBar);
    // red bar animation
    HOTween.To(m_redBar, m_tweenDuration, "fillAmount", Mathf.Clamp(1 - fill, 0, 1), false, 
      m_easeType, m_tweenDelay);

    // play a flashing animation if the total use goes over max gain
    if (m_flashing) {
      for (int i = 0; i < 3; i++) {
        // There are three fade-out/fade-in cycles of 0.3 s each. Cycle i starts at 0.6·i s after
        // the delay, 1.8 s in total.
        HOTween.To(m_redBar, MAX_FLASH_TIME, "color",
          new Color(1, 0, 0, 0.1f), false, m_easeType, 
          MAX_FLASH_TIME * i * 2 + m_tweenDelay);

        HOTween.To(m_redBar, MAX_FLASH_TIME, "color",
          Color.red, false, m_easeType, 
          MAX_FLASH_TIME * i * 2 + MAX_FLASH_TIME + m_tweenDelay);
      }
    }

    string myText = Mathf.Round(fill * 100) + "% (" + use + "/" + gain + ")";

    if (m_text != null) {
      // Text cases: both positive shows the percentage with the values, only gain shows INF, and
      // anything else shows 0%.
      if (gain > 0 && use > 0) {
        m_text.text = myText;
      } else if (gain > 0) {
        m_text.text = "INF";
      } else {
        m_text.text = "0%";
      }
    }
  }

  public float powerIndicatorRotation {
    // The value is negated so that a positive value turns the needle clockwise.
    set { m_indicator.transform.rotation = Quaternion.Euler(0, 0, -value); }
  }
}
