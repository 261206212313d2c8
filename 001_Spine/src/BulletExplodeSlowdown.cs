/*
 * A timed exploding bullet whose target speed eases out from the launch velocity to zero over
 * BulletTime.
 */
using UnityEngine;

public class BulletExplodeSlowdown : BulletExplodeTimed
{
	public override void update ()
	{
		base.update ();

		if(!mActive || mDestroyed) return;

		float timeRatio = Mathf.Clamp01(mTime / BulletTime);
		mTargetVelocity = EaseUtils.easeOutSine(1.0f, 0.0f, timeRatio) * mInitialVelocity;
	}

}
