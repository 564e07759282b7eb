/*
 * Closes the popup once its timer, set through time or the inspector, counts down below zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup {
  public class TimeoutPopup : Popup {
    [SerializeField]
    protected float m_timer; // a timer that closes the popup when finished

    [SerializeField]
    private Text m_friendlyText;

    public float time {
      set {
        m_timer = value;
      }
    }

    public void SetFriendlyText(string text) {
      m_friendlyText.text = text;
    }

    void Update() {
      // The timer counts down in frame time, so a value of 3 closes the popup after about three
      // seconds.
      m_timer -= Time.deltaTime;

      if (m_timer < 0) {
        Close();
      }
    }
  }
}
