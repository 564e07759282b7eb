/*
 * Plays the shipyard's module drag and place sounds by handing each clip to the AudioManager's UI
 * channel; when no AudioManager instance exists, nothing plays.
 */
using UnityEngine;

namespace Audio
{
    /// <summary>
    /// The shipyard's interface sounds, played on the UI channel of the AudioManager.
    /// </summary>
    public class UIAudio : BehaviourSingleton<UIAudio>
    {
        [SerializeField]
        private AudioClip m_moduleDragClip;
        [SerializeField]
        private AudioClip m_modulePlaceClip;

        public void PlayModuleDragSound()
        {
            Play(m_moduleDragClip);
        }

        public void PlayModulePlaceSound()
        {
            Play(m_modulePlaceClip);
        }

        private void Play(AudioClip clip)
        {
            AudioManager manager = BehaviourSingleton<AudioManager>.Instance;
            // AudioManager.Play returns null for a null clip or while sound is off, so an
            // unassigned clip field just stays silent.
            if (manager != null)
            {
                manager.Play(AudioManager.Channel.UI, clip);
            }
        }
    }
}
