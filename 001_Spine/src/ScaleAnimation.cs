/*
 * Plays a timed sequence of scale tweens on several objects once startAnimation is called, then
 * marks itself done. Update adds up elapsed time only while playing and starts each entry through
 * iTween when its start time is reached. An entry counts as finished once iTween reports no tweens
 * left on its target. When every entry has finished, onAnimationDone hides the targets whose goal
 * scale x is about zero.
 */
using UnityEngine;

public class ScaleAnimation : MonoBehaviour
{
    [System.Serializable]
    public struct AnimationInfo
    {
        public float startTime;
        public float duration;
        public GameObject target;
        public Vector3 startScale;
        public Vector3 targetScale;
        [System.NonSerialized]
        [HideInInspector]
        public bool hasStarted;
    }

    private enum AnimationState
    {
        Waiting = 0,
        Playing,
        Done,
    }

    public AnimationInfo[] _animations;

    private AnimationState mAnimationState;

    private float mTimeElapsed;

    // Use this for initialization
    void Start()
    {
        for (var i = _animations.Length - 1; i >= 0; i--)
        {
            // Each entry is launched once per run. hasStarted is not serialized, so it starts here
            // as false rather than coming from the Inspector.
            _animations[i].hasStarted = false;
        }
    }

    // Update is called once per frame
    void Update()
    {
        switch (mAnimationState)
        {
            case AnimationState.Waiting:
                break;

            case AnimationState.Playing:
                mTimeElapsed += Time.deltaTime;
                int finishedCount = 0;
                int count = _animations.Length;
                for (int i = 0; i < count; i++)
                {
                    if (_animations[i].hasStarted)
                    {
                        // An entry counts as finished only after it has started and iTween holds
                        // no tweens on its target. Entries that have not started never count, so
                        // the sequence cannot end before every start time has passed.
                        if (iTween.Count(_animations[i].target) <= 0)
                        {
                            finishedCount++;
                        }
                        continue;
                    }
                    if (_animations[i].startTime <= mTimeElapsed)
                    {
                        doAnimation(ref _animations[i]);
                    }
                }
                // Example: with three entries, two finished and one still tweening, finishedCount
                // is 2 and the state stays Playing.
                if (finishedCount >= count)
                {
                    onAnimationDone();
                }
                break;

            case AnimationState.Done:
                break;
        }
    }

    void onAnimationDone()
    {
        for (var i = _animations.Length - 1; i >= 0; i--)
        {
            // Targets shrunk to zero width are deactivated, so they vanish instead of staying
            // active at scale zero.
            if (Utils.approximately(_animations[i].targetScale.x, 0, 1e-05f))
            {
                _animations[i].target.SetActive(false);
            }
        }
        mAnimationState = AnimationState.Done;
    }

    void doAnimation(ref AnimationInfo ai)
    {
        ai.target.transform.localScale = ai.startScale;
        ai.target.SetActive(true);
        // Shrinking to zero eases in with a sine curve; any other target scale eases out with a
        // circular curve.
        iTween.EaseType easeType = Utils.approximately(ai.targetScale.x, 0, 1e-05f) ? iTween.EaseType.easeInSine : iTween.EaseType.easeOutCirc;
        iTween.ScaleTo(ai.target, iTween.Hash("scale", ai.targetScale, "time", ai.duration, "easetype", easeType));
        ai.hasStarted = true;
    }

    public void startAnimation()
    {
        mAnimationState = AnimationState.Playing;
    }
}
