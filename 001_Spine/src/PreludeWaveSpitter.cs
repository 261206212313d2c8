/*
 * Drives a stationary Spine-animated enemy. Once prepareToFire is called, it plays an attack
 * animation, fires a configured bullet wave at a target when that animation completes, and repeats
 * after a delay until a set number of waves have finished, then runs a script trigger. Each
 * skeleton update aims the nozzle bone at the target and records the shoot bone's world position
 * as the fire point. The enemy ignores damage, dies only through kill, and gets a physics body and
 * is flung away at a random angle when its platform is destroyed.
 */
using System;
using UnityEngine;

public class PreludeWaveSpitter : EnemySkeleton
{
    /// <summary>
    /// Order matters: the values index _animationNames and mAnimations, and Start lowercases each
    /// name, so Shooting becomes "shooting".
    /// </summary>
    private enum AnimationType
    {
        Attack,
        Death,
        Idle,
        Shooting,
    }

    private enum SpitterState
    {
        Waiting,
        PreparingToFire,
        Firing,
        WaitBeforeFire,
    }

    public GameObject _bulletPrefab;
    public BulletWave _bulletWave;

    public AudioClip _fireSound;

    public Transform _target;

    public float _timeBetweenAttacks;
    public int _attacksCountBeforeFinish;
    public ScriptTrigger _triggerAfterAttacks;

    public float _dieCameraShakeAmount;
    public float _dieCameraShakeTime;

    public float DieMinForce;
    public float DieMaxForce;

    public float DieMinAngle;
    public float DieMaxAngle;

    private SpitterState mSpitterState;
    private Vector3 mFirePos;
    private float mTimeLeft;
    private int mAttacksCount;

    protected override void Start()
    {
        _animationNames = Enum.GetNames(typeof(AnimationType));
        for (int a = _animationNames.Length - 1; a >= 0; --a)
        {
            _animationNames[a] = _animationNames[a].ToLower();
        }

        base.Start();
        setAnimation( (int)AnimationType.Idle );
        mSpitterState = SpitterState.Waiting;
    }

    protected override void updateLiving()
    {
        switch (mSpitterState)
        {
            // Waiting lasts until prepareToFire is called from outside; PreparingToFire ends in
            // onAnimationComplete, not here.
            case SpitterState.Waiting:
                break;

            case SpitterState.PreparingToFire:
                break;

            case SpitterState.Firing:
                if (_bulletWave.hasFinished())
                {
                    setAnimation((int)AnimationType.Idle);
                    // mAttacksCount is never reset. With _attacksCountBeforeFinish set to 3, the
                    // third finished wave returns to Waiting and runs the trigger, and any later
                    // prepareToFire stops after one wave.
                    if ((++mAttacksCount) >= _attacksCountBeforeFinish)
                    {
                        mSpitterState = SpitterState.Waiting;
                        if (_triggerAfterAttacks != null)
                        {
                            _triggerAfterAttacks.trigger();
                        }
                    }
                    else
                    {
                        mSpitterState = SpitterState.WaitBeforeFire;
                        mTimeLeft = _timeBetweenAttacks;
                    }
                }
                break;

            case SpitterState.WaitBeforeFire:
                // Counts down by frame time, so _timeBetweenAttacks is in seconds of game time.
                mTimeLeft -= Time.deltaTime;
                if (mTimeLeft <= 0.0f)
                {
                    prepareToFire();
                }
                break;
        }
    }

    protected override void onUpdateSkeleton(SkeletonRenderer skeletonRenderer)
    {
        base.onUpdateSkeleton(skeletonRenderer);

        if (mLifeState != LifeState.Living)
        {
            return;
        }

        Vector3 scale = _renderObject.transform.localScale;
        // Facing is frozen while a wave fires, but the render flip below still follows the
        // target's side on every update.
        if (mSpitterState != SpitterState.Firing)
        {
            setFacingDirection( _target.position.x < transform.position.x ? -1.0f : 1.0f );
        }
        // Mathf.Sign returns 1 for 0, so a target at exactly the same x faces right.
        scale.x = Mathf.Abs(scale.x) * Mathf.Sign(_target.position.x - transform.position.x);
        _renderObject.transform.localScale = scale;

        Spine.Bone bone = mSkeletonAnimation.skeleton.FindBone("nozzle");
        if (bone != null)
        {
            float angle = Utils.getAngleForTarget(_renderObject, bone, _target.position);
            bone.Rotation = angle;

            // The angle comes out in world terms; subtracting the parent's world rotation turns it
            // into the bone's local rotation.
            bone.Rotation -= bone.Parent.WorldRotation;
        }

        bone = mSkeletonAnimation.skeleton.FindBone("shoot");
        if (bone != null)
        {
            // World transforms are refreshed so the shoot bone's position reflects the nozzle
            // rotation set above.
            skeletonRenderer.skeleton.UpdateWorldTransform();
            Vector3 newFirePos = _renderObject.transform.TransformPoint(new Vector3( bone.WorldX, bone.WorldY, 0.0f));
            // Only x and y come from the bone; z keeps its previous value.
            newFirePos.z = mFirePos.z;
            mFirePos = newFirePos;
        }
    }

    protected override void onAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (mLifeState != LifeState.Living)
        {
            return;
        }

        // Firing is tied to the end of the non-looping attack animation.
        if (mAnimations[(int)AnimationType.Attack] == state.GetCurrent(trackIndex).animation)
        {
            fire();
        }
    }

    protected override bool isLoopableAnimation(int animation)
    {
        switch ((AnimationType)animation)
        {
            case AnimationType.Attack:
            case AnimationType.Death:
                return false;
        }

        return true;
    }

    public void prepareToFire()
    {
        mSpitterState = SpitterState.PreparingToFire;
        setAnimation((int)AnimationType.Attack);
    }

    private void fire()
    {
        Vector2 direction = ((Vector2)(_target.position - mFirePos)).normalized;
        // The wave is placed 1 unit lower in z than the fire point and is configured afresh on
        // each shot, including damage read from the bullet prefab.
        _bulletWave.setFirePos(mFirePos + new Vector3(0.0f, 0.0f, -1.0f));
        _bulletWave._bulletOwner = gameObject;
        _bulletWave._bulletPrefab = _bulletPrefab;
        _bulletWave._bulletDamage = _bulletPrefab.GetComponent<Bullet>().Damage;
        _bulletWave.setMainDirection(direction);
        _bulletWave.restart();

        mSpitterState = SpitterState.Firing;
        setAnimation((int)AnimationType.Shooting);

        this.playFireEffect(direction);
    }

    private void playFireEffect(Vector2 direction)
    {
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        // Shifts the atan2 angle by -90 degrees, so aiming right (0 degrees) gives -90.
        angle -= 90;
        Vector3 position = mFirePos;
        position.z = -0.20f;
        SimpleAnimationController.getInstance().playAnimationAt(SimpleAnimationController.AnimationType.EnemyMuzzle, "enemy_muzzle", position, angle, 2.0f);
        AudioManager.playOneShot(_fireSound, mFirePos);
    }

    /// <summary>
    /// Hits leave this enemy unharmed; only kill ends it.
    /// </summary>
    public override void dealDamage(int damage)
    {
    }

    public override void kill(DamageReceiver.KillReason reason)
    {
        iTween.Stop(gameObject, Enemy.FlashAnimationName);
        updateOverrideRatio(0.0f);

        die();
    }

    protected override void playDeadAnimation()
    {
        base.playDeadAnimation();
        int animation = (int)AnimationType.Death;
        setAnimation(animation);
        // Death lasts exactly as long as the death animation.
        mDeathAnimationTimeLeft = mAnimations[animation].duration;

        CameraFollow camera = GameController.getInstance()._gameCameraFollow;
        camera.addCameraShake(_dieCameraShakeTime, Vector2.one * _dieCameraShakeAmount);
    }

    public void onPlatformDestroyed()
    {
        // Angles are set in degrees and converted for Cos and Sin; 90 degrees with a force of 100
        // pushes straight up with a force of 100.
        float angle = UnityEngine.Random.Range(DieMinAngle, DieMaxAngle) * Mathf.Deg2Rad;
        float force = UnityEngine.Random.Range(DieMinForce, DieMaxForce);

        mRigidbody = gameObject.AddComponent<Rigidbody2D>();
        // Rotation is frozen so the body flies without spinning.
        mRigidbody.constraints = RigidbodyConstraints2D.FreezeRotation;
        mRigidbody.AddForce(new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * force);

        transform.position -= new Vector3(0.0f, 0.0f, 2.0f);
    }

    public override bool shouldDestroy()
    {
        return false;
    }
}
