/*
 * Moves a Rigidbody2D along the points of a Pathway, easing each segment and pausing
 * TimeBetweenNodes seconds at every node. It can also ease its rotation to face the direction of
 * travel. Each fixedUpdate either counts down the wait or calls updateMoving. When a segment ends,
 * advanceCurrentIndex picks the next point, wrapping on looping paths and bouncing back and forth
 * otherwise, and setCurrPath starts a new segment from the current position. With
 * _stopOnPathReached set, it disables itself at an end point and fires the trigger and the
 * onPathReached callback.
 */
using UnityEngine;
using System;
using Rewired;

public class PathFollower : UpdatableObject
{
    public Action<PathFollower> onPathReached;

    public Pathway _path;
    public float Speed;
    public float TimeBetweenNodes;
    public int _startIndex;
    public bool _rotateToPath;
    public float AngleSpeed;
    public bool _stopOnPathReached;
    public ScriptTrigger _onPathReachedTrigger;

    FollowerState mFollowerState;
    Rigidbody2D mRigidbody;

    Vector2 mStartPoint;
    Vector2 mEndPoint;
    int mCurrIndex;
    float mMoveRatio;
    float mMoveSpeed;
    float mTimeLeft;
    bool mForward;

    float mStartAngle;
    float mEndAngle;
    float mAngleRatio;
    float mAngleSpeed;
    bool mEnabled;

    public bool _startEnabled = true;

    public EaseUtils.EaseType _moveType = EaseUtils.EaseType.Sine;
    EaseUtils.EaseFunction mMoveEaseFunction;

    public EaseUtils.EaseType _angleType = EaseUtils.EaseType.Sine;
    EaseUtils.EaseFunction mAngleEaseFunction;

    protected override void Awake() {
        // Make sure to update before the mandatory update classes to avoid physics errors.
        mPriority = -2;

        base.Start();

        mMoveEaseFunction = EaseUtils.getEaseFunction(_moveType);
        mAngleEaseFunction = EaseUtils.getEaseFunction(_angleType);
        mRigidbody = GetComponent<Rigidbody2D>();
        if (_path != null) {
            // The start index wraps by point count, so 5 with 3 points starts at index 2. The
            // first segment runs from wherever the object stands.
            mCurrIndex = _startIndex % _path.getPointsCount();
            setCurrPath(transform.position, _path.getWorldPoint(mCurrIndex));
        }
        else {
            mCurrIndex = _startIndex;
        }
        mForward = true;
        mEnabled = _startEnabled;
    }

    public Rigidbody2D getRigidbody() {
        return mRigidbody;
    }

    public void setPathIndex(int index) {
        mCurrIndex = index % _path.getPointsCount();
        setCurrPath(transform.position, _path.getWorldPoint(mCurrIndex));
    }

    public void setPath(Pathway path) {
        _path = path;
        mCurrIndex = 0;
        setCurrPath(transform.position, _path.getWorldPoint(mCurrIndex));
        mForward = true;
        mEnabled = true;
    }

    private void setCurrPath(Vector2 start, Vector2 end) {
        mStartPoint = start;
        mEndPoint = end;
        mMoveRatio = 0;
        // Speed is in world units per second: the ratio grows by Speed / distance each second. For
        // example, Speed 2 over a 4-unit segment takes 2 seconds before easing.
        mMoveSpeed = Speed / (end - start).magnitude;
        mFollowerState = FollowerState.Moving;

        if (_rotateToPath) {
            mStartAngle = transform.eulerAngles.z;
            Vector2 deltaDir = (end - start).normalized;
            // Heading for the travel direction: moving left gives 0, moving up gives -90 and
            // moving right gives -180.
            mEndAngle = -Mathf.Atan2(deltaDir.y, -deltaDir.x) * Mathf.Rad2Deg;

            float deltaAngle = Mathf.DeltaAngle(mStartAngle, mEndAngle);
            // Rebasing on DeltaAngle makes the turn take the short way. From 350 to a heading of
            // 0, the end becomes 360, a 10-degree turn.
            mEndAngle = mStartAngle + deltaAngle;
            if (!Mathf.Approximately(deltaAngle, 0)) {
                mAngleRatio = 0;
                // AngleSpeed is in degrees per second before easing, so 90 over a 45-degree turn
                // finishes in half a second.
                mAngleSpeed = AngleSpeed / Mathf.Abs(deltaAngle);
            }
        }
    }

    private void advanceCurrentIndex() {
        if (_path._loop) {
            mCurrIndex = (mCurrIndex + 1) % _path.getPointsCount();
        }
        else if (mForward) {
            if (mCurrIndex + 1 >= _path.getPointsCount()) {
                mCurrIndex--;
                mForward = false;
            }
            else {
                mCurrIndex++;
            }
        }
        else {
            if (mCurrIndex - 1 < 0) {
                mCurrIndex++;
                mForward = true;
            }
            else {
                mCurrIndex--;
            }
        }
    }

    public override void fixedUpdate() {
        if (!mEnabled) {
            return;
        }
        switch (mFollowerState) {
            case FollowerState.Waiting:
                // Decrease time Left.
                mTimeLeft -= Time.deltaTime;
                // Start next movement, when the time is over.
                if (mTimeLeft <= 0f) {
                    advanceCurrentIndex();
                    // The new segment starts from the actual position, not the previous end point.
                    setCurrPath(transform.position, _path.getWorldPoint(mCurrIndex));
                }
                break;
            case FollowerState.Moving:
                updateMoving();
                break;
            default:
                break;
        }
    }

    void updateMoving() {
        mMoveRatio = Mathf.Min(1f, mMoveRatio + (mMoveSpeed * Time.deltaTime));
        float easingMoveRatio = mMoveEaseFunction(0, 1, mMoveRatio);
        // The position moves between the segment ends by the eased ratio. MovePosition moves the
        // rigidbody rather than setting the transform directly.
        Vector3 newPosition = mStartPoint + (mEndPoint - mStartPoint) * easingMoveRatio;
        mRigidbody.MovePosition(newPosition);

        if (_rotateToPath) {
            if (!Mathf.Approximately(transform.eulerAngles.z, mEndAngle)) {
                mAngleRatio = Mathf.Min(1f, mAngleRatio + mAngleSpeed * Time.deltaTime);
                easingMoveRatio = mAngleEaseFunction(0, 1, mAngleRatio);
                transform.eulerAngles = new Vector3(0, 0, mStartAngle + (mEndAngle - mStartAngle) * easingMoveRatio);
            }
        }

        if (mMoveRatio >= 1) {
            mTimeLeft = TimeBetweenNodes;
            mFollowerState = FollowerState.Waiting;
            // An end counts as reached at the last index when moving forward, or at index 0 when
            // moving back. The follower then stays disabled until startMoving or setPath.
            if (_stopOnPathReached && ((mForward && mCurrIndex >= _path.getPointsCount() - 1) || (!mForward && mCurrIndex <= 0))) {
                mEnabled = false;
                if (_onPathReachedTrigger != null) {
                    _onPathReachedTrigger.trigger();
                }
                if (onPathReached != null) {
                    onPathReached(this);
                }
            }
            else if (mTimeLeft <= 0f) {
                advanceCurrentIndex();
                setCurrPath(transform.position, _path.getWorldPoint(mCurrIndex));
            }
        }
    }

    public override bool shouldDestroy() {
        return false;
    }

    public void startMoving() {
        // Only the flag changes, so movement resumes mid-segment with its progress kept.
        mEnabled = true;
    }

    public void stopMoving() {
        mEnabled = false;
    }

    enum FollowerState {
        Waiting,
        Moving
    }
}
