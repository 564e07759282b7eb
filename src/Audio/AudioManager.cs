using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Audio
{
    /// <summary>
    /// Plays sound effects on per-channel pools of AudioSources it owns, and one music track on a
    /// source of its own. With sound switched off (Settings.soundEnabled) every source is muted and
    /// Play answers null, which all callers accept.
    /// </summary>
    public class AudioManager : BehaviourSingleton<AudioManager>
    {
        public enum Channel
        {
            SoundEffectsGeneric,
            SoundEffectsImpact,
            SoundEffectsExplosion,
            SoundEffectsShoot,
            SoundEffectsLaser,
            UI
        }

        public enum Music
        {
            None,
            Menu,
            Intro,
            Battle,
            BattleVictory,
            BattleDefeat
        }

        private const int MAX_SOURCES_PER_CHANNEL = 8;

        [SerializeField]
        private AudioClip m_menuMusic;
        [SerializeField]
        private AudioClip m_introMusic;
        [SerializeField]
        private AudioClip m_battleMusic;
        [SerializeField]
        private AudioClip m_victoryMusic;
        [SerializeField]
        private AudioClip m_defeatMusic;
        [SerializeField]
        private float m_musicVolume = 0.6f;

        private readonly Dictionary<Channel, List<AudioSource>> m_pools = new Dictionary<Channel, List<AudioSource>>();
        private AudioSource m_musicSource;
        private Music m_currentMusic = Music.None;
        private bool m_soundEnabled = true;

        public Music currentMusic
        {
            get { return m_musicSource != null && m_musicSource.isPlaying ? m_currentMusic : Music.None; }
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_isDestroyed)
            {
                return;
            }
            m_musicSource = CreateSource();
            m_musicSource.volume = m_musicVolume;
        }

        private void Start()
        {
            // In Start, so Settings has read its saved choice in its Awake.
            Settings settings = BehaviourSingleton<Settings>.Instance;
            if (!m_isDestroyed && settings != null)
            {
                SetSoundEnabled(settings.soundEnabled);
            }
        }

        public AudioSource Play(Channel channel, AudioClip clip, float pitchOffset = 0f)
        {
            if (!m_soundEnabled || clip == null)
            {
                return null;
            }
            AudioSource source = GetFreeSource(channel);
            source.clip = clip;
            source.loop = false;
            source.pitch = 1f + pitchOffset;
            source.Play();
            return source;
        }

        /// <summary>
        /// Plays one clip of the list, picked at random.
        /// </summary>
        public AudioSource Play(Channel channel, List<AudioClip> clips, float pitchOffset = 0f)
        {
            if (clips == null || clips.Count == 0)
            {
                return null;
            }
            return Play(channel, clips[Random.Range(0, clips.Count)], pitchOffset);
        }

        /// <summary>
        /// Starts a track. The same track already playing keeps playing unless restart is set.
        /// </summary>
        public void PlayMusic(Music type, bool restart, bool loop)
        {
            if (!restart && type == currentMusic)
            {
                return;
            }
            AudioClip clip = GetMusicClip(type);
            m_musicSource.Stop();
            m_currentMusic = type;
            if (clip == null)
            {
                if (type != Music.None)
                {
                    Debug.LogWarning("AudioManager: no clip for music " + type);
                }
                return;
            }
            m_musicSource.clip = clip;
            m_musicSource.loop = loop;
            m_musicSource.Play();
        }

        public void StopMusic()
        {
            m_musicSource.Stop();
            m_currentMusic = Music.None;
        }

        public void SetSoundEnabled(bool enabled)
        {
            m_soundEnabled = enabled;
            m_musicSource.mute = !enabled;
            foreach (List<AudioSource> pool in m_pools.Values)
            {
                foreach (AudioSource source in pool)
                {
                    source.mute = !enabled;
                }
            }
        }

        private AudioClip GetMusicClip(Music type)
        {
            switch (type)
            {
                case Music.Menu: return m_menuMusic;
                case Music.Intro: return m_introMusic;
                case Music.Battle: return m_battleMusic;
                case Music.BattleVictory: return m_victoryMusic;
                case Music.BattleDefeat: return m_defeatMusic;
                default: return null;
            }
        }

        /// <summary>
        /// A source of the channel that is not playing; a new one while the pool is small, else the
        /// first one that is not looping (a loop belongs to a caller that stops it).
        /// </summary>
        private AudioSource GetFreeSource(Channel channel)
        {
            List<AudioSource> pool;
            if (!m_pools.TryGetValue(channel, out pool))
            {
                pool = new List<AudioSource>();
                m_pools[channel] = pool;
            }
            AudioSource free = pool.Find(s => !s.isPlaying);
            if (free == null && pool.Count < MAX_SOURCES_PER_CHANNEL)
            {
                free = CreateSource();
                pool.Add(free);
            }
            if (free == null)
            {
                free = pool.Find(s => !s.loop) ?? pool[0];
                pool.Remove(free);
                pool.Add(free);
                free.Stop();
            }
            return free;
        }

        private AudioSource CreateSource()
        {
            AudioSource source = gameObject.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.mute = !m_soundEnabled;
            return source;
        }
    }
}
