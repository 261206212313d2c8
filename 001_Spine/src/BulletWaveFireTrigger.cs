/*
 * Fires one script trigger when all listed bullet waves are spawning and another when any of them
 * is not, once per change rather than every physics step.
 */
using UnityEngine;

public class BulletWaveFireTrigger : UpdatableObject
{
    public BulletWave[] _bulletWaves;
    public ScriptTrigger _triggerWhenFiring;
    public ScriptTrigger _triggerWhenIdle;

    private bool mTriggeredIdle;
    private bool mTriggeredFire;

    public override void fixedUpdate()
    {
        // Starts true, so an empty wave array counts as firing.
        bool isFiring = true;
        foreach (BulletWave bulletWave in _bulletWaves)
        {
            isFiring = isFiring && bulletWave.isSpawningBullets();
        }

        if (isFiring)
        {
            // Clearing the opposite flag re-arms the idle trigger for the next change; both flags
            // start false, so the first step always fires one of the two triggers.
            mTriggeredIdle = false;
            if (!mTriggeredFire)
            {
                mTriggeredFire = true;
                _triggerWhenFiring.trigger();
            }
        }
        else
        {
            mTriggeredFire = false;
            if (!mTriggeredIdle)
            {
                mTriggeredIdle = true;
                _triggerWhenIdle.trigger();
            }
        }
    }

    public override bool shouldDestroy()
    {
        return false;
    }
}
