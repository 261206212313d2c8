/*
 * A floating spitter that fires through BulletWave spawners instead of single bullets. Each shot
 * gives every wave the direction, fire position, owner, prefab and damage, then restarts it; die
 * stops all waves. While Stopped, the base state machine is frozen as long as any wave is still
 * spawning, so a new volley cannot start over the last one.
 */
using UnityEngine;
using System;

public class SpitterFloaterEnemyMultiple : SpitterFloaterEnemy {
    public BulletWave[] _bulletWave;
    public bool _facePlayerToFire;
    public Vector2 _fireDirection = new Vector2(0, -1);

    protected override void Start() {
        base.Start();
        foreach(BulletWave bw in _bulletWave) {
            bw._bulletPrefab = _bulletPrefab;
        }
    }

    protected override void updateLiving() {
        bool updateMovingFiring = true;
        if(mSpitterState == SpitterState.Stopped) { //Won't allow fire until done
            foreach(BulletWave bw in _bulletWave) {
                if(bw.isSpawningBullets()) {
                    updateMovingFiring = false;
                }
            }
        }
        if(updateMovingFiring) {
            base.updateLiving();
        }
    }

    /// <summary>
    /// Without _facePlayerToFire the target is a fixed offset from the enemy. At (3, 5) with the
    /// default (0, -1) it is (3, 4), so the sprite flip and nozzle aim straight down.
    /// </summary>
    protected override Vector3 getFireTarget() {
        if(_facePlayerToFire) {
            return base.getFireTarget();
        } else {
            return (Vector2)transform.position + _fireDirection;
        }
    }

    protected override void fire() {
        if(_fireOnlyWhenFinishingPath && mPathIndex < mPath.Length) {
            return;
        }

        mTimeLeft = UnityEngine.Random.Range(MinDelayBetweenShots, MaxDelayBetweenShots);
        mShotsFired++;
        if(mShotsFired > ShotsAmount ||
            !mModifiersAttributes.canFire) {
            return;
        }

        GameObject bulletPrefab = getBulletPrefab();
        // No bullet is spawned here, so damage comes from the prefab's Bullet, with the same
        // scaling the base class uses.
        int damage = Mathf.FloorToInt(bulletPrefab.GetComponent<Bullet>().Damage * mModifiersAttributes.damageDoneMultiplier * mBulletScale);
        Vector2 direction = _facePlayerToFire ? (Vector2)(getFireTarget() - _firePosition.position).normalized : _fireDirection;
        foreach(BulletWave bw in _bulletWave) {
            bw.setMainDirection(direction);
            bw.setFirePos(_firePosition.position + new Vector3(0, 0, -1));
            bw._bulletOwner = this.gameObject;
            bw._bulletPrefab = bulletPrefab;
            bw._bulletDamage = damage;
            bw.restart();
        }
        playFireEffect(direction);
    }

    protected override void die() {
        base.die();
        foreach(BulletWave bw in _bulletWave) {
            bw.stop();
        }
    }
}
