/*
 * A glowing bullet whose render object turns each update to face its current rigidbody velocity.
 */
using UnityEngine;

public class BulletDirectioned : BulletGlow
{
	public override void update()
	{
		base.update ();

		if(!mActive || mDestroyed) return;

		Vector2 velocity = mRigidbody.velocity;
		float angle = Mathf.Atan2 (velocity.y, velocity.x) * Mathf.Rad2Deg;

		_renderObject.transform.eulerAngles = new Vector3 (0, 0, angle);
	}
}
