/*
 * An exploding bullet that counts down BulletTime during its updates and detonates without a
 * collision when the countdown runs out.
 */
using UnityEngine;

public class BulletExplodeTimed : BulletExplode
{
	public float BulletTime;
	protected float mBulletTimeLeft;

	protected override void Awake ()
	{
		base.Awake ();
		mBulletTimeLeft = BulletTime;
	}

	public override void update()
	{
		base.update ();

		if(!mActive || mDestroyed) return;

		mBulletTimeLeft -= Time.deltaTime;

		if(mBulletTimeLeft <= 0)
		{
			detonate(null);
		}
	}
}
