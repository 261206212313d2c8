/*
 * Allows destruction only once every skeleton's track-0 entry is non-looping and has reached its
 * end time.
 */
using UnityEngine;
using Spine;

public class AnimationController : UpdatableObject 
{
	public SkeletonAnimation[] _animations;

	public override void fixedUpdate ()
	{
	}

	public override bool shouldDestroy ()
	{
		foreach (SkeletonAnimation anim in _animations)
		{
			var current = anim.state.GetCurrent(0);
			if (current.Loop || current.Time < current.EndTime)
			{
				return false;
			}
		}
		return true;
	}
}
