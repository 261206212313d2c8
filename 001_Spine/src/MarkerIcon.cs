/*
 * Animates a map icon in a loop: it rises, falls back, squashes wide and flat, springs back
 * elastically, and starts rising again partway through that spring. Position and scale each follow
 * their own small state machine, and these hand control to each other. The shadow shrinks as the
 * icon lifts. Start picks a random direction and progress so that several icons do not bounce in
 * step.
 */
using UnityEngine;

public class MarkerIcon : MonoBehaviour {
	enum MoveMotionType {
		GoingUp,
		GoingDown,
		Wait
	}
	enum ScaleMotionType {
		ScalingDown,
		ScalingUp,
		Wait
	}

	public GameObject _marker;
	public GameObject _shadow;

	public float VerticalDistance = 0.2f;
	public float MoveUpVelocity = 3f;
	public float MoveDownVelocity = 2f;
	public float MinScaleY = 0.6f;
	public float MaxScaleX = 1.7f;
	public float ScaleDownVelocity = 10f;
	public float ScaleUpVelocity = 8f;
	public float MoveUpScaleDownRatio = 0.5f;
	public float ShadowScaleRatio = 0.4f;

	private MoveMotionType mMoveMotionType;
	private ScaleMotionType mScaleMotionType;
	private float mBaseY;
	private float mMoveRatio, mScaleRatio;

	void Start() {
		mBaseY = _marker.transform.localPosition.y;
		// Random.Range with ints excludes the upper bound, so this picks GoingUp or GoingDown,
		// never Wait.
		mMoveMotionType = (MoveMotionType)Random.Range(0, 2);
		mMoveRatio = Random.Range(0f, 1f);
		mScaleMotionType = ScaleMotionType.Wait;
		mScaleRatio = 0;
	}

	void Update() {
		switch (mMoveMotionType) {
		case MoveMotionType.GoingUp:
			mMoveRatio = Mathf.Clamp01(mMoveRatio + MoveUpVelocity * tk2dUITime.deltaTime);
			Vector3 vecUp = _marker.transform.localPosition;
			// Rising and falling share one ratio and one curve, so the fall retraces the rise at
			// MoveDownVelocity.
			vecUp.y = EaseUtils.easeOutSine(mBaseY, mBaseY + VerticalDistance, mMoveRatio);
			_marker.transform.localPosition = vecUp;
			if (mMoveRatio >= 1f) {
				mMoveMotionType = MoveMotionType.GoingDown;
			}
			break;

		case MoveMotionType.GoingDown:
			mMoveRatio = Mathf.Clamp01(mMoveRatio - MoveDownVelocity * tk2dUITime.deltaTime);
			Vector3 vecDown = _marker.transform.localPosition;
			vecDown.y = EaseUtils.easeOutSine(mBaseY, mBaseY + VerticalDistance, mMoveRatio);
			_marker.transform.localPosition = vecDown;
			if (mMoveRatio <= 0f) {
				mMoveMotionType = MoveMotionType.Wait;
				// Landing hands control to the squash; movement waits until the spring back
				// restarts it.
				mScaleMotionType = ScaleMotionType.ScalingDown;
			}
			break;

		case MoveMotionType.Wait:
			break;
		}

		switch (mScaleMotionType) {
		case ScaleMotionType.ScalingDown:
			// At ScaleDownVelocity 10 the squash lasts about 0.1 seconds of UI time.
			mScaleRatio = Mathf.Clamp01(mScaleRatio + ScaleDownVelocity * tk2dUITime.deltaTime);
			Vector3 scaleDown = _marker.transform.localScale;
			scaleDown.x = EaseUtils.easeOutExpo(1f, MaxScaleX, mScaleRatio);
			scaleDown.y = EaseUtils.easeOutExpo(1f, MinScaleY, mScaleRatio);
			_marker.transform.localScale = scaleDown;
			if (mScaleRatio >= 1f) {
				mScaleMotionType = ScaleMotionType.ScalingUp;
				mScaleRatio = 0f;
			}
			break;
			
		case ScaleMotionType.ScalingUp:
			mScaleRatio = Mathf.Clamp01(mScaleRatio + ScaleUpVelocity * tk2dUITime.deltaTime);
			Vector3 scaleUp = _marker.transform.localScale;
			scaleUp.x = EaseUtils.easeOutElastic(MaxScaleX, 1f, mScaleRatio);
			scaleUp.y = EaseUtils.easeOutElastic(MinScaleY, 1f, mScaleRatio);
			_marker.transform.localScale = scaleUp;
			// The next rise starts once the spring back is half done at the default ratio, so
			// bouncing and springing overlap.
			if (mScaleRatio >= MoveUpScaleDownRatio && mMoveMotionType == MoveMotionType.Wait) {
				mMoveMotionType = MoveMotionType.GoingUp;
			}
			if (mScaleRatio >= 1f) {
				mScaleMotionType = ScaleMotionType.Wait;
				mScaleRatio = 0f;
			}
			break;
			
		case ScaleMotionType.Wait:
			break;
		}

		updateShadow();
	}

	void updateShadow() {
		Vector3 vec = _shadow.transform.localScale;
		// Width shrinks with height: at full VerticalDistance with ratio 0.4 the shadow is 1 - 0.4
		// = 0.6 wide.
		vec.x = 1f - Mathf.Abs(_marker.transform.localPosition.y - mBaseY) / VerticalDistance * ShadowScaleRatio;
		_shadow.transform.localScale = vec;
	}
}
