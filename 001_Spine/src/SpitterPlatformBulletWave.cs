/*
 * A platform spitter that fires through BulletWave spawners and mirrors wave angles when mSide is
 * negative. While Stopped, the base state machine pauses until no wave is spawning. With
 * _facePlayerToFire, the stored target stays fixed while any wave spawns, so the aim holds.
 * Without it, shots use the fixed _fireDirection and the enemy does not point at the target while
 * stopped or firing. _blockTargeting turns pointing off entirely.
 */
using UnityEngine;
using System;

public class SpitterPlatformBulletWave : SpitterPlatformEnemy {
    public BulletWave[] _bulletWave;
    public bool _blockTargeting;
    public bool _facePlayerToFire;
    public Vector2 _fireDirection = new Vector2(0, 1);

    protected override void Start() {
        base.Start();
        foreach(BulletWave bw in _bulletWave) {
            bw._bulletPrefab = _bulletPrefab;
        }
    }

    protected override void updateLiving() {
        bool updateMovingFiring = true;
        if(mSpitterState == SpitterState.Stopped) { //Won't allow fire until done
            // The state machine stays frozen, timers included, until every wave has finished
            // spawning.
            updateMovingFiring = !isSpawningBullets();
        }

        if(updateMovingFiring) {
            base.updateLiving();
        }
    }

    protected bool isSpawningBullets() {
        foreach(BulletWave bw in _bulletWave) {
            if(bw.isSpawningBullets()) {
                return true;
            }
        }
        return false;
    }

    protected override bool shouldPointAtTarget() {
        if(_blockTargeting) {
            return false;
        }

        if(_facePlayerToFire) {
            return base.shouldPointAtTarget();
        } else {
            switch(mSpitterState) {
                case SpitterState.Stopped:
                case SpitterState.StoppedForReaction:
                case SpitterState.Firing:
                return false;
            }
        }
        return true;
    }

    protected override void setFireTarget(PlayerController player) {
        // The stored target holds still while a wave spawns, so flipping and aiming stay on the
        // original point.
        if(_facePlayerToFire && isSpawningBullets()) {
            return;
        }
        base.setFireTarget(player);
    }

    protected override Vector3 getFireTarget() {
        if(_facePlayerToFire) {
            return base.getFireTarget();
        } else {
            return (Vector2)transform.position + _fireDirection;
        }
    }


    protected override void fire() {
        mTimeLeft = UnityEngine.Random.Range(MinDelayBetweenShots, MaxDelayBetweenShots);
        mShotsFired++;
        if(mShotsFired > ShotsAmount ||
            !mModifiersAttributes.canFire) {
            return;
        }

        GameObject bulletPrefab = getBulletPrefab();
        Vector3 firePos = _firePosition.position + new Vector3(0, 0, -1);
        Vector2 direction = _facePlayerToFire ? (Vector2)(getFireTarget() - firePos).normalized : _fireDirection;
        // A negative mSide tells every wave to invert its angles, mirroring the pattern.
        bool invert = mSide < 0;
        // Damage comes from the prefab's Bullet because the waves spawn the bullets themselves.
        int damage = Mathf.FloorToInt(bulletPrefab.GetComponent<Bullet>().Damage * mModifiersAttributes.damageDoneMultiplier * mBulletScale);
        foreach(BulletWave bw in _bulletWave) {
            bw.setMainDirection(direction);
            bw.setInvertAngle(invert);
            bw.setFirePos(firePos);
            bw._bulletOwner = this.gameObject;
            bw._bulletPrefab = bulletPrefab;
            bw._bulletDamage = damage;
            bw.restart();
        }

        playFireEffect(direction);
    }

    protected override void die() {
        base.die();
        // Stopping the waves on death keeps them from spawning more bullets for a dead owner.
        foreach(BulletWave bw in _bulletWave) {
            bw.stop();
        }
    }
}
