/*
 * A glowing bullet that, after a delay or optionally on collision or destruction, stops in place,
 * hides itself and restarts a set of BulletWave emitters that fire copies of a bullet prefab from
 * its position. A small state machine tracks this: it waits for fragmentation, stays exploding
 * while any wave is still running, and becomes done once every wave has finished. isDestroyed
 * reports true only in the final state, so the bullet counts as alive while its waves fire.
 */
using UnityEngine;

public class BulletFragmentWave : BulletGlow
{
	public Vector2 _fireDirection = new Vector2(0, -1);
	public float _timeForFragmentation;
	public GameObject _explosionParticles;
	public BulletWave[] _bulletWave;
	public GameObject _bulletPrefab;
	public bool _fragmentOnCollision;
	public bool _fragmentOnDestruction;
	private FragmentState mFragmentState;
	private float mFragTimeLeft;

	private enum FragmentState
	{
		DelayBeforeFragmentation,
		Exploding,
		Done
	}

	protected override void Awake()
	{
		base.Awake ();
		mFragTimeLeft = _timeForFragmentation;
	}

	public override void update()
	{
		// The base update stops once the bullet is destroyed, but this state machine keeps running
		// so the waves are still monitored after detonation.
		base.update ();

		switch(mFragmentState)
		{
		case FragmentState.DelayBeforeFragmentation:
			mFragTimeLeft -= Time.deltaTime;

			if(mFragTimeLeft <= 0)
			{
				fragment();
			}
			break;
		case FragmentState.Exploding:
		{
			bool done = true;
			foreach(BulletWave bw in _bulletWave)
			{
				if( !bw.hasFinished() )
				{
					done = false;
					break;
				}
			}
			if(done)
			{
				mFragmentState = FragmentState.Done;
			}
		}
			break;
		case FragmentState.Done:
			break;
		}
	}

	public override void destroyBullet ()
	{
		base.destroyBullet ();

		switch(mFragmentState)
		{
		case FragmentState.DelayBeforeFragmentation:
			if(_fragmentOnDestruction)
			{
				fragment ();
			}
			else
			{
				mFragmentState = FragmentState.Done;
			}
			break;
		case FragmentState.Exploding:
		case FragmentState.Done:
			break;
		}
	}

	
	public override void detonate (Collision2D collision)
	{
		base.detonate (collision);

		switch(mFragmentState)
		{
		case FragmentState.DelayBeforeFragmentation:
			// Without fragmentation, the bullet goes straight to Done.
			if(_fragmentOnCollision)
			{
				fragment ();
			}
			else
			{
				mFragmentState = FragmentState.Done;
			}
			break;
		case FragmentState.Exploding:
		case FragmentState.Done:
			break;
		}
	}
	
	public override bool isDestroyed ()
	{
		return mFragmentState == FragmentState.Done;
	}

	protected virtual void fragment()
	{
		mFragmentState = FragmentState.Exploding;
		// Removing the collider, heavy drag and zero gravity keep the spent bullet still at the
		// fragmentation point.
		Collider2D col = GetComponent<Collider2D>();
		if(col != null)
		{
			Destroy(col);
		}

		mRigidbody.drag = 1000;
		mRigidbody.gravityScale = 0;

		_renderObject.SetActive (false);

		foreach(BulletWave bw in _bulletWave)
		{
			bw.setMainDirection(_fireDirection);
			// Waves fire along _fireDirection from one unit lower in z than the bullet, with the
			// prefab's damage.
			bw.setFirePos(transform.position + new Vector3(0, 0, -1));
			bw._bulletOwner = mOwner;
			bw._bulletPrefab = _bulletPrefab;
			bw._bulletDamage = Mathf.FloorToInt(_bulletPrefab.GetComponent<Bullet>().Damage);
			bw.restart();
		}

		Instantiate(_explosionParticles, transform.position + new Vector3(0, 0, 0.1f), Quaternion.identity);
	}
}
