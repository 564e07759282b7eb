/*
 * Runs a pair of loading doors around scene changes. The close methods store a pending scene name
 * or callback, pick a random localized tip unless a close is already under way, and play
 * DoorsClose. The animation reaches OnClose through DoorAnimatorCallback; OnClose hides the load
 * popup, marks the doors closed, starts the async load and runs the callback. When the doors are
 * already closed, OnClose runs at once. DoorOpener calls Open when its object starts, which plays
 * DoorsOpen, and OnOpen marks the doors open. CloseChangeAndOpenSlot also leaves a slot that
 * TryToOpenSlot hands out once.
 */
using System.Collections;
using System.Collections.Generic;
using TorveTor;
using Holoville.HOTween;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


namespace UI
{

    //  Used for hooking up the door closing and opening animation callback
    public class DoorAnimatorCallback : MonoBehaviour
    {
        public void OnClose()
        {
            BehaviourSingleton<Doors>.Instance.OnClose();
        }

        public void OnOpen()
        {
            BehaviourSingleton<Doors>.Instance.OnOpen();
        }
    }

    public class DoorOpener : MonoBehaviour
    {
        void Start()
        {
            BehaviourSingleton<Doors>.Instance.Open();
        }
    }

    public class Doors : BehaviourSingleton<Doors>
    {
        [SerializeField]
        private List<string> m_tips;
        private string m_newScene;

        //  Door animator
        [SerializeField]
        private Animator m_animator;
        /// <summary>
        /// True from any close request until Open; repeat requests during a close keep the tip
        /// already shown.
        /// </summary>
        private bool m_isClosing;
        private System.Action m_callback;

        [SerializeField]
        private Text m_text;

        private bool m_shuffleToSlot;
        private int m_slotToShuffle;

        public class SceneChangedEvent : EventManager.IEvent
        {
            public string scene;
        }

        /// <summary>
        /// Starts open, so the first close request plays the animation.
        /// </summary>
        private bool m_isOpen = true;

        public bool IsOpen()
        {
            return m_isOpen;
        }

        public void CloseChangeAndOpenSlot(string scene, int slot)
        {
            DebugWrapper.Log("close");
            m_callback = null;
            m_newScene = scene;

            if (m_isOpen)
            {
                if (!m_isClosing)
                {
                    m_text.text = Utils.Localizer.Instance.Convert(m_tips[Random.Range(0, m_tips.Count)]);
                }
                m_animator.Play("DoorsClose");
            }
            else
            {
                // Already closed: the scene change starts right away instead of waiting for the
                // animation event.
                OnClose();
            }

            m_isClosing = true;

            m_shuffleToSlot = true;

            m_slotToShuffle = slot;
        }

        public void CloseAndChangeScene(string scene)
        {
            DebugWrapper.Log("close");
            m_callback = null;
            m_newScene = scene;

            if (m_isOpen)
            {
                if (!m_isClosing)
                {
                    m_text.text = Utils.Localizer.Instance.Convert(m_tips[Random.Range(0, m_tips.Count)]);
                }
                m_animator.Play("DoorsClose");
            }
            else
            {
                OnClose();
            }

            m_isClosing = true;
        }

        public void CloseWithCallback(System.Action callback)
        {
            DebugWrapper.Log("close");
            m_callback = callback;
            // An empty scene name makes OnClose change no scene and only run the callback.
            m_newScene = string.Empty;

            if (m_isOpen)
            {
                if (!m_isClosing)
                {
                    m_text.text = Utils.Localizer.Instance.Convert(m_tips[Random.Range(0, m_tips.Count)]);
                }
                m_animator.Play("DoorsClose");
            }
            else
            {
                OnClose();
            }

            m_isClosing = true;
        }

        public void Open()
        {
            m_isClosing = false;

            DebugWrapper.Log("Doors open");

            if (m_isOpen)
            {
                // Already open: no animation, just the state update.
                OnOpen();
            }
            else
            {
                m_animator.Play("DoorsOpen");
            }
        }

        public void OnOpen()
        {
            m_isOpen = true;
        }

        public void OnClose()
        {
            PopupManager.Instance.HideLoadPopup();
            m_isOpen = false;

            if (!string.IsNullOrEmpty(m_newScene))
            {
                DebugWrapper.Log("change scene to " + m_newScene);
                StartCoroutine(this.ChangeSceneRoutine(m_newScene));
                // Cleared once the load starts so a later OnClose does not load the scene again.
                m_newScene = string.Empty;
            }

            if (m_callback != null)
                m_callback();
        }

        private IEnumerator ChangeSceneRoutine(string sceneName)
        {
            // The event is sent only after the async load has completed.
            yield return Application.LoadLevelAsync(sceneName);
            EventManager.Send(new SceneChangedEvent() { scene = sceneName });
        }


        /// <summary>
        /// Hands out the stored slot once, then -1: after CloseChangeAndOpenSlot(scene, 3) the
        /// first call returns 3 and the next returns -1.
        /// </summary>
        public int TryToOpenSlot()
        {
            if (m_shuffleToSlot)
            {
                m_shuffleToSlot = false;
                
                return m_slotToShuffle;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Clears the scene and callback, so the doors just close.
        /// </summary>
        internal void Close()
        {
            DebugWrapper.Log("Doors close");
            m_callback = null;
            m_newScene = string.Empty;

            if (m_isOpen)
            {
                if (!m_isClosing)
                {
                    m_text.text = Utils.Localizer.Instance.Convert(m_tips[Random.Range(0, m_tips.Count)]);
                }
                m_animator.Play("DoorsClose");
            }
            else
            {
                OnClose();
            }

            m_isClosing = true;
        }
    }
}
