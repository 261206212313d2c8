/*
 * Turns the patrolling enemy into one that stops and attacks in place while a player is near. In
 * Walking it runs the base patrol until _playerDetect sees a player or a scream arrives. In Alert
 * it brakes with StopDrag and plays Attacking, then a repeating AttackingStrong. The inherited
 * attack is allowed only after the skeleton fires a "spikes_released" event. Alert lasts as long
 * as players remain detected, renewed every AlertTime seconds.
 */
using UnityEngine;

public class PlatformEnemyStatic : PlatformEnemy
{
    protected enum StaticState
    {
        Walking,
        Alert,
    }

    public float AlertTime = 2.0f;
    public float StopDrag = 1000.0f;
    public PlayerDetect _playerDetect;
    private StaticState mStaticState;
    private float mTimeLeft;
    private bool mCanAttack;

    protected override void Start()
    {
        base.Start();
        mSkeletonAnimation.state.Event += new Spine.AnimationState.EventDelegate(onEvent);
        mStaticState = StaticState.Walking;
        mCanAttack = false;
        setAnimation((int)AnimationType.Idle);
    }

    protected override void updateLiving()
    {
        switch (mStaticState)
        {
            case StaticState.Walking:
                if (_playerDetect.getPlayerList().Count > 0)
                {
                    setAlertState();
                }
                else
                {
                    mRigidbody.drag = 0.0f;
                    base.updateLiving();
                }
                break;
            case StaticState.Alert:
                if (Utils.isTouchingGround((BoxCollider2D)mMainCollider))
                {
                    // Brakes only when the enemy is not rising, so an upward knockback is not cut
                    // short.
                    if (mRigidbody.velocity.y <= 0.01f)
                    {
                        mRigidbody.drag = StopDrag;
                    }
                }
                mTimeLeft -= Time.deltaTime;
                // On first entry mTimeLeft keeps its old value, which is 0 at start. The next
                // frame therefore already checks for players and either renews the timer to
                // AlertTime or returns to Walking.
                if (mTimeLeft <= 0.0f)
                {
                    if (_playerDetect.getPlayerList().Count > 0)
                    {
                        mTimeLeft = AlertTime;
                    }
                    else
                    {
                        mStaticState = StaticState.Walking;
                    }
                }
                else if (!isPlayingAnimation((int)AnimationType.Attacking) &&
                    !isPlayingAnimation((int)AnimationType.AttackingStrong))
                {
                    // After the one-shot Attacking ends, AttackingStrong takes over and loops
                    // until the alert ends.
                    setAnimation((int)AnimationType.AttackingStrong);
                }
                break;
        }
    }

    public override void onScreamReached(PlayerController sender)
    {
        if (IgnorePlayerScream || mLifeState != LifeState.Living || mShouldDestroy || !mInitialized)
        {
            return;
        }
        base.onScreamReached(sender);
        setAlertState();
    }

    protected virtual void setAlertState()
    {
        if (mStaticState == StaticState.Alert)
        {
            mTimeLeft = AlertTime;
        }
        else
        {
            mStaticState = StaticState.Alert;
            setAnimation((int)AnimationType.Attacking);
            // Attacks stay blocked until the attack animation fires its spikes event.
            mCanAttack = false;
        }
    }

    protected override void updateAttack()
    {
        // mCanAttack is cleared only on entering Alert, so after one release it stays set through
        // later renewals.
        if (mStaticState == StaticState.Alert && mCanAttack)
        {
            base.updateAttack();
        }
    }

    protected virtual void onEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        switch (e.Data.Name)
        {
            case "spikes_released":
                mCanAttack = true;
                break;
        }
    }

    protected override bool isLoopableAnimation(int animation)
    {
        switch ((AnimationType)animation)
        {
            case AnimationType.Dying:
            case AnimationType.Attacking:
                return false;
        }
        return true;
    }
}
