/*
 * A floating spitter that lobs bullets under gravity. It solves the launch direction toward the
 * stored target from the bullet speed and the bullet's gravity, counts each shot even when
 * modifiers forbid firing, and plays only the sound, with no muzzle effect.
 */
using UnityEngine;
using System;

public class SpitterFloaterArc : SpitterFloaterEnemy {
    public override Vector3 getCenter() {
        // mMainCollider must be a CircleCollider2D; otherwise this cast throws.
        return transform.TransformPoint(((CircleCollider2D)mMainCollider).offset);
    }

    protected override void fire() {
        mTimeLeft = UnityEngine.Random.Range(MinDelayBetweenShots, MaxDelayBetweenShots);
        mShotsFired++;

        if(!mModifiersAttributes.canFire) {
            return;
        }

        Bullet bullet = instantiateBullet();
        Vector2 direction = ProjectileUtils.getDirectionForProjectile(mTarget - _firePosition.position, BulletVelocity, Physics2D.gravity.y * bullet.getRigidbody().gravityScale);

        bullet.setVelocity(direction * BulletVelocity);
        playFireSound();
    }
}
