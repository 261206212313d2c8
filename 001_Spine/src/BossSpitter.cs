/*
 * Drives a turret-like boss part with Entering, Idle and Firing states on top of EnemySkeleton.
 * While entering, it walks along with a named boss bone. After that it holds the last offset from
 * that bone's parent. A burst begins with startFiring: the Attacking animation plays, its Spine
 * "fire" event shoots the first bullet, and updateFiring spaces out the rest before going Idle.
 * Each skeleton update aims the "nozzle" bone at the target and moves the fire point to the
 * "shoot" bone, so bullets leave from the animated muzzle.
 */
using UnityEngine;
using Spine;

public class BossSpitter : EnemySkeleton
{
    enum AnimationType
    {
        Idle,
        Attacking,
        Walking,
    }
    enum SpitterState
    {
        Entering,
        Idle,
        Firing,
    }
    public AudioClip _fireSound;
    public GameObject _bulletPrefab;
    public float BulletVelocity;
    public Transform _firePosition;
    public float _frontZ;
    public Boss001 _boss;
    public string _attachedBone;

    /// <summary>
    /// Offset from the attached bone's parent, recorded during Entering and reused afterwards.
    /// </summary>
    private Vector2 mBoneOffset = Vector2.zero;
    private SpitterState mSpitterState;
    private float mTimeLeft;
    private int mShotsAmount;
    private int mShotsFired;
    private float mDelayBetweenShots;
    private Vector3 mTarget;
    private bool mCanFire;
    private float mSide;

    protected override void Start()
    {
        base.Start();
        mSkeletonAnimation.state.Event += onEvent;
        // The starting facing side comes from the sign of the render object's x scale.
        mSide = Mathf.Sign(_renderObject.transform.localScale.x);
        mShotsAmount = 0;
        setEntering();
    }
    protected override void updateLiving()
    {
        switch (mSpitterState)
        {
            case SpitterState.Entering:
                break;
            case SpitterState.Idle:
                break;
            case SpitterState.Firing:
                updateFiring();
                break;
        }
    }
    private void updateRenderObjectDirection()
    {
        setFacingDirection(mSide);
    }

    /// <summary>
    /// While entering, the spitter sits exactly on the bone and records its offset from the parent
    /// bone. Later it keeps that offset relative to the parent, so it follows the parent but not
    /// the bone's own motion. For example, bone (5,10) with parent (2,3) gives offset (3,7). If the
    /// parent later sits at (4,3), the spitter goes to (7,10).
    /// </summary>
    public void updateTransform()
    {
        SkeletonAnimation animation = _boss._renderObject.GetComponent<SkeletonAnimation>();
        Bone bone = animation.skeleton.FindBone(_attachedBone);
        if (isEntering())
        {
            transform.localPosition = new Vector3(bone.WorldX, bone.WorldY, transform.localPosition.z);
            mBoneOffset = new Vector2(transform.localPosition.x - bone.Parent.WorldX, transform.localPosition.y - bone.Parent.WorldY);
        }
        else
        {
            Vector3 position = transform.localPosition;
            position.x = bone.Parent.WorldX + mBoneOffset.x;
            position.y = bone.Parent.WorldY + mBoneOffset.y;
            transform.localPosition = position;
        }
    }

    public void switchZ()
    {
        // Only the world z changes, to _frontZ; x and y are kept.
        Vector3 position = transform.position;
        position.z = _frontZ;
        transform.position = position;
    }

    public void setEntering()
    {
        mSpitterState = SpitterState.Entering;
        setAnimation((int)AnimationType.Walking);
        // Entering uses the same "Dead Body" layer that BossEye and BossPimple switch to when
        // destroyed. setIdle moves it to "Platform Enemies".
        UpdateManager.getInstance().changeLayer(this, LayerMask.NameToLayer("Dead Body"));
    }

    public void setIdle()
    {
        mSpitterState = SpitterState.Idle;
        setAnimation((int)AnimationType.Idle);
        gameObject.layer = LayerMask.NameToLayer("Platform Enemies");
    }

    public bool isEntering()
    {
        return mLifeState == LifeState.Living && mSpitterState == SpitterState.Entering;
    }

    public void setFireTarget(Vector3 pos)
    {
        mTarget = pos;
        // A target exactly at the spitter's x counts as the right side.
        mSide = pos.x < transform.position.x ? -1f : 1f;
        updateRenderObjectDirection();
    }
    /// <summary>
    /// Nothing is fired here, since mCanFire stays false until the animation's "fire" event. For
    /// example, with 3 shots and a 0.5s delay, the event fires shot 1, and updateFiring fires shots
    /// 2 and 3 at 0.5s steps. Another 0.5s later it goes Idle.
    /// </summary>
    public void startFiring(int shotsAmount, float delayBetweenShots)
    {
        mShotsAmount = shotsAmount;
        mDelayBetweenShots = delayBetweenShots;
        mShotsFired = 0;
        startFireAnimation();
    }

    public bool isFiring()
    {
        return mLifeState == LifeState.Living && mSpitterState == SpitterState.Firing;
    }
    private void fire()
    {
        mShotsFired++;
        mTimeLeft = mDelayBetweenShots;
        GameObject bullet = (GameObject)Instantiate(_bulletPrefab);
        bullet.transform.position = _firePosition.position + new Vector3(0, 0, -1);
        Bullet bulletScript = bullet.GetComponent<Bullet>();
        // Only x and y set the direction, and it is normalized so BulletVelocity alone sets the
        // speed.
        Vector2 velocity = ((Vector2)(mTarget - _firePosition.position)).normalized;
        bulletScript.setVelocity(velocity * BulletVelocity);
        bulletScript.Owner = gameObject;
        playFireEffect(velocity);
    }

    private void playFireEffect(Vector2 direction)
    {
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90.0f;
        SimpleAnimationController.getInstance().playAnimationAt(SimpleAnimationController.AnimationType.EnemyMuzzle, "enemy_muzzle", _firePosition.position, angle, 1);

        AudioManager.playOneShot(_fireSound, _firePosition.position, true);
    }

    private void updateFiring()
    {
        if (!mCanFire) return;
        mTimeLeft -= Time.deltaTime;
        // The delay is counted down first, so after the last shot one more full delay passes
        // before setIdle.
        if (mTimeLeft > 0) return;
        if (mShotsFired >= mShotsAmount)
        {
            setIdle();
        }
        else
        {
            fire();
        }
    }

    private void startFireAnimation()
    {
        mSpitterState = SpitterState.Firing;
        mCanFire = false;
        setAnimation((int)AnimationType.Attacking);
    }
    protected override void onUpdateSkeleton(SkeletonRenderer skeletonRenderer)
    {
        base.onUpdateSkeleton(skeletonRenderer);
        if (mLifeState != LifeState.Living) return;
        
        // Entering points the nozzle straight down and faces right. Otherwise it aims at mTarget
        // and faces toward its x.
        Bone bone = mSkeletonAnimation.skeleton.FindBone("nozzle");
        if (bone != null)
        {
            float angle = 0.0f;
            if (mSpitterState == SpitterState.Entering)
            {
                angle = -90.0f;
                mSide = 1.0f;
            }
            else
            {
                angle = Utils.getAngleForTarget(_renderObject, bone, mTarget);
                mSide = Mathf.Sign(mTarget.x - transform.position.x);
            }
            updateRenderObjectDirection();
            bone.Rotation = angle;
            // Bone.Rotation is local to the parent, so the parent's world rotation is taken out to
            // reach the desired world angle.
            bone.Rotation -= bone.Parent.WorldRotation;
        }

        
        bone = mSkeletonAnimation.skeleton.FindBone("shoot");
        if (bone != null)
        {
            // The "shoot" bone's skeleton-space position is turned into world space through the
            // render object, while the fire point's z is kept.
            Vector3 pos = _renderObject.transform.TransformPoint(new Vector3(bone.WorldX, bone.WorldY, 0));
            pos.z = _firePosition.position.z;
            _firePosition.position = pos;
        }
        
    }

    protected override void onAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        base.onAnimationComplete(state, trackIndex, loopCount);
        if (mLifeState != LifeState.Living) return;

        switch (mSpitterState)
        {
            case SpitterState.Firing:
                // The Attacking animation does not loop. When it ends, only the animation returns
                // to Idle; the state stays Firing, so the remaining shots still come from
                // updateFiring.
                setAnimation((int)AnimationType.Idle);
                break;

        }
    }

    protected override bool isLoopableAnimation(int animation)
    {
        switch ((AnimationType)animation)
        {
            case AnimationType.Attacking:
                return false;
        }
        return true;
    }

    private void onEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        switch (e.Data.Name)
        {
            case "fire":
                // The first shot comes from the animation event itself, and it fires even if the
                // shot count is zero.
                mCanFire = true;
                fire();
                break;
        }
    }


    protected override void playDeadAnimation()
    {
        // Only a large death effect is spawned at the center, with no death animation.
        EffectsPrefabsManager prefabs = EffectsPrefabsManager.getInstance();
        GameObject deadEffect = (GameObject)Instantiate(prefabs.getBigEnemyDeathPrefab());
        deadEffect.transform.position = getCenter() + new Vector3(0, 0, -.5f);

    }

    public override bool shouldDestroy()
    {
        return false;
    }

}
