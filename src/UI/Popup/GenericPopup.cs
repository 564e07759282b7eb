/*
 * A popup with a title, a message and one button, whose texts and callback are set by the caller,
 * such as PopupManager.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup {
  public class GenericPopup : Popup {
    System.Action m_callback;

    [SerializeField]
    private Text m_titleText;

    [SerializeField]
    private Text m_messageText;

    [SerializeField]
    private Text m_buttonText;

    /// <summary>
    /// The title is readable so that PopupManager can match warnings by their already-localized
    /// title.
    /// </summary>
    public string title {
      get {
        return m_titleText.text;
      }
      set {
        m_titleText.text = value;
      }
    }

    public string message {
      set {
        m_messageText.text = value;
      }
    }

    public string buttonText {
      set {
        m_buttonText.text = value;
      }
    }

    public System.Action callback {
      get {
        return m_callback;
      }
      set {
        m_callback = value;
      }
    }

    /// <summary>
    /// Runs the callback, if one is set, before Close destroys the popup.
    /// </summary>
    public void OnButton() {
      if(m_callback != null)
        m_callback();

      Close();
    }
  }
}
