/*
 * A spike hazard that ignores bullets and damage and dies on a timer. SpikeEnemyTrigger calls
 * onGroundHit, which, only while the spike is Normal, flashes the body, gives a light camera shake
 * and starts a FlashTime countdown. updateLiving runs that countdown and calls die, which adds a
 * second camera shake.
 */
using UnityEngine;

public class SpikeEnemy : EnemySprite {
    public float FlashTime = 0.5f;
    public float HitCameraShakeTime;
    public float HitCameraShakeAmount;

    public float CameraShakeTime;
    public float CameraShakeAmount;

    private SpikeState mSpikeState;
    private float mTimeLeft;

    protected override void Start() {
        base.Start();

        mSpikeState = SpikeState.Normal;
    }

    protected override void updateLiving() {
        switch(mSpikeState) {
            case SpikeState.Normal:
            break;

            case SpikeState.Flashing:
                // With FlashTime 0.5 the spike dies on the first frame after half a second of
                // frame time has built up.
                mTimeLeft -= Time.deltaTime;
                if(mTimeLeft <= 0) {
                    die();
                }
            break;

            case SpikeState.Dead:
            break;
        }
    }

    protected override void die() {
        base.die();

        CameraFollow cameraFollow = GameController.getInstance()._gameCameraFollow;
        cameraFollow.addCameraShake(CameraShakeTime, Vector2.one * CameraShakeAmount);
    }

    /// <summary>
    /// Bullet hits and dealt damage are dropped, so the flash countdown is the only route to death.
    /// </summary>
    public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider) {}
    public override void dealDamage(int damage) {}
    public override bool isVulnerable() {
        return true;
    }

    public void onGroundHit() {
        // This guard makes any later ground hit a no-op once the countdown has begun.
        if(mSpikeState != SpikeState.Normal) {
            return;
        }

        mSpikeState = SpikeState.Flashing;
        mTimeLeft = FlashTime;
        flashBody();

        CameraFollow cameraFollow = GameController.getInstance()._gameCameraFollow;
        cameraFollow.addCameraShake(HitCameraShakeTime, Vector2.one * HitCameraShakeAmount);
    }

    private enum SpikeState {
        Normal,
        Flashing,
        Dead
    }
}
