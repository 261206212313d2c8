/*
 * Destroys any Bullet whose collider enters or stays inside this object's 2D trigger, on every
 * physics step.
 */
using UnityEngine;

public class BulletBlocker : MonoBehaviour
{
	void OnTriggerEnter2D( Collider2D collider )
	{
		onTriggerEnter(collider);
	}

	void OnTriggerStay2D( Collider2D collider )
	{
		onTriggerEnter(collider);
	}

	void onTriggerEnter(Collider2D collider)
	{
		var bullet = collider.GetComponent<Bullet>();
		if (bullet != null)
		{
			bullet.destroyBullet();
		}
	}
}
