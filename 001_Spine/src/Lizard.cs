/*
 * Runs a ground lizard through a small state machine. It walks back and forth and stops when it
 * notices a player, a bullet hit or a scream. Once its one-shot alert animation ends, it runs in
 * its facing direction. Hitting a wall while moving reverses it and makes it wait
 * WaitTimeAfterWallHit seconds before walking again. Every living frame sets the drag from the
 * current state and faces the render object along mSide. Dying switches it to the Dead state,
 * plays the death animation and moves it to the "Dead Body" layer.
 */
using System.Collections.Generic;
using UnityEngine;

public class Lizard : EnemySkeleton
{
    private enum AnimationType
    {
        Walking = 0,
        Alert = 1,
        Running = 2,
        HeardScream= 3,
        /// <summary>
        /// Implicitly 4.
        /// </summary>
        Death,
    }

    private enum LizardState
    {
        Walking,
        Alert,
        Running,
        Waiting,
        Dead,
    }
    
    public PlayerDetect _playerDetect;
    public float WalkForce;
    public float WalkMaxSpeed;
    public float RunForce;
    public float RunMaxSpeed;
    public float StopDrag;
    public float WaitTimeAfterWallHit;
    /// <summary>
    /// Movement direction, -1 or 1.
    /// </summary>
    protected float mSide;
    private LizardState mState;
    private float mWaitTimeLeft;

    protected override void Start()
    {
        base.Start();
        // Matches setFacingDirection: a positive x scale means facing left (-1), and a negative
        // one means facing right.
        mSide = (_renderObject.transform.localScale.x > 0.0f) ? -1.0f : 1.0f;
        setState(LizardState.Walking);
    }

    public override void setFacingDirection(float dir)
    {
        Vector3 scale = _renderObject.transform.localScale;
        // Mathf.Sign returns 1 for 0, so a zero direction faces right. For example, dir 1 gives
        // scale.x equal to -|x|.
        scale.x = Mathf.Abs(scale.x) * -Mathf.Sign(dir);
        _renderObject.transform.localScale = scale;
    }

    protected override void updateLiving()
    {
        mSkeletonAnimation.state.TimeScale = mModifiersAttributes.speedMultiplier * AnimationVelocityScale;
        // Drag is 0 unless a state below brakes, so the moving states roll freely.
        float drag = 0.0f;
        switch (mState)
        {
            case LizardState.Walking:
                List<PlayerController> playerList = _playerDetect.getPlayerList();
                if (playerList != null && playerList.Count > 0)
                {
                    // setState(Alert) sets no animation, so each caller chooses one: Alert here,
                    // HeardScream for screams.
                    setState(LizardState.Alert);
                    setAnimation((int)AnimationType.Alert);
                }
                else
                {
                    updateMoving(WalkForce, WalkMaxSpeed);
                }
                break;
            // Running has no exit of its own. Only a wall hit in updateMoving ends it, through
            // Waiting.
            case LizardState.Running:
                updateMoving(RunForce, RunMaxSpeed);
                break;
            case LizardState.Alert:
                drag = StopDrag;
                break;
            case LizardState.Waiting:
                drag = StopDrag;
                mWaitTimeLeft -= Time.deltaTime;
                if (mWaitTimeLeft <= 0.0f)
                {
                    setState(LizardState.Walking);
                }
                break;
            case LizardState.Dead:
                drag = StopDrag;
                break;
        }

        mRigidbody.drag = drag;

        updateRenderObjectDirection();
    }

    private void updateMoving(float moveForce, float maxVelocity)
    {
        // mMainCollider is cast to BoxCollider2D, so the lizard needs a box as its main collider.
        BoxCollider2D box = (BoxCollider2D)mMainCollider;
        // There is no push or speed clamp while the lizard is airborne.
        if (Utils.isTouchingGround(box))
        {
            if (Utils.isTouchingWall(box, mSide))
            {
                // The side flips immediately, so walking resumes away from the wall after the
                // wait.
                mSide = -mSide;
                setState(LizardState.Waiting);
                mWaitTimeLeft = WaitTimeAfterWallHit;
            }
            else
            {
                float side = mSide * moveForce * mModifiersAttributes.speedMultiplier;
                mRigidbody.AddForce(new Vector2(side, 0.0f));
            }

            // The speed limit scales with the speed modifier, just as the push does.
            maxVelocity *= mModifiersAttributes.speedMultiplier;
            Vector2 velocity = mRigidbody.velocity;
            velocity.x = Mathf.Clamp(velocity.x, -maxVelocity, maxVelocity);
            mRigidbody.velocity = velocity;
        }
    }

    private void updateRenderObjectDirection()
    {
        setFacingDirection(mSide);
    }

    private void setState(LizardState state)
    {
        mState = state;
        switch (state)
        {
            case LizardState.Walking:
                setAnimation((int)AnimationType.Walking);
                break;
            case LizardState.Alert:
                break;
            case LizardState.Running:
                setAnimation((int)AnimationType.Running);
                break;
            case LizardState.Waiting:
                setAnimation((int)AnimationType.Alert);
                break;
            case LizardState.Dead:
                setAnimation((int)AnimationType.Death);
                UpdateManager.getInstance().changeLayer(this, LayerMask.NameToLayer("Dead Body"));
                break;
        }
    }

    /// <summary>
    /// One-shot animations trigger onAnimationComplete, which moves Alert to Running and Dead to
    /// LifeState.Dead.
    /// </summary>
    protected override bool isLoopableAnimation(int animation)
    {
        switch ((AnimationType)animation)
        {
            case AnimationType.Alert:
            case AnimationType.HeardScream:
            case AnimationType.Death:
                return false;
        }
        return true;
    }

    protected override void onAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        switch (mState)
        {
            case LizardState.Walking:
            case LizardState.Running:
            case LizardState.Waiting:
                break;
            case LizardState.Alert:
                setState(LizardState.Running);
                break;
            case LizardState.Dead:
                mLifeState = LifeState.Dead;
                break;
        }
    }

    public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider)
    {
        if (mLifeState != LifeState.Living || mShouldDestroy || !mInitialized)
        {
            return;
        }
        base.onBulletHit(bulletOwner, bulletPosition, damage, collider);
        // The life state and grounding are read again after the base handling. A lizard that is
        // airborne or no longer living does not react.
        if (mLifeState != LifeState.Living || !Utils.isTouchingGround((BoxCollider2D)mMainCollider))
        {
            return;
        }
        switch (mState)
        {
            case LizardState.Walking:
            case LizardState.Waiting:
                // Faces toward the bullet: a bullet to the left of the lizard gives -1.
                mSide = (bulletPosition.x - transform.position.x) < 0.0f ? -1.0f : 1.0f;
                updateRenderObjectDirection();
                setState(LizardState.Alert);
                setAnimation((int)AnimationType.Alert);
                break;
        }
    }

    public override void onScreamReached(PlayerController sender)
    {
        if (IgnorePlayerScream || mLifeState != LifeState.Living || mShouldDestroy || !mInitialized)
        {
            return;
        }
        switch (mState)
        {
            case LizardState.Walking:
            case LizardState.Waiting:
                // Here the side comes from the render object's x, whereas for bullets it comes
                // from the transform.
                mSide = (sender.transform.position.x - _renderObject.transform.position.x) < 0.0f ? -1.0f : 1.0f;
                updateRenderObjectDirection();
                setState(LizardState.Alert);
                setAnimation((int)AnimationType.HeardScream);
                break;
            case LizardState.Alert:
            case LizardState.Running:
                // Already aggroed, do nothing.
                break;
        }
    }

    protected override void playDeadAnimation()
    {
        base.playDeadAnimation();
        setState(LizardState.Dead);
    }

    protected override void updateDying()
    {
    }

    protected override void updateDead()
    {
    }
}
