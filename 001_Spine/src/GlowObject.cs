/*
 * Pulses a TexturedMesh's alpha between 1 and 0 repeatedly. Update runs a three-state loop. Each
 * fade adds speed times frame time to a 0-to-1 progress and eases alpha through it. On reaching 1,
 * a delay counts down before the opposite fade starts from zero progress. Every alpha change is
 * written back to the mesh and the mesh is rebuilt.
 */
using UnityEngine;

[RequireComponent(typeof(TexturedMesh))]
public class GlowObject : MonoBehaviour {
	public EaseUtils.EaseType _easeInType = EaseUtils.EaseType.Sine;
	public EaseUtils.EaseType _easeOutType = EaseUtils.EaseType.Sine;
	public float _fadeInSpeed = 2.0f;
	public float _fadeOutSpeed = 2.0f;
	public float _delayBetweenFades = 0.1f;

	private enum GlowState {
		FadeIn,
		FadeOut,
		Delay,
	}
	
	private TexturedMesh mMesh;
	private EaseUtils.EaseFunction mEaseInFunction;
	private EaseUtils.EaseFunction mEaseOutFunction;
	private float mRatio;
	private float mTimeLeft;
	private GlowState mGlowState;
	private GlowState mNextState;

	void Awake () {
		mMesh = GetComponent<TexturedMesh>();
		// Progress starts at the mesh's current alpha, so an alpha of 0.25 begins the first
		// fade-out a quarter of the way through.
		mRatio = mMesh._meshColor.a;
		mEaseInFunction = EaseUtils.getEaseFunction(_easeInType);
		mEaseOutFunction = EaseUtils.getEaseFunction(_easeOutType);
		mGlowState = GlowState.FadeOut;
	}

	void Update () {
		switch (mGlowState) {
		case GlowState.FadeIn:
			mRatio += _fadeInSpeed * Time.deltaTime;
			// The eased input is clamped at 1 because progress can overshoot on the last frame of
			// a fade.
			setAlpha(mEaseInFunction(0f, 1f, Mathf.Min(mRatio, 1f)));
			if (mRatio >= 1f) {
				mGlowState = GlowState.Delay;
				mNextState = GlowState.FadeOut;
				mTimeLeft = _delayBetweenFades;
			}
			break;
		case GlowState.FadeOut:
			mRatio += _fadeOutSpeed * Time.deltaTime;
			setAlpha(mEaseOutFunction(1f, 0f, Mathf.Min(mRatio, 1f)));
			if (mRatio >= 1f) {
				mGlowState = GlowState.Delay;
				mNextState = GlowState.FadeIn;
				mTimeLeft = _delayBetweenFades;
			}
			break;
		case GlowState.Delay:
			mTimeLeft -= Time.deltaTime;
			if (mTimeLeft <= 0) {
				mGlowState = mNextState;
				mRatio = 0;
			}
			break;
		}
	}

	private void setAlpha(float alpha) {
		var col = mMesh._meshColor;
		col.a = alpha;
		mMesh._meshColor = col;
		mMesh.updateMesh();
	}
}
