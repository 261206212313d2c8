/*
 * Drives a piece of physics debris through a short life. It waits until the piece rests, lingers
 * for RemainTimeAfterStop, shrinks to nothing over ScaleOutTime, then reports Done through
 * shouldDestroy. All timing runs in fixedUpdate from one countdown, mTimeLeft, which is reloaded
 * on each state change.
 */
using UnityEngine;

public class Gib : UpdatableObject {
    enum GibState {
        Normal,
        Stopped,
        Scaling,
        Done
    }

    public float RemainTimeAfterStop = 2f;
    public float TimeForSleepDetection = 0.25f;
    public float ScaleOutTime = 1f;

    private GibState mGibState;
    private float mTimeLeft;
    private float mStartScale;
    private Rigidbody2D mRigidbody;
    private Vector2 mLastPos;
    private float mLastRot;

    protected override void Start() {
        base.Start();

        mRigidbody = GetComponent<Rigidbody2D>();
        mGibState = GibState.Normal;
        // Only the x scale is recorded; the shrink applies it to both x and y and keeps z at 1.
        mStartScale = transform.localScale.x;
        mTimeLeft = TimeForSleepDetection;
        mLastPos = transform.position;
        mLastRot = transform.localRotation.eulerAngles.z;
    }
        
    public override void fixedUpdate() {
        switch(mGibState) {
            case GibState.Normal:
                Vector2 currentPos = transform.position;
                float currentRot = transform.localRotation.eulerAngles.z;
                // The countdown runs while the piece keeps still and is reset whenever its
                // position or rotation changes, so it stops after TimeForSleepDetection at rest,
                // or as soon as the rigidbody sleeps.
                if(Utils.approximately(currentPos.x, mLastPos.x, 0.00001f) && Utils.approximately(currentPos.y, mLastPos.y, 0.00001f) && Utils.approximately(currentRot, mLastRot, 0.00001f)) {
                    mTimeLeft -= Time.deltaTime;
                } else {
                    mTimeLeft = TimeForSleepDetection;
                }

                // Stored so the next tick compares against this tick's pose.
                mLastPos = currentPos;
                mLastRot = currentRot;

                if(mTimeLeft <= 0f || mRigidbody.IsSleeping()) {
                    mGibState = GibState.Stopped;
                    // Reload the shared countdown for the linger phase.
                    mTimeLeft = RemainTimeAfterStop;
                }
                break;
            case GibState.Stopped:
                mTimeLeft -= Time.deltaTime;
                if(mTimeLeft <= 0f) {
                    mGibState = GibState.Scaling;
                    mTimeLeft = ScaleOutTime;
                }
                break;
            case GibState.Scaling:
                {
                    mTimeLeft -= Time.deltaTime;
                    // Progress runs from 0 to 1 as time passes: with ScaleOutTime 1 and 0.25 left
                    // it is 0.75. Clamp01 keeps it in range once mTimeLeft drops below zero.
                    float scale = EaseUtils.easeOutExpo(mStartScale, 0f, 1f - Mathf.Clamp01(mTimeLeft / ScaleOutTime));
                    transform.localScale = new Vector3(scale, scale, 1f);
                }
                if(mTimeLeft <= 0f) {
                    mGibState = GibState.Done;
                }
                break;
            // Done has no work; the object only waits to be destroyed.
            case GibState.Done:
                break;
        }
    }

    public override bool shouldDestroy() {
        return mGibState == GibState.Done;
    }
}
