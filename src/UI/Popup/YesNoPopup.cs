/*
 * Shows a title, a message and two button labels set through properties. Either button runs its
 * optional callback and then closes the popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI.Popup {
  /// <summary>
  /// A popup with custom yes and no buttons and a title and a text.
  /// </summary>
  public class YesNoPopup : Popup {
    /// <summary>
    /// Either callback may stay null, and the matching button then only closes the popup.
    /// </summary>
    private Action m_yesCallback;
    private Action m_noCallback;

    [SerializeField]
    private Text m_titleText;

    [SerializeField]
    private Text m_messageText;

    [SerializeField]
    private Text m_okButtonText;

    [SerializeField]
    private Text m_noButtonText;

    public string title {
      set { m_titleText.text = value; }
    }

    public string message {
      set { m_messageText.text = value; }
    }

    public string okButtonText {
      set { m_okButtonText.text = value; }
    }

    public string noButtonText {
      set { m_noButtonText.text = value; }
    }

    public Action yesCallback {
      get { return m_yesCallback; }
      set { m_yesCallback = value; }
    }

    public Action noCallback {
      get { return m_noCallback; }
      set { m_noCallback = value; }
    }

    public void OnYesButton() {
      if (m_yesCallback != null) {
        // The callback runs before Close is called, so it acts while the popup is still shown.
        m_yesCallback();
      }
      
      Close();
    }

    public void OnNoButton() {
      if (m_noCallback != null) {
        m_noCallback();
      }
      // The popup closes whether or not a no callback was set.
      Close();
    }
  }
}
