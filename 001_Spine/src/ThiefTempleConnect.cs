/*
 * A Spine character loops a knocking animation; when alarm is called, it flips horizontally, loops
 * an alarmed animation for _alarmedDuration seconds, and then fades out over _fadeOutTime. The
 * states advance only in frameUpdate, and shouldDestroy becomes true once the fade has finished.
 * An "attack" animation event shakes the camera.
 */
using UnityEngine;
using Spine;

public class ThiefTempleConnect : UpdatableObject
{
	private enum ThiefState
	{
		Knocking,
		Alarmed,
		Fading,
		Done
	}

	public SkeletonAnimation _skeletonAnimation;

	public string _knockingAnimation;
	public string _alarmedAnimation;

	public float _alarmedDuration;

	public float _fadeOutTime;

	public float _hitCameraShakeTime;
	public float _hitCameraShakeAmount;

	private ThiefState mThiefState;
	private float mTimeLeft;

	protected override void Start()
	{
		base.Start();
		
		mThiefState = ThiefState.Knocking;
		setAnimation(_knockingAnimation);
		_skeletonAnimation.state.Event += onAnimationEvent;
	}

	public void alarm()
	{
		setAnimation(_alarmedAnimation);
		mTimeLeft = _alarmedDuration;
		mThiefState = ThiefState.Alarmed;

		Vector3 scale = _skeletonAnimation.transform.localScale;
		// Negating the x scale mirrors the character, so a second call to alarm flips it back.
		scale.x = -scale.x;
		_skeletonAnimation.transform.localScale = scale;
	}

	private void setAnimation(string animation)
	{
		// Resetting to the setup pose and updating with zero time applies the new animation at
		// once, without bone poses left over from the previous one.
		_skeletonAnimation.state.SetAnimation(0, animation, true);
		_skeletonAnimation.skeleton.SetToSetupPose();
		_skeletonAnimation.Update(0);
	}

	void onAnimationEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
	{
		switch (e.Data.Name) {
		case "attack":
			GameController.getInstance()._gameCameraFollow.addCameraShake (_hitCameraShakeTime, Vector2.one * _hitCameraShakeAmount);
			break;
		}
	}

	public override void fixedUpdate()
	{
	}

	public override void frameUpdate()
	{
		switch (mThiefState) {
		case ThiefState.Knocking:
			break;
		case ThiefState.Alarmed:
			mTimeLeft -= Time.deltaTime;
			if(mTimeLeft <= 0)
			{
				mTimeLeft = _fadeOutTime;
				mThiefState = ThiefState.Fading;
			}
			break;
		case ThiefState.Fading:
			mTimeLeft -= Time.deltaTime;

			// Fade progress is one minus the remaining fraction, so alpha eases from 1 at the
			// start to 0 at the end; with half the time left, progress is 0.5.
			setAlpha(EaseUtils.easeInSine(1.0f, 0.0f, 1.0f - (Mathf.Clamp01(mTimeLeft / _fadeOutTime))));

			if(mTimeLeft <= 0)
			{
				mThiefState = ThiefState.Done;
			}
			break;
		case ThiefState.Done:
			break;
		}
	}

	private void setAlpha(float alpha)
	{
		_skeletonAnimation.setOverrideAlpha(alpha);
	}

	public override bool shouldDestroy()
	{
		return mThiefState == ThiefState.Done;
	}


}
