// Stand-in for the Unity engine (UnityEngine): AudioSource and AudioClip. Nothing is heard: a source keeps
// its settings and plays its clip on unscaled time (sound is not slowed by Time.timeScale), so `time`
// advances while it plays and a clip that does not loop stops once its length has passed.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        float m_Length;

        AudioClip() { }

        public float length { get { return m_Length; } }

        // Unity's way to make a clip from code: its length is lengthSamples / frequency seconds.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.m_Length = frequency > 0 ? (float)lengthSamples / frequency : 0f;
            return clip;
        }
    }

    public class AudioSource : Behaviour
    {
        AudioClip m_Clip;
        bool m_Playing;
        // While playing, time = m_TimeAtStart + (Time.unscaledTime - m_StartedAt); while stopped, m_TimeAtStart.
        float m_TimeAtStart;
        float m_StartedAt;
        // A one-shot clip plays until this unscaled time.
        float m_OneShotsEnd = float.NegativeInfinity;
        bool m_Loop;
        float m_Pitch = 1f;
        float m_Volume = 1f;
        float m_SpatialBlend;

        public AudioClip clip
        {
            get { return m_Clip; }
            set {
                if (ReferenceEquals(m_Clip, value)) return;
                m_Clip = value;
                m_Playing = false;
                m_TimeAtStart = 0f;
            }
        }

        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float spatialBlend { get { return m_SpatialBlend; } set { m_SpatialBlend = Mathf.Clamp01(value); } }

        bool ClipPlaying
        {
            get {
                if (!m_Playing || !m_Clip) return false;
                if (!m_Loop && m_TimeAtStart + (Time.unscaledTime - m_StartedAt) >= m_Clip.length) {
                    m_Playing = false;
                    m_TimeAtStart = 0f;
                }
                return m_Playing;
            }
        }

        public bool isPlaying { get { return ClipPlaying || Time.unscaledTime < m_OneShotsEnd; } }

        // The playback position in the clip, in seconds.
        public float time
        {
            get {
                if (!ClipPlaying) return m_TimeAtStart;
                float t = m_TimeAtStart + (Time.unscaledTime - m_StartedAt);
                return m_Clip.length > 0f ? t % m_Clip.length : 0f;
            }
            set {
                m_TimeAtStart = value;
                m_StartedAt = Time.unscaledTime;
            }
        }

        public void Play()
        {
            if (!m_Clip) return;
            // A stopped source starts where `time` was set (0 unless set); a playing one starts over.
            if (ClipPlaying) m_TimeAtStart = 0f;
            m_StartedAt = Time.unscaledTime;
            m_Playing = true;
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (!clip) return;
            m_OneShotsEnd = Mathf.Max(m_OneShotsEnd, Time.unscaledTime + clip.length);
        }

        public void Stop()
        {
            m_Playing = false;
            m_TimeAtStart = 0f;
            m_OneShotsEnd = float.NegativeInfinity;
        }
    }
}
