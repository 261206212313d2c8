/*
 * Extends the patrolling enemy so it chases and leaps at players. Each grounded frame it looks for
 * the closest visible player, faces that player and raises its speed limit. It uses _playerDetect
 * while idle and _playerChaseDetect once it is following someone. Within a randomised range, it
 * launches toward the player's head, choosing the launch speed by trying rising values. Otherwise,
 * and whenever nobody is followed, the base walking logic runs.
 */
using UnityEngine;

public class PlatformEnemyChaser : PlatformEnemy
{
    public PlayerDetect _playerDetect;
    public PlayerDetect _playerChaseDetect;
    public float XChaseVelocity;
    public float JumpVelocity;
    public float JumpDistance;
    public float JumpVelocityVariance;
    public float JumpDistanceVariance;
    private PlayerController mFollowedPlayer;
    private float mStartVelocity;

    protected override void Start()
    {
        base.Start();
        mStartVelocity = XVelocity;
        setAnimation((int)AnimationType.Idle);
    }

    protected override void updateLiving()
    {
        if (!Utils.isTouchingGround((BoxCollider2D)mMainCollider))
        {
            // The base update is skipped too, so walking and facing pause while airborne.
            return;
        }
        mRigidbody.gravityScale = mModifiersAttributes.speedMultiplier;
        // Mask of the Player and Ground layers, passed to the visibility test.
        int playerLayers = (1 << LayerMask.NameToLayer("Player")) | (1 << LayerMask.NameToLayer("Ground"));
        PlayerController closestPlayer = null;
        // A different detector is used once a player is followed, so the chase can extend beyond
        // the first detection range.
        if (mFollowedPlayer != null)
        {
            closestPlayer = _playerChaseDetect.getClosestVisiblePlayer(getCenter(), playerLayers);
        }
        else
        {
            closestPlayer = _playerDetect.getClosestVisiblePlayer(getCenter(), playerLayers);
        }
        mFollowedPlayer = closestPlayer;

        bool jumped = false;
        if (mFollowedPlayer != null)
        {
            XVelocity = XChaseVelocity * mModifiersAttributes.speedMultiplier;
            mSide = (mFollowedPlayer.transform.position.x < transform.position.x) ? -1.0f : 1.0f;
            // The distance is JumpDistance scaled by a factor from 1 to 1 + variance. For example,
            // JumpDistance 2 with variance 0.5 gives 2 to 3.
            float dist = Random.Range(0.0f, JumpDistanceVariance) * (JumpDistance) + JumpDistance;
            if (Mathf.Abs(mFollowedPlayer.transform.position.x - transform.position.x) <= dist)
            {
                Vector2 dir = (mFollowedPlayer.getHeadPos() - getCenter());
                float directionSide = Mathf.Sign(dir.x);
                float angle1, angle2 = 0.0f;
                float projAngle = 0.0f;
                bool validAngle = false;
                float jumpVelocity = Random.Range(0.0f, JumpVelocityVariance) * (JumpVelocity) + JumpVelocity;
                float originalVelocity = jumpVelocity * mModifiersAttributes.speedMultiplier;
                float velocity = originalVelocity;
                var gravity = Physics2D.gravity.y * mRigidbody.gravityScale;
                // Tries speeds in steps of a tenth of the launch speed, from the first step up to
                // jumpVelocity. It keeps the lowest speed for which ProjectileUtils finds an
                // angle.
                var dVelocity = originalVelocity * 0.1f;
                velocity = dVelocity;
                while (velocity <= jumpVelocity)
                {
                    validAngle = ProjectileUtils.getAngleForProjectile(dir, velocity, gravity,
                        out angle1, out angle2);
                    if (validAngle)
                    {
                        break;
                    }
                    velocity += dVelocity;
                }
                if (validAngle)
                {
                    projAngle = angle2;
                }
                else
                {
                    velocity = originalVelocity;
                    // Fallback launch: 45 degrees (up and right) when the player is to the left,
                    // otherwise 135 degrees (up and left). directionSide is reset to 1 because the
                    // cosine already carries the sign.
                    projAngle = directionSide < 0.0f ? Mathf.PI * 0.25f : Mathf.PI * 0.75f;
                    directionSide = 1.0f;
                }
                mRigidbody.velocity = new Vector2(Mathf.Cos(projAngle) * directionSide, Mathf.Sin(projAngle)) * velocity;
                jumped = true;
                setAnimation((int)AnimationType.Attacking);
            }
        }
        else
        {
            XVelocity = mStartVelocity;
        }

        // While chasing, ledges are ignored, so the enemy walks off them after the player.
        mIgnoreGroundCheck = (IgnoreGroundCheck || mFollowedPlayer != null);

        if (jumped)
        {
            updateDirectionBasedOnVelocity();
            // Restarts the inherited repulse countdown after a jump.
            mRepulseCheckTimeLeft = RepulseCheckInterval;
        }
        else
        {
            // If not executed it can still jump away from a player
            // that is now on the floor, making it look unnatural.
            base.updateLiving();
        }
    }

    public override void onScreamReached(PlayerController sender)
    {
        if (IgnorePlayerScream || mLifeState != LifeState.Living || mShouldDestroy || !mInitialized)
        {
            return;
        }
        // Turns toward the screamer and starts following it, then the base applies the knockback
        // away from it.
        mSide = (sender.transform.position.x < transform.position.x) ? -1.0f : 1.0f;
        mFollowedPlayer = sender;
        mIgnoreGroundCheck = true;
        base.onScreamReached(sender);
    }

    protected override bool isLoopableAnimation(int animation)
    {
        // Unlike in the base, Attacking and AttackingStrong loop here; only Dying plays once.
        switch ((AnimationType)animation)
        {
            case AnimationType.Dying:
                return false;
        }
        return true;
    }
}
