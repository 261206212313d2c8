/*
 * A glowing bullet that never bounces, spins its render object against its horizontal travel, and
 * may spawn an owned explosion on detonation.
 */
using UnityEngine;

public class BulletExplode : BulletGlow
{
	public GameObject _explosionPrefab;

	public bool ExplodeOnImpact = true;

	public float RotationSpeed = 100;

	/// <summary>
	/// Left empty, so bounceable contacts neither redirect the bullet nor play bounce effects.
	/// </summary>
	protected override void bounceBullet (Collision2D collision)
	{
	}

	public override void detonate (Collision2D collision)
	{
		base.detonate (collision);

		if(mDestroyed)
		{
			// Impact explosions can be switched off, but a detonation without a collision always
			// explodes.
			if( ExplodeOnImpact || collision == null )
			{
				GameObject expl = (GameObject)Instantiate(_explosionPrefab, transform.position, Quaternion.identity);
				Explosion explosion = expl.GetComponent<Explosion>();
				explosion.Owner = mOwner;
			}
		}
	}

	public override void update()
	{
		base.update ();

		if(!mActive || mDestroyed) return;
		
		Vector3 rotation = _renderObject.transform.eulerAngles;
		// Moving right lowers z, and moving left raises it.
		rotation.z += -Mathf.Sign(mRigidbody.velocity.x) * RotationSpeed * Time.deltaTime;
		_renderObject.transform.eulerAngles = rotation;
	}

}
