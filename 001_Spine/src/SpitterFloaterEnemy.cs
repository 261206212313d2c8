/*
 * A flying enemy that patrols between the points of a Pathway and shoots at the closest player.
 * Start caches the pathway's world points and builds a jittered sub-path toward the nearest one.
 * updateLiving runs a state machine. Floating moves along the sub-path until a player is found;
 * Stopped waits a random delay under drag before firing. StoppedForReaction, entered when a
 * player's bullet hits, waits a reaction time. Firing plays the attack clip, whose Spine "fire"
 * event fires the first bullet; a timer spaces the rest of the volley. Each skeleton update flips
 * the sprite, aims the nozzle bone and moves _firePosition onto the weapon bone.
 */
using UnityEngine;
using System;

public class SpitterFloaterEnemy : EnemySkeleton {
    /// <summary>
    /// These values index mAnimations and setAnimation, so their order must match the skeleton's
    /// animation list.
    /// </summary>
    protected enum AnimationType {
        Wings,
        Idle,
        Attack,
        Alert
    }

    /// <summary>
    /// Track 0 carries the action clips checked in onAnimationComplete; track 1 loops the wings.
    /// </summary>
    protected enum TrackIndex {
        Skeleton = 0,
        Base
    }

    protected enum SpitterState {
        Floating,
        Stopped,
        StoppedForReaction,
        Alerted,
        Firing
    }

    public AudioClip _fireSound;
    public bool _stopWhenFiring = true;
    public bool _stopWhenFinishingPath;
    public bool _fireOnlyWhenFinishingPath;
    public Pathway _path;
    public GameObject[] _pathNodes;

    public GameObject _bulletPrefab;
    public GameObject _powerBulletPrefab;
    public float BulletVelocity;

    public PlayerDetect _playerDetect;
    public bool _ignoreLineOfSight;

    public float MoveForce;
    public float MaxVelocity;
    public float MaxDistanceFromPath;
    public float DistanceBetweenNodes;
    public float MinDistanceToReach;
    public float StopDrag;
    public float DirectionInverseForceMultiplier = 0.5f;
    [Range(0, 1)]
    public float DirectionMaintainCheck;

    public float MinReactionTime = 0.5f;
    public float MaxReactionTime = 0.5f;
    public float MinStopTimeBeforeFire;
    public float MaxStopTimeBeforeFire;
    public float MinDelayBetweenShots;
    public float MaxDelayBetweenShots;
    public int ShotsAmount;
    public float BigBulletScale = 1.5f;
    public bool FlipToDirection = true;

    public Transform _firePosition;

    protected SpitterState mSpitterState;
    protected float mTimeLeft;
    protected int mShotsFired;

    protected Vector3 mTarget;

    /// <summary>
    /// Scales both bullet size and damage; it is reset to 1 when a volley starts or ends and when a
    /// hit triggers a reaction.
    /// </summary>
    protected float mBulletScale;
    protected bool mCanFire;

    /// <summary>
    /// The pathway's world points; mPath below is the generated sub-path toward one of them,
    /// consumed through mPathIndex.
    /// </summary>
    protected Vector3[] mPathNodes;
    protected int mNextPathNodesIndex;

    protected Vector3[] mPath;
    protected int mPathIndex;

    /// <summary>
    /// Where the enemy stood when it last passed a sub-path point; it serves as the segment start
    /// for overshoot checks.
    /// </summary>
    protected Vector3 mLastPosition;

    protected override void Start() {
        base.Start();

        mSkeletonAnimation.state.SetAnimation((int)TrackIndex.Base, mAnimations[(int)AnimationType.Wings], true);
        // The "fire" event of the attack clip is what triggers shooting, through onEvent.
        mSkeletonAnimation.state.Event += new Spine.AnimationState.EventDelegate(onEvent);

        // -1 makes the first onReachedTarget pick the closest pathway point instead of advancing.
        mNextPathNodesIndex = -1;
        int nodesCount = _path.getPointsCount();
        mPathNodes = new Vector3[nodesCount];
        for(int i = 0; i < nodesCount; i++) {            
            mPathNodes[i] = _path.getWorldPoint(i);
        }

        mSpitterState = SpitterState.Floating;
        mBulletScale = 1;

        mLastPosition = transform.position;
        // Must run after mPathNodes and mLastPosition are set, since it reads both.
        onReachedTarget();
        setAnimation((int)AnimationType.Idle);
    }

    protected override void updateLiving() {
        // Drag falls back to 0 every frame unless a stopping state raises it, so movement resumes
        // with no friction.
        float drag = 0;
        switch(mSpitterState) {
            case SpitterState.Floating:
                // A spitter with ShotsAmount 0 never engages and only patrols.
                if(ShotsAmount > 0 && getClosestPlayer() != null) {
                    onPlayerDetected();
                } else {
                    updateMoving();
                }
            break;

            case SpitterState.Stopped:
                drag = StopDrag;
                mTimeLeft -= Time.deltaTime;
                if(mTimeLeft <= 0) {
                    startFiring();
                }
            break;

            case SpitterState.StoppedForReaction:                                
                mTimeLeft -= Time.deltaTime;
                if(mTimeLeft <= 0) {
                    startFireAnimation();
                    mSpitterState = SpitterState.Firing;
                }
            break;

            case SpitterState.Alerted:
            break;

            case SpitterState.Firing:
                // The spitter also halts when the path is done and _stopWhenFinishingPath is set;
                // otherwise it keeps moving while it shoots.
                if(_stopWhenFiring || (_stopWhenFinishingPath && mPathIndex >= mPath.Length)) {
                    drag = StopDrag;
                } else {
                    updateMoving();
                }

                updateFiring();
            break;
        }

        if(mRigidbody != null) {
            mRigidbody.drag = drag;
        }

        base.updateLiving();
    }

    protected override void playDeadAnimation() {        
        base.playDeadAnimation();

        if(DieByExplosions) {
            mRigidbody.drag = StopDrag;
        }
    }

    private PlayerController getClosestPlayer() {
        if(_ignoreLineOfSight) {
            return _playerDetect.getClosestPlayer(_firePosition.position);
        }

        // Sight is ray-tested against the Ground and Player layers, so ground between them hides
        // the player.
        int layerMask = 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("Player");
        return _playerDetect.getClosestVisiblePlayer(_firePosition.position, layerMask);
    }

    private void createPathTo(Vector3 pos) {
        // A zero or tiny spacing gives a one-point path straight to the target point.
        if(DistanceBetweenNodes <= 0.00001f) {
            mPath = new Vector3[] { pos };
            mPathIndex = 0;
            return;
        }

        // normalDist becomes the travel direction turned 90 degrees counterclockwise, (x, y) to
        // (-y, x), so it points across the path.
        Vector3 dist = pos - transform.position;
        Vector3 normalDist = dist.normalized;
        float normalX = normalDist.x;
        normalDist.x = -normalDist.y;
        normalDist.y = normalX;

        // One side is chosen for the whole path, so every point bows the same way.
        float randomSide = (UnityEngine.Random.Range(0f, 1f) > 0.5f) ? -1f : 1f;

        // Distance 10 with spacing 3 gives 3 jittered points plus the target, 4 entries. Point i
        // falls in its own slice of the way, from i/3+m to (i+1)/3-m with m about 0.033, so the
        // points stay in order; it is then pushed sideways by 0.5 to 1 times MaxDistanceFromPath.
        // A distance below the spacing gives 0 points and a path of only the target.
        int nodesCount = Mathf.FloorToInt(dist.magnitude / DistanceBetweenNodes);
        mPath = new Vector3[nodesCount + 1];

        float stepMargin = 1f / (float)nodesCount * 0.1f;
        for(int i = 0; i < nodesCount; i++) {
            float minDist = (float)i / (float)nodesCount + stepMargin;
            float maxDist = (float)(i + 1) / (float)nodesCount - stepMargin;
            mPath[i] = transform.position + dist * UnityEngine.Random.Range(minDist, maxDist);
            mPath[i] += normalDist * UnityEngine.Random.Range(0.5f, 1f) * randomSide * MaxDistanceFromPath;
        }

        mPath[nodesCount] = pos;
        mPathIndex = 0;
    }

    private void updateMoving() {
        if(mRigidbody == null || (_stopWhenFinishingPath && mPathIndex >= mPath.Length)) {
            return;
        }

        // A point counts as reached inside a square of half-width MinDistanceToReach, checked per
        // axis.
        if(Mathf.Abs(transform.position.x - mPath[mPathIndex].x) <= MinDistanceToReach &&
            Mathf.Abs(transform.position.y - mPath[mPathIndex].y) <= MinDistanceToReach) {
            mLastPosition = transform.position;
            mPathIndex++;
        } else {
            Vector3 pos = mPath[mPathIndex];
            Vector3 lastPathPos = pos - mLastPosition;
            Vector3 currentPathDist = pos - transform.position;
            // A point counts as overshot when the direction from the segment start and the
            // direction from here point against each other, with a dot product below
            // -DirectionMaintainCheck. At 0 any obtuse angle counts; at 1 this never triggers,
            // since a dot product of unit vectors cannot go below -1.
            if(Vector3.Dot(lastPathPos.normalized, currentPathDist.normalized) < -DirectionMaintainCheck) {
                mLastPosition = transform.position;
                mPathIndex++;
            }
        }

        // onReachedTarget builds a new mPath and resets mPathIndex to 0, so the index read below
        // is valid again.
        if(mPathIndex >= mPath.Length) {
            if(_stopWhenFinishingPath) {
                stopMoving();
                return;
            }
            
            onReachedTarget();
        }

        Vector2 velocity = mRigidbody.velocity;
        Vector2 dir = mPath[mPathIndex] - transform.position;
        Vector2 force = dir.normalized * MoveForce * Time.deltaTime;
        // Adds part of the gap between the desired force and the current velocity. At multiplier
        // 0.5, sideways drift is pushed back by half its size each frame.
        force += (force - velocity) * DirectionInverseForceMultiplier;
        mRigidbody.AddForce(force);

        // The clamp tests the velocity read before AddForce, so it caps the previous frame's
        // speed.
        if(velocity.sqrMagnitude > MaxVelocity * MaxVelocity) {
            mRigidbody.velocity = velocity.normalized * MaxVelocity;
        }
    }

    private void onPlayerDetected() {
        // With _stopWhenFiring a Stopped wait comes before firing; otherwise firing starts at once
        // while the enemy moves.
        if(_stopWhenFiring) {
            stopMoving();
        } else {
            startFiring();
        }
    }

    protected void stopMoving() {
        mSpitterState = SpitterState.Stopped;
        mTimeLeft = UnityEngine.Random.Range(MinStopTimeBeforeFire, MaxStopTimeBeforeFire);
        setAnimation((int)AnimationType.Idle);
    }

    /// <summary>
    /// The target locks onto the shooter; after the reaction time the attack starts without a new
    /// visibility check.
    /// </summary>
    private void reactToPlayer(PlayerController player) {
        setFireTarget(player);
        mSpitterState = SpitterState.StoppedForReaction;
        if(mRigidbody != null) {
            mRigidbody.velocity = Vector2.zero;
        }
        mTimeLeft = UnityEngine.Random.Range(MinReactionTime, MaxReactionTime);
        setAnimation((int)AnimationType.Idle);
    }

    protected virtual void onReachedTarget() {
        int pathNodesLength = mPathNodes.Length;

        if(mNextPathNodesIndex >= 0) {
            // Moves through the pathway points in a cycle, wrapping from the last back to index 0.
            mNextPathNodesIndex = (mNextPathNodesIndex + 1) % pathNodesLength;
        } else {
            mNextPathNodesIndex = _path.getClosestPointIndex(transform.position);
        }

        createPathTo(mPathNodes[mNextPathNodesIndex]);
    }

    private void setFireTarget(PlayerController player) {
        Vector3 pos = player.getCenterPos();
        mTarget = pos;
    }

    protected virtual Vector3 getFireTarget() {
        return mTarget;
    }

    /// <summary>
    /// The target is captured here and not refreshed during Firing, so the volley aims where the
    /// player was.
    /// </summary>
    private void startFiring() {
        mSpitterState = SpitterState.Firing;
        mShotsFired = 0;
        mBulletScale = 1;
        
        PlayerController player = getClosestPlayer();
        if(player == null) {
            mSpitterState = SpitterState.Floating;
        } else {
            setFireTarget(player);
            startFireAnimation();
        }
    }

    protected virtual GameObject getBulletPrefab() {
        if(_powerBulletPrefab != null && mModifiersAttributes.usePowerFire) {
            return _powerBulletPrefab;
        }

        return _bulletPrefab;
    }

    protected virtual Bullet instantiateBullet() {
        GameObject bulletPrefab = getBulletPrefab();
        // The z offset of -1 places the bullet in front of the spitter.
        GameObject gameObject = (GameObject)GameObject.Instantiate(bulletPrefab, _firePosition.position + new Vector3(0, 0, -1), Quaternion.identity);
        gameObject.transform.localScale = new Vector3(mBulletScale, mBulletScale, 1);
        Bullet bullet = gameObject.GetComponent<Bullet>();
        bullet.Owner = base.gameObject;
        // Base damage 10 with multiplier 1.2 and scale 1 gives 12; fractions are floored.
        bullet.Damage = Mathf.FloorToInt(bullet.Damage * mModifiersAttributes.damageDoneMultiplier * mBulletScale);

        return bullet;
    }

    protected virtual void fire() {
        // Mid-path "fire" events are dropped here without counting a shot.
        if(_fireOnlyWhenFinishingPath && mPathIndex < mPath.Length) {
            return;
        }

        mTimeLeft = UnityEngine.Random.Range(MinDelayBetweenShots, MaxDelayBetweenShots);
        mShotsFired++;
        // The counter rises before the check, so calls past ShotsAmount still count but shoot
        // nothing.
        if(mShotsFired > ShotsAmount ||
            !mModifiersAttributes.canFire) {
            return;
        }

        Bullet bullet = instantiateBullet();
        Vector2 direction = (getFireTarget() - _firePosition.position).normalized;

        bullet.setVelocity(direction * BulletVelocity);
        playFireEffect(direction);
    }

    protected virtual void playFireEffect(Vector2 direction) {
        // Atan2 measures from the +x axis; subtracting 90 measures from +y, so direction (1, 0)
        // gives -90.
        float ang = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90;
        SimpleAnimationController.getInstance().playAnimationAt(SimpleAnimationController.AnimationType.EnemyMuzzle, "enemy_muzzle", _firePosition.position, ang, 1);
        playFireSound();
    }

    protected virtual void playFireSound() {
        AudioManager.playOneShot(_fireSound, getCenter(), true);
    }

    protected void startFireAnimation() {
        mCanFire = false;
        setAnimation((int)AnimationType.Attack);
    }

    /// <summary>
    /// After the first "fire" event sets mCanFire, later shots are timed by mTimeLeft, scaled by
    /// speedMultiplier.
    /// </summary>
    private void updateFiring() {
        if(!mCanFire ||
            (_fireOnlyWhenFinishingPath && mPathIndex < mPath.Length)) {
            return;
        }

        mTimeLeft -= Time.deltaTime * mModifiersAttributes.speedMultiplier;
        if(mTimeLeft > 0) {
            return;
        }

        // The volley is done: either stop and wait again, or retarget and restart the attack clip,
        // or return to Floating when no player is seen.
        if(mShotsFired >= ShotsAmount) {
            mBulletScale = 1;
            if(_stopWhenFiring) {
                stopMoving();
            } else {
                PlayerController player = getClosestPlayer();
                if(player != null) {
                    setFireTarget(player);
                    mShotsFired = 0;
                    startFireAnimation();
                } else {
                    mSpitterState = SpitterState.Floating;
                }
            }
        } else {
            fire();
        }
    }

    public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider) {
        // Hits are ignored unless the enemy is living, initialized and not marked for destruction.
        if(mLifeState != LifeState.Living ||
            mShouldDestroy ||
            !mInitialized) {
            return;
        }

        base.onBulletHit(bulletOwner, bulletPosition, damage, collider);

        if(bulletOwner == null) {
            return;
        }

        PlayerController player = bulletOwner.GetComponent<PlayerController>();
        // Only player-owned bullets trigger a reaction, and only if the enemy is still living
        // after the base hit handling.
        if(ShotsAmount <= 0 || player == null || mLifeState != LifeState.Living) {
            return;
        }
        
        // Hits during a reaction or a volley do not restart the attack.
        switch(mSpitterState) {
            case SpitterState.StoppedForReaction:
            case SpitterState.Firing:
            return;
        }
        mBulletScale = 1;
        reactToPlayer(player);
        mShotsFired = 0;
    }

    public override void onScreamReached(PlayerController sender) {
        if(IgnorePlayerScream ||
            ShotsAmount <= 0 ||
            mLifeState != LifeState.Living ||
            mShouldDestroy ||
            !mInitialized) {
            return;
        }
    }

    protected override bool isLoopableAnimation(int animation) {
        return animation != (int)AnimationType.Attack && animation != (int)AnimationType.Alert;
    }

    protected override void onUpdateSkeleton(SkeletonRenderer skeletonRenderer) {
        base.onUpdateSkeleton(skeletonRenderer);

        if(mLifeState != LifeState.Living) {
            return;
        }

        if(FlipToDirection) {
            Vector3 scale = _renderObject.transform.localScale;
            // Outside Floating the sprite faces the target, refreshed each frame except during
            // Firing. While Floating it faces its x velocity and keeps its last facing when that
            // velocity is about 0.
            if(mSpitterState != SpitterState.Floating) {
                if(mSpitterState != SpitterState.Firing) {
                    PlayerController player = getClosestPlayer();
                    if(player != null) {
                        setFireTarget(player);
                    }
                }

                scale.x = Mathf.Abs(scale.x) * Mathf.Sign(getFireTarget().x - transform.position.x);
            } else if(mRigidbody != null) {
                if(!Utils.approximately(mRigidbody.velocity.x, 0, 0.00001f)) {
                    scale.x = Mathf.Abs(scale.x) * Mathf.Sign(mRigidbody.velocity.x);
                }
            }

            _renderObject.transform.localScale = scale;
        }

        Spine.Bone bone = mSkeletonAnimation.skeleton.FindBone("nozzle");
        if(bone != null) {
            float angle = 0;
            if(mSpitterState != SpitterState.Floating) {
                // The angle is worked out in world terms; subtracting the parent's world rotation
                // turns it into the bone's local rotation.
                angle = Utils.getAngleForTarget(_renderObject, bone, getFireTarget());
            }
            bone.Rotation = angle;
            bone.Rotation -= bone.Parent.WorldRotation;
        }

        bone = mSkeletonAnimation.skeleton.FindBone("weapon");
        if(bone != null) {
            // _firePosition follows the weapon bone each frame but keeps its own z.
            Vector3 pos = _renderObject.transform.TransformPoint(new Vector3(bone.WorldX, bone.WorldY));
            pos.z = _firePosition.position.z;
            _firePosition.position = pos;
        }
    }

    protected override void onAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount) {
        if(mLifeState != LifeState.Living ||
            trackIndex != (int)TrackIndex.Skeleton) {
            return;
        }

        switch(mSpitterState) {
            // When the attack clip ends during Firing, the idle clip plays while the timer keeps
            // firing the remaining shots.
            case SpitterState.Firing:
            setAnimation((int)AnimationType.Idle);
            break;

            case SpitterState.Alerted:
            mSpitterState = SpitterState.Firing;
            mCanFire = true;
            break;
        }
    }

    public void onEvent(Spine.AnimationState state, int trackIndex, Spine.Event e) {
        switch(e.Data.Name) {
            case "fire":
            mCanFire = true;
            fire();
            break;
        }
    }

    public override bool isAirborne() {
        return true;
    }
}
