// Stand-in for the Unity engine (UnityEngine): AudioSource and AudioClip (playing state, clip and volume kept; nothing is heard).
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        [SerializeField] float m_Length;

        AudioClip() { }
        public float length { get { return m_Length; } }

        // Unity's way to make a clip in code; here it only gives the clip its name and length.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, m_Length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
        }
    }

    // Time runs on Time.realtimeSinceStartup: audio does not follow Time.timeScale, as in Unity.
    public class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] bool m_Loop;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] bool m_Mute;
        [System.NonSerialized] bool mPlaying, mPaused;
        [System.NonSerialized] float mStart, mPausedAt, mOneShotEnd;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public bool mute { get { return m_Mute; } set { m_Mute = value; } }

        static float Now { get { return Time.realtimeSinceStartup; } }
        float Length { get { return m_Clip != null ? m_Clip.length : 0f; } }
        float Elapsed { get { return (mPaused ? mPausedAt : Now) - mStart; } }

        // True after Play/PlayDelayed until Stop, or until a clip with a length has played out (not when looping);
        // a one-shot counts while its clip lasts (placeholder clips have length 0, so it is over at once).
        public bool isPlaying
        {
            get
            {
                if (mPaused) return false;
                if (Now < mOneShotEnd) return true;
                if (!mPlaying) return false;
                return m_Loop || Length <= 0f || Elapsed < Length;   // also while a PlayDelayed waits
            }
        }

        // Playback position in seconds within the clip.
        public float time
        {
            get
            {
                if (!mPlaying) return 0f;
                float t = System.Math.Max(0f, Elapsed), len = Length;
                if (len <= 0f) return 0f;
                return m_Loop ? t % len : System.Math.Min(t, len);
            }
            set { if (mPlaying) mStart = (mPaused ? mPausedAt : Now) - value; }
        }

        void Awake() { if (m_PlayOnAwake && m_Clip != null) Play(); }

        // As in Unity, Play on a paused source resumes it.
        public void Play() { if (mPaused) UnPause(); else { mPlaying = true; mStart = Now; } }
        public void PlayDelayed(float delay) { mPlaying = true; mPaused = false; mStart = Now + delay; }
        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null) mOneShotEnd = System.Math.Max(mOneShotEnd, Now + clip.length);
        }
        public void Stop() { mPlaying = false; mPaused = false; mOneShotEnd = 0f; }
        public void Pause() { if (isPlaying) { mPaused = true; mPausedAt = Now; } }
        public void UnPause()
        {
            if (!mPaused) return;
            mPaused = false;
            mStart += Now - mPausedAt;
            if (mOneShotEnd > mPausedAt) mOneShotEnd += Now - mPausedAt;
        }
    }
}
