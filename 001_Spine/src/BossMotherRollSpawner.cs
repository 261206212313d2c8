/*
 * Plays Idle, Puke and Dead on a Spine skeleton. Start builds the animation table from the enum
 * names, and spawn plays Puke and places particles. When Puke completes, the handler returns to a
 * looping Idle, while die and setDead switch to Dead. setDead may run before Start, and Start
 * replays it.
 */
using System;
using UnityEngine;
using Spine;
using Animation = Spine.Animation;
using AnimationState = Spine.AnimationState;

public class BossMotherRollSpawner : MonoBehaviour
{
	public SkeletonAnimation _skeletonAnimation;
	public GameObject _spawnParticles;
	
	private Animation[] mAnimations;
	private AnimationType mCurrAnimation;
	
	private bool mInitialized;
	private bool mBossDied;
	
	private void Start()
	{
		// Enum names come back in value order, so (int)animation indexes the matching lowercase
		// skeleton animation.
		string[] animEnums = Enum.GetNames(typeof(AnimationType));
		for (int i = animEnums.Length - 1; i >= 0; --i)
		{
			animEnums[i] = animEnums[i].ToLower();	// convert to runtime names - lowercase
		}
		SpineUtils.fillAnimations(animEnums, ref mAnimations, _skeletonAnimation.state.Data.SkeletonData);
		
		_skeletonAnimation.state.Complete += onAnimationComplete;
		setAnimation(AnimationType.Idle);

		mInitialized = true;

		if (mBossDied)
		{
			setDead();
		}
	}
	
	private void setAnimation(AnimationType animation)
	{
		mCurrAnimation = animation;
		
		// A looping Idle that is already playing is not restarted. Non-looped animations always
		// restart, so calling spawn twice replays Puke from its start.
		bool isLooped = animation == AnimationType.Idle;
		Animation nextAnim = mAnimations[(int)animation];
		TrackEntry curAnim = _skeletonAnimation.state.GetCurrent(0);
		Animation currAnim = curAnim != null ? curAnim.Animation : null;
		if (!isLooped || currAnim == null || currAnim != nextAnim)
		{
			SpineUtils.setAnimation(_skeletonAnimation, 0, nextAnim, isLooped);	
		}
	}

	private void onAnimationComplete(AnimationState state, int trackIndex, int loopCount)
	{
		// Complete also fires on each Idle loop, which is ignored, and Dead stays on its last
		// pose.
		switch (mCurrAnimation)
		{
		case AnimationType.Idle:
			break;
		case AnimationType.Puke:
			setAnimation(AnimationType.Idle);
			break;
		case AnimationType.Dead:
			break;
		}
	}

	public void spawn()
	{
		setAnimation(AnimationType.Puke);
		
		GameObject spawn = Instantiate(_spawnParticles) as GameObject;
		Vector3 pos = transform.position;
		pos.z += 0.1f;
		spawn.transform.position = pos;
	}

	public void die()
	{
		setAnimation(AnimationType.Dead);
	}
	
	public void setDead()
	{
		// Before Start, mAnimations is not yet filled, so the Dead animation is deferred until
		// Start.
		if (mInitialized)
		{
			setAnimation(AnimationType.Dead);
		}
		
		// applied again on start if not yet initialized
		mBossDied = true;
	}
	
	private enum AnimationType
	{
		Idle,
		Puke,
		Dead
	}
}
