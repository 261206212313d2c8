/*
 * Moves a ground enemy back and forth using force and a capped x velocity. It reverses at walls
 * and also at ledges, unless ground checks are ignored. Steering and animation choice happen only
 * while it is grounded with no vertical speed, but facing follows the velocity sign every living
 * frame. Subclasses hook into turns through onChangedDirection and reuse the velocity clamp by
 * changing XVelocity and mIgnoreGroundCheck. A player scream replaces the velocity with the
 * player's KickbackVelocity, directed away from the player.
 */
using UnityEngine;

public class PlatformEnemy : EnemySkeleton
{
    protected enum AnimationType
    {
        Walking = 0,
        Idle = 1,
        Dying = 2,
        Attacking = 3,
        AttackingStrong = 4,
    }

    public float XVelocity;
    public float MoveForce;
    public bool IgnoreGroundCheck;
    public float WalkAnimationVelocityScale = 1.0f;
    protected float mSide;
    /// <summary>
    /// Working copy of IgnoreGroundCheck that subclasses may change at run time.
    /// </summary>
    protected bool mIgnoreGroundCheck;

    protected override void Start()
    {
        base.Start();
        mIgnoreGroundCheck = IgnoreGroundCheck;
        mSide = Mathf.Sign(_renderObject.transform.localScale.x);
        setAnimation((int)AnimationType.Idle);
    }

    protected override void updateLiving()
    {
        if (mRigidbody == null)
        {
            return;
        }

        BoxCollider2D box = (BoxCollider2D)mMainCollider;
        if (Utils.isTouchingGround(box))
        {
            // Skips frames where the enemy is mid-jump or landing, so jumps and knockback keep
            // their velocity.
            if (Utils.approximately(mRigidbody.velocity.y, 0.0f))
            {
                bool changedDirection = Utils.isTouchingWall(box, mSide);
                bool hasGround = true;
                if (!mIgnoreGroundCheck)
                {
                    hasGround = Utils.hasGround(box, mSide);
                }
                if (changedDirection || !hasGround)
                {
                    // An enemy with zero speed or zero force never flips, but onChangedDirection
                    // still runs.
                    if (Mathf.Abs(XVelocity) > 0.0f &&
                        Mathf.Abs(MoveForce) > 0.0f)
                    {
                        mSide = -mSide;
                    }
                    onChangedDirection(changedDirection);
                }

                float side = mSide * MoveForce * mModifiersAttributes.speedMultiplier;
                mRigidbody.AddForce(new Vector2(side, 0.0f));
                // For example, XVelocity 2 with speed multiplier 1.5 caps the x speed at 3 in
                // either direction.
                float maxVelocity = XVelocity * mModifiersAttributes.speedMultiplier;
                Vector2 velocity = mRigidbody.velocity;
                velocity.x = Mathf.Clamp(velocity.x, -maxVelocity, maxVelocity);
                mRigidbody.velocity = velocity;

                // An enemy that is stopped while trying to move, such as against an obstacle,
                // still shows Walking. Idle appears only when there is no push or no allowed
                // speed.
                if (Utils.approximately(velocity.x, 0.0f))
                {
                    if (Utils.approximately(side, 0.0f) ||
                        Utils.approximately(maxVelocity, 0.0f))
                    {
                        setAnimation((int)AnimationType.Idle);
                    }
                    else
                    {
                        setAnimation((int)AnimationType.Walking);
                    }
                }
                else
                {
                    setAnimation((int)AnimationType.Walking);
                }
            }
        }
        
        // Runs even in the air, so knockback also turns the sprite.
        updateDirectionBasedOnVelocity();

        base.updateLiving();
    }

    protected virtual void onChangedDirection(bool wall)
    {
    }

    protected virtual void updateDirectionBasedOnVelocity()
    {
        if (!Utils.approximately(mRigidbody.velocity.x, 0.0f))
        {
            setFacingDirection(mRigidbody.velocity.x);
        }
    }

    protected virtual void updateRenderObjectDirection()
    {
        setFacingDirection(mSide);
    }

    public override void onScreamReached(PlayerController sender)
    {
        if (IgnorePlayerScream || mLifeState != LifeState.Living || mShouldDestroy || !mInitialized || mRigidbody == null)
        {
            return;
        }
        Vector2 pos = sender.getCenterPos();
        // Zero drag keeps the knockback from being damped.
        mRigidbody.drag = 0.0f;
        Vector2 vec = sender.KickbackVelocity;
        // Uses the sign of the enemy's centre minus the player's position, so a player to the left
        // of the enemy pushes it right.
        vec.x *= Mathf.Sign(getCenter().x - pos.x);
        mRigidbody.velocity = vec;
        detachMovingPlatforms();
    }

    protected override bool isLoopableAnimation(int animation)
    {
        switch ((AnimationType)animation)
        {
            case AnimationType.Dying:
            case AnimationType.Attacking:
            case AnimationType.AttackingStrong:
                return false;
        }
        return true;
    }

    protected override void setAnimation(int animation)
    {
        base.setAnimation(animation);
        if (animation == (int)AnimationType.Walking)
        {
            // Walking plays with an extra speed factor, and every other animation resets to the
            // base scale.
            mSkeletonAnimation.state.TimeScale = AnimationVelocityScale * WalkAnimationVelocityScale;
        }
        else
        {
            mSkeletonAnimation.state.TimeScale = AnimationVelocityScale;
        }
    }

    public override bool isMoving()
    {
        // True only when both the force and the speed limit are non-zero.
        return !Utils.approximately(MoveForce, 0.0f) && !Utils.approximately(XVelocity, 0.0f);
    }
}
