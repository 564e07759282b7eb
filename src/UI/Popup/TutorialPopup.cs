using Audio;
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI.Popup {
  /// <summary>
  /// Shows a text typed letter by letter. Fancy!
  /// </summary>
  public class TutorialPopup : Popup {
    [SerializeField]
    private Text m_text; // What we will type

    [SerializeField]
    private string m_textString; // What we want to type

    [SerializeField]
    private Animator m_animator; // used to show and hide the popup

    public bool dontAnimate; // used in FirstTimeFlow.

    private AudioSource m_audioSource; // Plays a sound while the text is typed

    [SerializeField]
    private AudioClip m_textAudioClip; // sound assigned to text

    [SerializeField]
    private AudioClip m_showAudioClip; // sound assigned to showing tutorial

    [SerializeField]
    private AudioClip m_hideAudioClip; // sound assigned to hiding tutorial

    private bool m_isTwoPart; // do we need to close one and show another?
    private string m_endString; // second part of text we want to type

    private void Start() {
      Show();
    }
    
    /// <summary>
    /// Show the tutorial 
    /// </summary>
    public void Show() {
      // The box starts empty. AnimateText later tweens it to the full string.
      m_text.text = string.Empty;
      if (!dontAnimate) {
        AudioManager.Instance.Play(AudioManager.Channel.UI, m_showAudioClip, 0.0f);
        m_animator.Play("Show");
      }
    }
    
    /// <summary>
    /// Close the tutorial and if there is
    /// something more to this text, show another popup
    /// </summary>
    public override void Close() {
      // The flag is reset before the recursive Close, so the second call takes the hide branch and
      // the recursion stops.
      if (m_isTwoPart) {
        FirstTimeFlow.Instance.ShowDialog(m_endString);
        m_isTwoPart = false;
        Close();
      } else {
        AudioManager.Instance.Play(AudioManager.Channel.UI, m_hideAudioClip, 0.0f);
        
        if (m_audioSource != null && m_audioSource.isPlaying) {
          m_audioSource.Stop();
        }
        m_animator.Play("Hide");
        // The delay lets the Hide animation play before the object is destroyed.
        Destroy(this.gameObject, 0.45f);
      }
    }
    
    /// <summary>
    /// Make sure we don't leave a sound behind when destroyed
    /// </summary>
    private void OnDestroy() {
      // The typing sound loops, so it must be stopped here or it would keep playing after the
      // popup is gone.
      if (m_audioSource != null && m_audioSource.isPlaying) {
        m_audioSource.Stop();
      }
    }

    /// <summary>
    /// When the text is assigned it can actually consist of two parts.
    /// </summary>
    public string text {
      set {
        m_textString = Localizer.Instance.Convert(value);
        // Text after the [BR] marker, which is 4 characters long, becomes the second dialog. For
        // "A[BR]B" the popup types "A" and then shows "B". Only the first marker splits the text.
        int pos = m_textString.IndexOf("[BR]");
        if (pos != -1) {
          string start = m_textString.Substring(0, pos);
          m_endString = m_textString.Substring(pos + 4);
          m_textString = start;
          m_isTwoPart = true;
        }
      }
    }

    public Animator animator {
      get {
        return m_animator;
      }
    }

    /// <summary>
    /// Uses HOTween to show text letter by letter.
    /// </summary>
    public void AnimateText() {
      m_audioSource = AudioManager.Instance.Play(AudioManager.Channel.UI, m_textAudioClip, 0.0f);
      if (m_audioSource != null) {
        // The loop keeps the clip running for the whole tween. OnTextAnimationDone stops it.
        m_audioSource.loop = true;
      }

      HOTween.To(m_text, 1f, new TweenParms().Prop("text", m_textString).
        Ease(EaseType.Linear).OnComplete(OnTextAnimationDone));
    }

    /// <summary>
    /// Callback called when the text has finished being typed
    /// </summary>
    private void OnTextAnimationDone() {
      if (m_audioSource != null) {
        m_audioSource.Stop();        
      }
    }
  }
}
