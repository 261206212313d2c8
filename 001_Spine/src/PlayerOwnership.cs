/*
 * A collectible that floats upward while its appear animation plays, then plays its activate
 * animation until it ends. It finishes either when a living player other than the main player
 * touches it, or when its animations complete. Start resolves the Spine animations and subscribes
 * to the animation-complete and event callbacks. Those callbacks and the trigger handlers then
 * move the ObjectState machine forward, while fixedUpdate only changes the position during
 * Appearing. shouldDestroy reports Done to the UpdatableObject base, and a static accessor exposes
 * the instance set in Start.
 */
using UnityEngine;
using System;
using Spine;

public class PlayerOwnership : UpdatableObject {
    public SkeletonAnimation _skeletonAnimation;
    public GameObject _disappearParticles;
    public float FloatYDistance = 1f;
    public float AppearFloatDuration = 0.5f;

    /// <summary>
    /// The values double as indices into mAnimations, so their order must match the name array
    /// built in Start.
    /// </summary>
    enum AnimationType {
        Appear = 0,
        Activate,
    }

    enum ObjectState {
        Appearing = 0,
        Decaying,
        Disappearing,
        Done,
    }

    /// <summary>
    /// Holds the most recently started instance; OnDestroy sets it to null no matter which instance
    /// is being destroyed.
    /// </summary>
    protected static PlayerOwnership mCurrentInstance = null;
    public static PlayerOwnership getCurrentInstance() {
        return mCurrentInstance;
    }

    private ObjectState mState;
    private float mTimeLeft;
    private Spine.Animation[] mAnimations;
    private Vector3 mInitialPos;
    private Vector3 mDestinationPos;

    protected override void Start() {
        base.Start();

        // The lowercased enum names ("appear", "activate") go with the skeleton data to
        // fillAnimations, which fills mAnimations; setAnimation then indexes that array by enum
        // value.
        string[] names = Enum.GetNames(typeof(AnimationType));
        for(int n = names.Length - 1; n >= 0; n--)
            names[n] = names[n].ToLower();

        SpineUtils.fillAnimations(names, ref mAnimations, 
                                  _skeletonAnimation.state.Data.SkeletonData);
        _skeletonAnimation.state.Complete += onAnimationComplete;
        _skeletonAnimation.state.Event += onEvent;

        // Only y differs between start and destination. For example, starting at y 2 with
        // FloatYDistance 1, the object eases from y 2 to y 3.
        mInitialPos = mDestinationPos = transform.position;
        mDestinationPos.y += FloatYDistance;

        mTimeLeft = AppearFloatDuration;
        mState = ObjectState.Appearing;
        setAnimation(AnimationType.Appear);

        mCurrentInstance = this;
    }

    protected override void OnDestroy() {
        mCurrentInstance = null;

        base.OnDestroy();
    }

    /// <summary>
    /// Triggers are ignored before initialization and once the object is disappearing or done, so a
    /// player who stays in the trigger is not credited a second time.
    /// </summary>
    void checkTrigger(Collider2D collider) {
        if(!mInitialized)
            return;

        switch(mState) {
            case ObjectState.Disappearing:
            case ObjectState.Done:
                return;
        }

	    PlayerController playerController = collider.GetComponent<PlayerController>();

        // Here we would check if one of the players collected it.
        // Is it dead? Is he trying to collect it?
        if(playerController.isDead() || playerController.isMainPlayer())
            return;

        // Success!
        playerController.onOwnershipObjectCaught(this);
        PlayerManager.getInstance().setPlayerOwnership(playerController);

        // We're done with it.
        mState = ObjectState.Done;

        // The tracks are cleared after the state becomes Done, and shouldDestroy now reports true.
        _skeletonAnimation.state.ClearTracks();
    }
    
    void OnTriggerEnter2D(Collider2D collider) {
        checkTrigger(collider);
    }
    
    /// <summary>
    /// Checking on stay as well as on enter lets a player who was already overlapping before the
    /// object became collectable claim it without leaving and re-entering.
    /// </summary>
    void OnTriggerStay2D(Collider2D collider) {
        checkTrigger(collider);
    }

    /// <summary>
    /// Progress is 1 - timeLeft/duration, clamped to 0..1. With duration 0.5 and 0.25 left,
    /// progress is 0.5, so y is eased halfway to the destination. After the time runs out, the
    /// object holds at the destination until the appear animation completes.
    /// </summary>
    public override void fixedUpdate() {
        switch(mState) {
            case ObjectState.Appearing: {
                mTimeLeft -= Time.deltaTime;

                Vector3 pos = mDestinationPos;
                pos.y = EaseUtils.easeInOutSine(mInitialPos.y, mDestinationPos.y,
                                               1.0f - Mathf.Clamp01(mTimeLeft / AppearFloatDuration));
                transform.position = pos;
            }
            break;

            case ObjectState.Decaying:
                break;

            case ObjectState.Disappearing:
                break;

            case ObjectState.Done:
                break;
        }
    }

    public override bool shouldDestroy() {
        return mState == ObjectState.Done;
    }

    /// <summary>
    /// Track 0 is restarted, non-looping, only when the requested animation differs from the
    /// current one, so repeating the same request does not restart it.
    /// </summary>
    void setAnimation(AnimationType animation) {
        Spine.Animation anim = mAnimations[(int)animation];

        TrackEntry entry = _skeletonAnimation.state.GetCurrent(0);
        Spine.Animation oldAnim = (entry != null ? entry.Animation : null);
        if(oldAnim == null || oldAnim != anim)
            SpineUtils.setAnimation(_skeletonAnimation, 0, anim, false);
    }

    bool isPlayingAnimation(int animation) {
        TrackEntry entry = _skeletonAnimation.state.GetCurrent(0);
        if(entry == null)
            return false;

        Spine.Animation anim = mAnimations[(int)animation];

        return entry.Animation == anim;
    }

    /// <summary>
    /// When Appear finishes, Activate starts and the state becomes Decaying. A completion while
    /// Disappearing or Decaying ends the object, and a completion in Done does nothing.
    /// </summary>
    private void onAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount) {
        switch(mState) {
            case ObjectState.Appearing:
                setAnimation(AnimationType.Activate);
                mState = ObjectState.Decaying;
                break;

            case ObjectState.Disappearing:
                mState = ObjectState.Done;
                break;

            case ObjectState.Decaying:
                // For now we destroy it when it's done decaying.
                mState = ObjectState.Done;
                break;
        }
    }

    /// <summary>
    /// The "play_part" event spawns the disappear particles 0.2 closer on z and switches to
    /// Disappearing. From then on triggers are ignored, and the next animation completion marks the
    /// object Done.
    /// </summary>
    private void onEvent(Spine.AnimationState state, int trackIndex, Spine.Event e) {
        switch(e.Data.Name) {
            case "play_part":
                Vector3 pos = transform.position;
                
                pos.z -= 0.2f;
                
                Instantiate(_disappearParticles, pos, _disappearParticles.transform.rotation);
                mState = ObjectState.Disappearing;
                break;
        }
    }
}
