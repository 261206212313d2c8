/*
 * Controls an invisible, undamageable clone whose only reaction to play is its transparency. An
 * outside call to startFade takes priority: it records its target as mMasterAlpha and blocks the
 * clone's own hit fades until the inherited mTimeLeft countdown ends. Otherwise bullets touching
 * its trigger dim it. onOriginalDied ends it, either at once or after the death animation
 * completes.
 */
using UnityEngine;

public class GuardianClone : GuardianBase
{
    [System.NonSerialized, HideInInspector]
    public BulletWave[] _bulletWaves;
    public PathFollower _pathFollower;
    public float _alphaWhenHit;
    public float _alphaSpeedWhenHit;
    public float _hitTimeoutCheck;
    /// <summary>
    /// Seconds left before the hit dimming is undone. Every bullet contact refreshes it, so steady
    /// contact keeps the clone dimmed.
    /// </summary>
    private float mHitCheckTimeLeft;
    private bool mOverride;
    private float mMasterAlpha;

	protected override void Start ()
    {
        base.Start();
        setAnimation((int)AnimationType.Idle);
        setAlpha(0.0f);
	}

    protected override void updateLiving()
    {
        if (mHitCheckTimeLeft > 0.0f)
        {
            mHitCheckTimeLeft -= Time.deltaTime;
            if (mHitCheckTimeLeft <= 0.0f)
            {
                // The hit window ran out, so the clone fades back towards full alpha.
                // startLocalFade only accepts this when mMasterAlpha is at least 1.
                startLocalFade(1.0f, _alphaSpeedWhenHit);
            }
        }
        if (mTimeLeft > 0.0f)
        {
            mTimeLeft -= Time.deltaTime;
            updateAlpha();
            if (mTimeLeft <= 0.0f)
            {
                // The external fade is over, so hit fades are accepted again.
                mOverride = false;
            }
        }
    }

    public override void startFade(float alpha, float speed)
    {
        mOverride = true;
        mMasterAlpha = alpha;
        base.startFade(alpha, speed);
    }

    private void startLocalFade(float alpha, float speed)
    {
        // Local fades never rise above the last external target. Because mMasterAlpha starts at 0,
        // every positive local target is dropped until startFade has run once.
        if (mOverride || alpha > mMasterAlpha)
        {
            return;
        }
        base.startFade(alpha, speed);
    }

    protected override void onAlphaChange()
    {

    }

    public void onOriginalDied()
    {
        mLifeState = LifeState.Dead;
        if (!gameObject.activeInHierarchy)
        {
            // Unity does not update an inactive object, so its death animation could never finish.
            // Active clones are instead flagged for destruction in onAnimationComplete.
            Destroy(gameObject);
        }
        else
        {
            setAnimation((int)AnimationType.Death);
        }
    }

    protected override void playDeadAnimation() { }

    /// <summary>
    /// These empty overrides keep the clone out of the normal damage, healing and death flow.
    /// </summary>
    protected override void updateDying() {}
    protected override void updateDead() {}
    protected override void die() {}
    protected override void dieInstantly() {}
    public override void dealDamage(int damage) {}
    public override void onHealthGiven(int amount) {}
    public override void onHealthTaken(int amount) {}

    protected override void onAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (mLifeState == LifeState.Dead)
        {
            mShouldDestroy = true;
        }
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        onTrigger(collider);
    }

    private void OnTriggerStay2D(Collider2D collider)
    {
        onTrigger(collider);
    }

    private void onTrigger(Collider2D collider)
    {
        if (mOverride)
        {
            return;
        }
        Bullet bullet = collider.GetComponent<Bullet>();
        if (bullet == null)
        {
            return;
        }
        // The clone dims only when a contact starts. Later contacts just restart the timer below.
        if (mHitCheckTimeLeft <= 0.0f)
        {
            startLocalFade(_alphaWhenHit, _alphaSpeedWhenHit);
        }
        mHitCheckTimeLeft = _hitTimeoutCheck;
    }
}
