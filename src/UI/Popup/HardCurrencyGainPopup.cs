/*
 * A timed notice of hard currency gained, with an icon the caller can set.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI.Popup {
  public class HardCurrencyGainPopup : TimeoutPopup {
    [SerializeField]
    private Text m_text;

    [SerializeField]
    private Image m_icon;

    public float amount {
      set {
        // Floors the amount and places it between two placeholder keys before localizing, so 12.9
        // shows as 12.
        m_text.text = Localizer.Instance.Convert("%HARD_CURRENCY_GAIN_A%" + Mathf.FloorToInt(value) + "%HARD_CURRENCY_GAIN_B%");
      }
    }

    public Sprite icon {
      set {
        m_icon.sprite = value;
      }
    }
  }
}
