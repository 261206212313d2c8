/*
 * A spitter enemy that cannot be hurt by bullets or damage and dies only through kill, which the
 * platform calls when it is destroyed. On death it gets a rigidbody with no rotation and a random
 * push, moves toward the camera, and is removed once it is off screen. It also adds a surprise
 * animation that goes back to idle when it finishes, and makes shooting loop.
 */
using UnityEngine;
using System;
using Spine;

public class PreludeSpitterArc : SpitterPlatformArc
{
    public float DieMinForce;
    public float DieMaxForce;
    public float DieMinAngle;
    public float DieMaxAngle;

    #region Animations

    // Indexes of _animationNames: PlatformEnemy's Idle and Attacking, then one of its own.
    private enum Anims
    {
        IDLE = 1,
        SHOOTING = 3,
        ARC_SURPRISE = 5
    }

    public void playSurpriseAnimation()
    {
        setAnimation((int)Anims.ARC_SURPRISE);
    }
    #endregion

    #region Base class methods

    protected override bool isLoopableAnimation(int animation)
    {
        if (animation == (int)Anims.SHOOTING)
        {
            return true;
        }

        return base.isLoopableAnimation(animation);
    }

    protected override void playDeadAnimation()
    {     
        base.playDeadAnimation();

        // DieMinAngle and DieMaxAngle are in degrees. An angle of 90 gives direction (0, 1), a
        // push straight up scaled by the random force.
        float angle         = UnityEngine.Random.Range(DieMinAngle, DieMaxAngle) * Mathf.Deg2Rad;
        float force         = UnityEngine.Random.Range(DieMinForce, DieMaxForce);

        mRigidbody      = gameObject.AddComponent<Rigidbody2D>();
        mRigidbody.constraints   =RigidbodyConstraints2D.FreezeRotation;
        mRigidbody.AddForce(new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * force);

        // Shifts the dying body 2 units toward the camera, so it draws in front of nearby scenery.
        transform.position -= new Vector3(0, 0, 2);
    }

    protected override void onAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        base.onAnimationComplete(state, trackIndex, loopCount);
        // Only the surprise animation goes back to idle; other completed animations are left to
        // the base class.
        if (state.GetCurrent(trackIndex).Animation == mAnimations[(int)Anims.ARC_SURPRISE])
        {
            setAnimation((int)Anims.IDLE);
        }
    }

    public override bool shouldDestroy()
    {
        // mRigidbody is set in playDeadAnimation, so the spitter is removed only after its death
        // push and once it has left the screen.
        return mRigidbody != null && mLifeState != LifeState.Living && !isVisible();
    }

    #region Health

    public override void onHealthGiven(int amount)
    {
        // Do nothing
    }

    public override void onHealthTaken(int amount)
    {
        // Do nothing
    }
    #endregion

    #region Damage

    public override void dealDamage(int damage)
    {
        // Do nothing
    }

    /// <summary>
    /// Bullets never hurt it; they only play the invulnerable hit sound at the point of impact.
    /// </summary>
    public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider)
    {
        AudioManager.playOneShot(EffectsPrefabsManager.getInstance().getInvulnerableHitSound(), bulletPosition, true);
    }

    public override bool isVulnerable()
    {
        return false;
    }

    public override void kill(KillReason reason)
    {
        // Does nothing unless the spitter is alive, initialized and not already marked for
        // destruction, so repeated kills from the platform are ignored.
        if (mLifeState != LifeState.Living || mShouldDestroy || !mInitialized)
        {
            return;
        }

        // The flash tween is stopped and the override ratio reset before death, so the corpse is
        // not left part way through a flash.
        iTween.Stop(gameObject, Enemy.FlashAnimationName);
        updateOverrideRatio(0);
        
        die();

        playHitSound();
    }

    protected override void die()
    {
        base.die();

        // After the base death logic, the spitter is moved to the "Water" layer in the update
        // manager.
        UpdateManager.getInstance().changeLayer(this, LayerMask.NameToLayer("Water"));        
    }
    #endregion
    #endregion
}
