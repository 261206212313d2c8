/*
 * A bubble enemy mounted on the boss: it ignores damage while sleeping and becomes vulnerable once
 * wakeUp() is called. Its death plays a burst animation and frees a fetus object with a random
 * spin. It then settles into a looping dead pose and reports shouldDestroy false. setDead() can be
 * called before Start, in which case it is remembered and applied when Start runs.
 */
using UnityEngine;
using Spine;

public class BossMotherRollBubble : EnemySkeleton
{
    private enum AnimationType
    {
        Idle,
        Bubble_Death,
        Idle_Dead,
    }

    private enum BubbleState
    {
        Sleeping,
        Wokeup,
    }

    /// <summary>
    /// Range of spin magnitude for the released fetus; its sign is picked 50/50.
    /// </summary>
    public GameObject _fetus;
    public float MinFetusTorque;
    public float MaxFetusTorque;

    BubbleState mBubbleState;

    bool mBossDied;

    protected override void Start()
    {
        _animationNames = System.Enum.GetNames(typeof(AnimationType));
        for (int i = _animationNames.Length - 1; i >= 0; i--)
        {
            _animationNames[i] = _animationNames[i].ToLower();
        }

        base.Start();

        _fetus.SetActive(false);

        // Honors a setDead() call made before this object was initialized.
        if (mBossDied)
        {
            setDead();
        }
        else
        {
            setAnimation((int)AnimationType.Idle);
        }

        mBubbleState = BubbleState.Sleeping;
    }

    public void wakeUp()
    {
        mBubbleState = BubbleState.Wokeup;
    }

    protected override void playDeadAnimation()
    {
        base.playDeadAnimation();

        setAnimation((int)AnimationType.Bubble_Death);

        // The fetus is unparented so it no longer follows the bubble, then spun by a torque of
        // random magnitude and sign. The bubble then shifts 0.5 lower in z.
        _fetus.transform.parent = null;
        _fetus.SetActive(true);

        float angle = Random.Range(MinFetusTorque, MaxFetusTorque);
        if (Random.Range(0f, 1f) > 0.5f)
        {
            angle = -angle;
        }
        _fetus.GetComponent<Rigidbody2D>().AddTorque(angle);

        this.transform.position -= new Vector3(0f, 0f, 0.5f);
    }

    public override Vector3 getCenter()
    {
        // The cast requires the main collider to be a CircleCollider2D.
        return this.transform.TransformPoint(((CircleCollider2D)mMainCollider).offset);
    }

    protected override bool isLoopableAnimation(int animation)
    {
        // Every animation except Bubble_Death loops, so its completion is what onAnimationComplete
        // acts on while dying.
        return animation != (int)AnimationType.Bubble_Death;
    }

    protected override void updateDying()
    {
        
    }

    protected override void onAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (mLifeState == LifeState.Dying)
        {
            setDead();
        }
    }

    public override bool shouldDestroy()
    {
        return false;
    }

    public void setDead()
    {
        // Before initialization only the flag is stored; Start then sees it and calls setDead
        // again.
        if (mInitialized)
        {
            mLifeState = LifeState.Dead;
            setAnimation((int)AnimationType.Idle_Dead);
        }

        mBossDied = true;
    }

    public override void dealDamage(int damage)
    {
        // While Living and asleep, damage is dropped; in every other case it goes to the base
        // class.
        if (mLifeState != LifeState.Living || isVulnerable())
        {
            base.dealDamage(damage);
        }
    }

    public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider)
    {
        if (mLifeState != LifeState.Living || isVulnerable())
        {
            base.onBulletHit(bulletOwner, bulletPosition, damage, collider);
            return;
        }

        // Reached only when Living and not vulnerable, so a sleeping bubble plays the invulnerable
        // hit sound at the bullet's position.
        if (mBubbleState == BubbleState.Sleeping)
        {
            AudioManager.playOneShot(EffectsPrefabsManager.getInstance().getInvulnerableHitSound(), (Vector2)bulletPosition, true);
        }
    }

    public override bool isVulnerable()
    {
        return mBubbleState != BubbleState.Sleeping;
    }
}
