/*
 * Drives a group of particle systems as one effect. On Start it takes the longest duration among
 * them as the effect's length. The periodic update stops all systems once that length has passed
 * and no system loops or is visible, and shouldDestroy reports when the effect can be removed. The
 * remaining methods apply orientation, emission, playback and lifetime changes to every system
 * together, and setDontDestroy holds the effect alive regardless of timing.
 */
using UnityEngine;
using Selbevio.Core;

public class ParticlesController : UpdatableObject
{
    public ParticleSystem[] _particleSystems;

    public float TimeForParticleExpiration = 5.0f;

    private float mTimePassed;
    private float mTotalTime;

    private bool mDontDestroy;

    protected override void Start()
    {
        base.Start();

        mTotalTime = 0.0f;

        foreach (ParticleSystem ps in _particleSystems)
        {
            // Durations of 1.5 and 3 give mTotalTime = 3.
            mTotalTime = Mathf.Max(mTotalTime, ps.duration);
        }
    }

    public override void fixedUpdate()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // Time accumulates only while the object is active in the hierarchy.
        mTimePassed += Time.deltaTime;
        if (mTimePassed < mTotalTime)
        {
            return;
        }

        foreach (ParticleSystem ps in _particleSystems)
        {
            // A single looping or on-screen system keeps the whole group running.
            if (ps.loop || ps.GetComponent<Renderer>().isVisible)
            {
                return;
            }
        }

        foreach (ParticleSystem ps in _particleSystems)
        {
            ps.Stop();
        }
    }

    public override bool shouldDestroy()
    {
        // Inactive objects and paused time (time scale near zero) never count as finished.
        if (mDontDestroy || !gameObject.activeInHierarchy || Time.timeScale < 0.00001f)
        {
            return false;
        }

        // With mTotalTime 3 and the default expiration of 5, after 8 seconds only looping systems
        // that are still playing hold the effect; before that, any playing system does.
        bool noLoopEnough = mTimePassed > mTotalTime + TimeForParticleExpiration;

        foreach (ParticleSystem ps in _particleSystems)
        {
            if (!noLoopEnough || ps.loop)
            {
                if (ps.isPlaying)
                {
                    return false;
                }
            }
        }

        return true;
    }

    public void faceDirection(Vector2 dir)
    {
        // Atan2 gives the angle from the +x axis in radians; (0, 1) gives 90 degrees.
        faceAngle(Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
    }

    public void faceAngle(float angle)
    {
        // Rotate turns relative to the current rotation, so repeated calls add up instead of
        // setting an absolute angle.
        transform.Rotate(new Vector3(0, 0, angle));
    }

    public void enableEmission(bool enable)
    {
        foreach (ParticleSystem ps in _particleSystems)
        {
            ps.enableEmission = enable;
            if (!enable)
            {
                // Turning looping off as well lets a stopped effect run out, so shouldDestroy can
                // eventually return true.
                ps.loop = false;
            }
        }
    }

    public void pauseEmission()
    {
        foreach (ParticleSystem ps in _particleSystems)
        {
            ps.enableEmission = false;
        }
    }

    public void resumeEmission()
    {
        foreach (ParticleSystem ps in _particleSystems)
        {
            ps.enableEmission = true;
        }
    }

    private void clearParticles(ref ParticleSystem.Particle particle, float timeLimit)
    {
        particle.lifetime = Mathf.Min(particle.lifetime, timeLimit);
    }

    public void clearParticles(float timeLimit)
    {
        int n = _particleSystems.Length;
        int maxParticles = 0;
        for (int i = 0; i < n; ++i)
        {
            maxParticles = Mathf.Max(maxParticles, _particleSystems[i].particleCount);
        }
        // One buffer sized for the largest particle count serves every system, and GetParticles
        // returns how many entries it filled.
        ParticleSystem.Particle[] particles = new ParticleSystem.Particle[maxParticles];
        for (int i = 0; i < n; ++i)
        {
            int num = _particleSystems[i].GetParticles(particles);
            for (int p = 0; p < num; ++p)
            {
                // Caps each particle's remaining lifetime, so 4 s becomes 0.5 s with timeLimit
                // 0.5, while shorter lifetimes stay as they are.
                clearParticles(ref particles[p], timeLimit);
            }
            _particleSystems[i].SetParticles(particles, num);
            _particleSystems[i].enableEmission = false;
            _particleSystems[i].loop = false;
        }
    }

    public void stopEmitting()
    {
        foreach (ParticleSystem ps in _particleSystems)
        {
            ps.Stop();
        }
    }

    public void play()
    {
        foreach (ParticleSystem ps in _particleSystems)
        {
            ps.Play();
        }
    }
    public void setDontDestroy(bool dontDestroy)
    {
        mDontDestroy = dontDestroy;
    }
}
