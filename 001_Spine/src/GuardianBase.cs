/*
 * Base for guardians that fade in and out. startFade records source and target alpha and a
 * duration, and updateAlpha eases between them as the subclass counts mTimeLeft down. setAlpha
 * stores the value, applies it to the skeleton and calls onAlphaChange.
 */
using UnityEngine;

public abstract class GuardianBase : EnemySkeleton
{
	protected float				mTotalTime;
	protected float				mTimeLeft;

	protected float				mSrcAlpha;
	protected float				mDstAlpha;

	protected float				mCurrAlpha;

	protected override void Start()
	{
		_animationNames = System.Enum.GetNames(typeof(AnimationType));
		for(int i = _animationNames.Length - 1; i >= 0; i--) {
			_animationNames[i] = _animationNames[i].ToLower();
		}

		base.Start();
	}

	protected virtual void updateAlpha()
	{
		float perc = 1 - Mathf.Clamp01(mTimeLeft / mTotalTime);
		setAlpha(EaseUtils.easeInOutQuart(mSrcAlpha, mDstAlpha, perc));
	}

	public virtual void setAlpha(float alpha)
	{
		mCurrAlpha = alpha;
		mSkeletonAnimation.skeleton.A = alpha;
		onAlphaChange();
	}

	protected abstract void onAlphaChange();

	public virtual void startFade(float alpha, float speed)
	{
		mSrcAlpha = mCurrAlpha;
		mDstAlpha = alpha;
		// Duration is distance over speed: 0 to 1 at speed 2 lasts 0.5 seconds.
		mTotalTime = mTimeLeft = Mathf.Abs(mDstAlpha - mSrcAlpha) / speed;
	}

	protected override bool isLoopableAnimation(int animation)
	{
		switch((AnimationType)animation) {
		case AnimationType.Idle: return true;
		}
		return false;
	}

	protected override void onUpdateSkeleton(SkeletonRenderer skeletonRenderer)
	{
		// Reapplied on every skeleton update, so the receiver tint sets only RGB and alpha always
		// comes from mCurrAlpha.
		mSkeletonAnimation.skeleton.R = mModifiersAttributes.receiverColor.r;
		mSkeletonAnimation.skeleton.G = mModifiersAttributes.receiverColor.g;
		mSkeletonAnimation.skeleton.B = mModifiersAttributes.receiverColor.b;
		mSkeletonAnimation.skeleton.A = mCurrAlpha;
	}

	public override bool isAirborne()
	{
		return true;
	}

	protected enum AnimationType
	{
		Idle,
		Fade_in,
		Death,
	}
}
