/*
 * Drives an enemy whose visuals come from a Spine skeleton on the render object. Start finds the
 * SkeletonAnimation, hooks its world-update and track-complete callbacks, resolves the configured
 * animation names into mAnimations and applies AnimationVelocityScale as the time scale.
 * Subclasses choose animations by integer index through setAnimation, which plays everything on
 * track 0, and they override the loop rule and the completion hook. Each skeleton update tints the
 * skeleton with the current modifier colour.
 */
using UnityEngine;
using System;

using Spine;

public class EnemySkeleton : Enemy
{
	public string[] _animationNames;
	public float AnimationVelocityScale = 1.0f;

	protected Spine.Animation[] mAnimations;
	protected SkeletonAnimation mSkeletonAnimation;

	protected override void Start()
	{
		base.Start();
		mSkeletonAnimation = _renderObject.GetComponent<SkeletonAnimation>();
		
		// Events and overrides.
		mSkeletonAnimation.UpdateWorld += onUpdateSkeleton;
		mSkeletonAnimation.state.Complete += onAnimationComplete;

		// mAnimations is filled in the same order as _animationNames, so the integer indices
		// passed to setAnimation and isPlayingAnimation are positions in that array.
		SpineUtils.fillAnimations(_animationNames, ref mAnimations, mSkeletonAnimation.state.Data.SkeletonData);

		mSkeletonAnimation.state.TimeScale = AnimationVelocityScale;
	}

	protected virtual void setAnimation(int animation)
	{
		bool isLoopable = isLoopableAnimation(animation);
		Spine.Animation anim = mAnimations[animation];
		TrackEntry currentAnim = mSkeletonAnimation.state.GetCurrent(0);
		Spine.Animation animToSet = currentAnim != null ? currentAnim.Animation : null;

		// A loopable animation that is already playing on track 0 keeps running, so repeated calls
		// don't restart it; a non-loopable animation is restarted on every call.
		if (!isLoopable || animToSet == null || animToSet != anim)
		{
			mSkeletonAnimation.state.SetAnimation(0, anim, isLoopable);
			// Resetting to the setup pose clears bone and slot values left by the previous
			// animation before the new one is applied.
			mSkeletonAnimation.skeleton.SetToSetupPose();

			// Force random animation start.
			float randomTime = isLoopable ? UnityEngine.Random.Range(0.0f, anim.Duration) : 0.0f;
			// Advancing loopable clips by a random time within their duration keeps enemies that
			// share an animation out of step; non-loopable clips advance by 0.
			mSkeletonAnimation.Update(randomTime);
		}
	}

	protected virtual bool isPlayingAnimation(int animation)
	{
		TrackEntry currentAnim = mSkeletonAnimation.state.GetCurrent(0);
		if (currentAnim == null)
		{
			return false;
		}

		Spine.Animation anim = mAnimations[animation];
		return currentAnim.Animation == anim;
	}

	protected virtual bool isLoopableAnimation(int animation)
	{
		return true;
	}

	protected virtual void onUpdateSkeleton(SkeletonRenderer skeletonRenderer)
	{
		// This runs on every world update of the skeleton, so the modifier colour is reapplied
		// each frame.
		mSkeletonAnimation.skeleton.R = mModifiersAttributes.receiverColor.r;
		mSkeletonAnimation.skeleton.G = mModifiersAttributes.receiverColor.g;
		mSkeletonAnimation.skeleton.B = mModifiersAttributes.receiverColor.b;
		mSkeletonAnimation.skeleton.A = mModifiersAttributes.receiverColor.a;
	}

	protected virtual void onAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
	{

	}

	protected override void updateOverrideRatio(float value)
	{
		mSkeletonAnimation.setOverrideRatio(value);
	}
}
