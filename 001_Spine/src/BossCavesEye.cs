/*
 * Plays open and close animations for the boss's eye on its own Spine track. Openness is tracked
 * from animation events rather than from which animation was requested. mEyeOpen becomes true only
 * when an "eye_open" event fires on that track and false on "eye_closed". BossCaves reads
 * isEyeOpen to decide whether damage and bullet hits count.
 */
using System;
using Spine;
using UnityEngine;

public class BossCavesEye : MonoBehaviour
{
	private enum AnimationType
	{
		Open_Eye,
		Close_Eye
	}
	
	public SkeletonAnimation _skeletonAnimation;
	public int _animationTrackIndex = 1;
	
	private Spine.Animation[] mAnimations;
	
	private bool mEyeOpen;
	
	private void Start()
	{
		string[] animationNames = Enum.GetNames(typeof(AnimationType));
		for (int i = animationNames.Length - 1; i >= 0; i--)
			animationNames[i] = animationNames[i].ToLower();
		
		// mAnimations is filled in enum order from the lowercased names, so Open_Eye (0) looks up
		// "open_eye".
		SpineUtils.fillAnimations(animationNames, ref mAnimations, _skeletonAnimation.state.Data.SkeletonData);
		_skeletonAnimation.state.Event += onAnimationEvent;
	}
	
	private void onAnimationEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
	{
		// Events from other tracks of the same skeleton are ignored.
		if (trackIndex != _animationTrackIndex)
			return;
		
		switch (e.String)
		{
			case "eye_open":
				mEyeOpen = true;
				break;
			
			case "eye_closed":
				mEyeOpen = false;
				break;
		}
	}
	
	private void setAnimation(AnimationType animation)
	{
		Spine.Animation anim = mAnimations[(int)animation];
		Spine.TrackEntry currentEntry = _skeletonAnimation.state.GetCurrent(_animationTrackIndex);
		Spine.Animation currentAnimation = (currentEntry != null) ? currentEntry.Animation : null;
		
		// Requesting the animation already on the track does nothing, so calling openEye
		// repeatedly does not restart it. Otherwise the animation is set without looping, and
		// Update(0f) applies it at once without advancing time.
		if (currentAnimation == null || (currentAnimation != anim))
		{
			_skeletonAnimation.state.SetAnimation(_animationTrackIndex, anim, false);
			_skeletonAnimation.Update(0f);
		}
	}
	
	public void closeEye()
	{
		setAnimation(AnimationType.Close_Eye);
	}
	
	public void openEye()
	{
		setAnimation(AnimationType.Open_Eye);
	}
	
	public bool isEyeOpen()
	{
		return mEyeOpen;
	}
}
