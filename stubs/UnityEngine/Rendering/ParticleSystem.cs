// Stand-in for the Unity engine (UnityEngine): ParticleSystem (playing and emission state, no simulation).
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public float lifetime;
        }

        [SerializeField] float m_Duration = 5f;
        [SerializeField] bool m_Looping = true;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] bool m_EnableEmission = true;
        [System.NonSerialized] bool mPlaying;
        [System.NonSerialized] float mStartTime;
        [System.NonSerialized] Particle[] mParticles = new Particle[0];

        public float duration { get { return m_Duration; } }
        public bool loop { get { return m_Looping; } set { m_Looping = value; } }
        public bool enableEmission { get { return m_EnableEmission; } set { m_EnableEmission = value; } }

        // Playing from Play until Stop; a system that does not loop ends once its duration has passed (game time).
        public bool isPlaying { get { return mPlaying && (m_Looping || Time.time - mStartTime < m_Duration); } }
        /// <summary>
        /// Counts only what SetParticles stored. Playing emits nothing here, and stored particles
        /// never age or die, unlike Unity, where emission adds particles and each is removed when
        /// its lifetime runs out.
        /// </summary>
        public int particleCount { get { return mParticles.Length; } }

        void Awake()
        {
            // Unity gives every particle system its renderer.
            if (GetComponent<Renderer>() == null) gameObject.AddComponent<ParticleSystemRenderer>();
            if (m_PlayOnAwake) Play();
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            if (!isPlaying) { mPlaying = true; mStartTime = Time.time; }
            if (withChildren) foreach (var ps in Children()) ps.Play(false);
        }

        public void Stop() { Stop(true); }
        public void Stop(bool withChildren)
        {
            mPlaying = false;
            if (withChildren) foreach (var ps in Children()) ps.Stop(false);
        }

        System.Collections.Generic.IEnumerable<ParticleSystem> Children()
        {
            foreach (var ps in GetComponentsInChildren<ParticleSystem>(true)) if (ps != this) yield return ps;
        }

        public int GetParticles(Particle[] particles)
        {
            int n = System.Math.Min(particles.Length, mParticles.Length);
            System.Array.Copy(mParticles, particles, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            mParticles = new Particle[System.Math.Max(0, System.Math.Min(size, particles.Length))];
            System.Array.Copy(particles, mParticles, mParticles.Length);
        }
    }
}
