/*
 * A floating spitter that dies by exploding. Its dead animation sets stop drag and plays the
 * attack clip as a fuse. When that clip completes on the skeleton track while Dying, it spawns the
 * explosion prefab owned by this enemy, launches gibs and sets the state to Dead. Gibs are turned
 * off from Start until the blow-up, so nothing earlier can launch them.
 */
using UnityEngine;

public class SpitterFloaterBomb : SpitterFloaterEnemy {
    public GameObject _explosionPrefab;

    private bool mExploded;

    protected override void Start() {
        base.Start();
        mCanLaunchGibs = false;
    }
    
    protected override void playDeadAnimation() {
        mDeathAnimationTimeLeft = DeathAnimationTime;

        mRigidbody.drag = StopDrag;
        setAnimation((int)AnimationType.Attack);
    }

    protected override void updateDying() {
        // Base dying logic is held back until the explosion has happened.
        if(mExploded) {
            base.updateDying();
        }
    }

    protected override bool isLoopableAnimation(int animation) {
        // Only Attack is kept from looping, so it plays once as the fuse.
        return animation != (int)AnimationType.Attack;
    }
    
    private void blowUp() {
        GameObject gameObject = (GameObject)GameObject.Instantiate(_explosionPrefab, transform.position, Quaternion.identity);
        Explosion explosion = gameObject.GetComponent<Explosion>();
        explosion.Owner = base.gameObject;

        mCanLaunchGibs = true;
        launchGibs();

        mExploded = true;
    }

    protected override void onAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount) {
        // Skips other tracks, any state but Dying, and a bomb that has already exploded.
        if(trackIndex != (int)TrackIndex.Skeleton || mLifeState != LifeState.Dying || mExploded) {
            return;
        }

        blowUp();
        mLifeState = LifeState.Dead;
    }
}
