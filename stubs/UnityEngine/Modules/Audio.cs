// Stand-in for Unity's AudioClip, AudioSource and AudioListener: nothing is heard; a source keeps its
// settings and plays its clip for the clip's length (looping or not) on the simulated clock.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        // A blank clip lasts one second.
        internal AudioClip()
        {
            frequency = 44100;
            channels = 1;
            samples = 44100;
        }

        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        private bool m_playing;
        private bool m_paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }

        public bool isPlaying { get { return m_playing && !m_paused && clip != null; } }

        public void Play()
        {
            m_playing = clip != null;
            m_paused = false;
            time = 0f;
        }

        // One-shots are fire and forget: nothing is kept.
        public void PlayOneShot(AudioClip clip)
        {
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }

        public void Stop()
        {
            m_playing = false;
            m_paused = false;
            time = 0f;
        }

        public void Pause()
        {
            m_paused = m_playing;
        }

        public void UnPause()
        {
            m_paused = false;
        }

        private void OnEnable()
        {
            if (playOnAwake && clip != null && !m_playing)
            {
                Play();
            }
        }

        private void OnDisable()
        {
            Stop();
        }

        private void Update()
        {
            if (!isPlaying)
            {
                return;
            }
            time += Time.unscaledDeltaTime * Mathf.Abs(pitch);
            if (time >= clip.length)
            {
                if (loop && clip.length > 0f)
                {
                    time %= clip.length;
                }
                else
                {
                    Stop();
                }
            }
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        /// <summary>
        /// Nothing here reads pause, so sources keep advancing. In Unity, setting it pauses the
        /// playing sources.
        /// </summary>
        public static bool pause { get; set; }
    }
}
