/*
 * The base of every popup: Close destroys the object, and a queued popup first tells PopupManager
 * so that its queue moves on.
 */
using UnityEngine;

namespace UI.Popup {
  public class Popup : MonoBehaviour {
    bool m_isQueued;
    
    public virtual void Close() {
      if(m_isQueued){
        BehaviourSingleton<PopupManager>.Instance.QueueClose(this);
      }
      // Unity's Destroy takes effect later in the frame, so QueueClose still sees this popup.
      Destroy(gameObject);
    }

    public bool isQueued {
      set {
        m_isQueued = value;
      }
    }
  }
}
