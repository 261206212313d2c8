/*
 * Drives a floating enemy that bullets and damage cannot hurt; it dies only when its PushableEye
 * reports being destroyed. In the Idle state it steers by physics force in one of three ways:
 * toward a detected player, toward the closest player overall, or along a waypoint loop copied
 * from _path at Start. A player call paralyses it, brakes it with StopDrag and passes the call to
 * the eye. It moves again once the eye is back in orbit. After every skeleton update, the eye is
 * snapped onto the skeleton's "eye" bone while it is in orbit.
 */
using UnityEngine;
using System;

public class JellyGhost : EnemySkeleton, PushableEyeOwner
{
    private enum AnimationType
    {
        Idle_Body = 0,
        Eye_Pull = 1,
        Death = 2,
    }

    private enum JellyState
    {
        Idle,
        Paralysed,
    }

    public bool _followPath = true;
    public PushableEye _eye;
    public Pathway _path;
    public PlayerDetect _playerDetect;
    public float MoveForce;
    public float MaxVelocity;
    public float MinDistanceToReach;
    public float StopDrag;
    [Range(0.0f, 1.0f)]
    public float DirectionMaintainCheck;
    public float DirectionInverseForceMultiplier = 0.5f;

    private JellyState mJellyState;
    /// <summary>
    /// Waypoints in world space, each given the body's own z. When no path is set, this holds a
    /// single entry: the spawn centre.
    /// </summary>
    private Vector3[] mPath;
    /// <summary>
    /// Position where the previous waypoint was passed, used to detect overshooting the current
    /// one.
    /// </summary>
    private Vector3 mLastPosition;
    private int mPathIndex;

    protected override void Start()
    {
        // Animation names are the lower-cased enum names, so index 1 maps to "eye_pull".
        _animationNames = System.Enum.GetNames(typeof(AnimationType));
        for (int i = _animationNames.Length - 1; i >= 0; --i)
        {
            _animationNames[i] = _animationNames[i].ToLower();
        }
        base.Start();
        setAnimation((int)AnimationType.Idle_Body);
        if (_path != null)
        {
            int pointsCount = _path.getPointsCount();
            mPath = new Vector3[pointsCount];
            for (int i = 0; i < pointsCount; ++i)
            {
                mPath[i] = _path.getWorldPoint(i);
                mPath[i].z = transform.position.z;
            }
            // Movement starts from the nearest waypoint rather than from index 0.
            mPathIndex = _path.getClosestPointIndex(transform.position);
        }
        else
        {
            mPath = new Vector3[] { getCenter() };
        }
        _eye.setParent(this);
        mJellyState = JellyState.Idle;
        // Runs after each skeleton update, so the eye follows the bone pose of the same frame.
        mSkeletonAnimation.UpdateComplete += new UpdateBonesDelegate(onUpdatedSkeleton);
    }

    protected override void updateLiving()
    {
        switch (mJellyState)
        {
            case JellyState.Idle:
                mRigidbody.drag = 0.0f;
                // With _followPath set, only players inside _playerDetect are chased and otherwise
                // the path is followed. Without it, the closest player anywhere is chased, and the
                // body gets no push when there are no players.
                if (_followPath)
                {
                    PlayerController player = null;
                    if (_playerDetect != null)
                    {
                        player = _playerDetect.getClosestPlayer(transform.position);
                    }
                    if (player != null)
                    {
                        moveToPlayer(player);
                    }
                    else
                    {
                        updateMoving();
                    }
                }
                else
                {
                    moveToPlayer(getClosestPlayer());
                }
                break;
            case JellyState.Paralysed:
                // Stays paralysed until the eye has returned to orbit.
                if (!_eye.isOutOfOrbit())
                {
                    setAnimation((int)AnimationType.Idle_Body);
                    mJellyState = JellyState.Idle;
                }
                break;
        }
        base.updateLiving();
    }

    #region Movement

    private void stopMoving()
    {
        mRigidbody.drag = StopDrag;
    }

    private PlayerController getClosestPlayer()
    {
        var playerList = PlayerManager.getInstance().getPlayerList();
        if (playerList.Count <= 0)
        {
            return null;
        }
        Vector2 position = transform.position;
        var closestPlayerController = playerList[0];
        // Starts with the first player and scans the rest from the end. On equal distance the
        // first player is kept.
        float closestPlayerSqDist = ((Vector2)closestPlayerController.getCenterPos() - position).sqrMagnitude;
        for (int i = playerList.Count - 1; i > 0; --i)
        {
            var playerController = playerList[i];
            float sqDist = ((Vector2)playerController.getCenterPos() - position).sqrMagnitude;
            if (sqDist < closestPlayerSqDist)
            {
                closestPlayerController = playerController;
                closestPlayerSqDist = sqDist;
            }
        }
        return closestPlayerController;
    }

    private void moveToPlayer(PlayerController player)
    {
        if (player != null)
        {
            moveTo(player.getCenterPos());
        }
    }

    private void updateMoving()
    {
        if (mRigidbody == null)
        {
            return;
        }
        // The reached test is per axis, so it checks a square of half-width MinDistanceToReach
        // rather than a circle.
        if (Mathf.Abs(transform.position.x - mPath[mPathIndex].x) <= MinDistanceToReach &&
            Mathf.Abs(transform.position.y - mPath[mPathIndex].y) <= MinDistanceToReach)
        {
            mLastPosition = transform.position;
            ++mPathIndex;
        }
        else
        {
            var to = mPath[mPathIndex];
            var p0 = to - mLastPosition;
            var p1 = to - transform.position;
            // p0 and p1 point to the target from where the last waypoint was passed and from here.
            // Once the target is passed, they point in opposite directions. With
            // DirectionMaintainCheck 0.5, an angle over 120 degrees counts as reached, so a fast
            // body that overshoots still advances.
            if (Vector3.Dot(p0.normalized, p1.normalized) < -DirectionMaintainCheck)
            {
                mLastPosition = transform.position;
                ++mPathIndex;
            }
        }
        // The index moves at most one step per frame, so it is at most the length here. Wrapping
        // returns it to 0, which makes the path loop.
        if (mPathIndex >= mPath.Length)
        {
            onReachedTarget();
        }
        moveTo(mPath[mPathIndex]);
    }

    private void moveTo(Vector2 pos)
    {
        var vel = mRigidbody.velocity;
        var dir = pos - (Vector2)transform.position;
        var force = dir.normalized * MoveForce * Time.deltaTime;
        // Adds a steering term that pulls the velocity toward the wanted force. From rest with
        // multiplier 0.5, the push is 1.5 times the base force, and any existing velocity is
        // partly cancelled.
        force += (force - vel) * DirectionInverseForceMultiplier;
        mRigidbody.AddForce(force);

        // The check uses the velocity read before AddForce. For example, with MaxVelocity 3, a
        // velocity of (4, 0) becomes (3, 0).
        if (vel.sqrMagnitude > MaxVelocity * MaxVelocity)
        {
            mRigidbody.velocity = vel.normalized * MaxVelocity;
        }
    }

    private void onReachedTarget()
    {
        mPathIndex = mPathIndex % mPath.Length;
    }

    #endregion //Movement

    public override void onPlayerCallReached(PlayerController sender, bool shake)
    {
        // Calls that come before initialisation or after the body leaves Living are ignored.
        if (mLifeState != LifeState.Living || mShouldDestroy || !mInitialized)
        {
            return;
        }
        stopMoving();
        mJellyState = JellyState.Paralysed;
        setAnimation((int)AnimationType.Eye_Pull);
        _eye.onPlayerCallReached(sender, shake);
    }

    public void onEyeDestroyed(PushableEye eye)
    {
        _eye = null;
        // The eye reference is cleared before die(), so onUpdatedSkeleton no longer moves the eye.
        die();
    }

    public Vector3 getEyePosition()
    {
        var bone = mSkeletonAnimation.skeleton.FindBone("eye");
        // Bone coordinates are relative to the skeleton, so they are moved into world space
        // through the render object. The z value is taken from the eye, which therefore keeps its
        // own depth; this also means a live _eye is required here.
        var pos = _renderObject.transform.TransformPoint(new Vector3(bone.WorldX, bone.WorldY, 0.0f));
        pos.z = _eye.transform.position.z;
        return pos;
    }

    private void onUpdatedSkeleton(SkeletonRenderer skeletonRenderer)
    {
        if (_eye != null && !_eye.isOutOfOrbit())
        {
            _eye.transform.position = getEyePosition();
        }
    }

    protected override void onAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        // The end of the one-shot death animation moves the body from Dying to Dead.
        if (mLifeState == LifeState.Dying)
        {
            mLifeState = LifeState.Dead;
        }
    }

    protected override bool isLoopableAnimation(int animation)
    {
        return (AnimationType)animation != AnimationType.Death;
    }

    public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider)
    {

    }

    public override void onBulletHit(Bullet bullet, Collider2D collider)
    {

    }

    public override void dealDamage(int damage)
    {

    }

    protected override void playDeadAnimation()
    {
        base.playDeadAnimation();
        setAnimation((int)AnimationType.Death);
    }

    protected override void updateDying()
    {
    }

    /// <summary>
    /// Together with the empty bullet and damage handlers, this leaves the eye as the only way to
    /// kill it.
    /// </summary>
    public override bool isVulnerable()
    {
        return false;
    }

    public override bool isAirborne()
    {
        return true;
    }
}
