/*
 * A platform spitter that lobs bullets under gravity. Unless line of sight is ignored, a player is
 * detected only if a projectile at BulletVelocity, with the bullet prefab's gravity, can reach
 * them past the Ground and Player layers. Firing solves the launch direction the same way. It
 * never points at the target, and its muzzle effect always plays straight up.
 */
using UnityEngine;
using System;

public class SpitterPlatformArc : SpitterPlatformEnemy {
    protected override bool shouldPointAtTarget() {
        return false;
    }

    protected override PlayerController getClosestPlayer() {
        if(_ignoreLineOfSight) {
            return _playerDetect.getClosestPlayer(getCenter());
        }

        int layerMask = 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("Player");
        // The gravity scale comes from the prefab's rigidbody, so detection matches the arc real
        // bullets fly.
        Rigidbody2D rigidbody = getBulletPrefab().GetComponent<Bullet>().GetComponent<Rigidbody2D>();
        return _playerDetect.getClosestVisiblePlayerBasedOnProjectile(getCenter(), layerMask, BulletVelocity, Physics2D.gravity.y * rigidbody.gravityScale, 0.01f);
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
        // (0, 1) gives angle 0 in playFireEffect, so the muzzle always points up.
        playFireEffect(new Vector2(0f, 1f));
    }
}
