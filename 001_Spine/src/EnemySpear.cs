/*
 * Controls a spear enemy that waits until a visible player lies within _maxFlyAngle of its current
 * facing, then launches in that direction under a capped force. When it hits ground it snaps to
 * the face of the struck tile and sits there for _waitAfterAttach before waiting again.
 * updateLiving runs the Waiting, Flying and Attaching cycle and sets rigidbody drag each frame.
 * Collisions arrive through onBodyCollisionEnter from a separate body object. startMovement and
 * stopMovement switch every attached rigidbody between dynamic and kinematic and snap child bodies
 * back to their local origin.
 */
using UnityEngine;

public class EnemySpear : EnemySprite
{
	public float _maxFlyAngle = 65f;
	public float _moveVelocity;
	public float _moveForce;
	public float _waitAfterAttach;

	public PlayerDetect _playerDetect;

	public Rigidbody2D[] _attachedRigidBodies;

	public GameObject _collisionBody;

	private SpearState mSpearState;
	private Vector2 mFlyDirection;
	private float mTimeLeft;

	protected override void Start()
	{
		base.Start();

		mSpearState = SpearState.Waiting;
	}

	protected override void updateLiving()
	{
		// High drag holds the spear in place in every state except Flying, which sets drag to
		// zero.
		float drag = 1000.0f;

		switch (mSpearState)
		{
		case SpearState.Waiting:
			{
				// The search is cast against the Ground and Player layers from the collision
				// body's centre, so ground between the spear and a player can hide that player.
				int mask = (1 << LayerMask.NameToLayer("Ground")) | (1 << LayerMask.NameToLayer("Player"));
				Vector3 center = _collisionBody.transform.TransformPoint(((CircleCollider2D)_collisionBody.GetComponent<Collider2D>()).offset);
				PlayerController player = _playerDetect.getClosestVisiblePlayer(center, mask);
				if (player != null)
				{
					flyTo(player);
				}
			}
			break;

		case SpearState.Flying:
			updateFlying();
			drag = 0.0f;
			break;

		case SpearState.Attaching:
			stopMovement();

			mTimeLeft -= Time.deltaTime;
			if (mTimeLeft <= 0f)
			{
				mSpearState = SpearState.Waiting;
			}
			break;
		}

		mRigidbody.drag = drag;
	}

	protected override Vector3 getCoinSpawnPosition()
	{
		return _collisionBody.transform.TransformPoint(_collisionBody.GetComponent<Collider2D>().offset);
	}

	private void flyTo(PlayerController player)
	{
		Vector2 dir = (player.getCenterPos() - transform.position).normalized; // Atan2(y / x)
		float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;

		// The spear launches only if the turn it needs is small. With facing 0 and _maxFlyAngle
		// 65, a player at 60 degrees triggers a launch; a player at 90 degrees does not, and the
		// spear keeps waiting.
		if (Mathf.Abs(Mathf.DeltaAngle(angle, transform.eulerAngles.z)) <= _maxFlyAngle)
		{
			mSpearState = SpearState.Flying;
			transform.eulerAngles = new Vector3(0f, 0f, angle);

			mFlyDirection = dir;
			startMovement();
		}
	}

	private void updateFlying()
	{
		Vector2 forceDir = mFlyDirection * _moveForce * mModifiersAttributes.speedMultiplier;
		mRigidbody.AddForce(forceDir);

		// Limit speed.
		float maxVelocity = _moveVelocity * mModifiersAttributes.speedMultiplier;
		Vector2 velocity = mRigidbody.velocity;
		if (velocity.sqrMagnitude > maxVelocity * maxVelocity)
		{
			mRigidbody.velocity = velocity.normalized * maxVelocity;
		}
	}

	public void onBodyCollisionEnter(Collision2D collision)
	{
		// Only a living, flying spear reacts; contacts while it is waiting or attached are
		// ignored.
		if (mLifeState != LifeState.Living || mSpearState != SpearState.Flying || collision.collider == null)
		{
			return;
		}

		if (collision.collider.gameObject.layer == LayerMask.NameToLayer("Ground"))
		{
			TileMapManager tileMapManager = TileMapManager.getInstance();
			EffectsPrefabsManager effectsManager = EffectsPrefabsManager.getInstance();

			tk2dTileMap tileMap = null;
			int tileX = 0;
			int tileY = 0;
			
			// Need to go inside the ground tile casuse of Unity Collision Point behaviour when colliding a lot.
			for (float t = 0f; t <= 1f; t += 0.01f)
			{
				// The contact point is sampled inward along the reversed normal in 0.01 steps, up
				// to one unit, and sampling stops at the first tile with a ground-layer id above
				// zero.
				tileMap = tileMapManager.getTileMapAt(collision.contacts[0].point - (collision.contacts[0].normal * t), out tileX, out tileY);
				if (tileMap != null && tileMap.GetTile(tileX, tileY, tileMapManager.getGroundLayerForTileMap(tileMap)) > 0)
				{
					break;
				}
			}

			// If no tile map was found, or the last tile sampled has a negative id, the spear dies
			// instead of attaching.
			if (tileMap == null || tileMap.GetTile(tileX, tileY, tileMapManager.getGroundLayerForTileMap(tileMap)) < 0)
			{
				die();
				return;
			}

			float closestangle = Mathf.Atan2(collision.contacts[0].normal.y, collision.contacts[0].normal.x) * Mathf.Rad2Deg; // Atan2 (y / x).
			// The contact normal is snapped to the nearest of 0, 90, 180 or 270 degrees. For
			// example, a normal at 80 degrees becomes 90, pointing up.
			closestangle = getClosestAngle(closestangle);

			float closestAngleRad = closestangle * Mathf.Deg2Rad;
			float cosAngle = Mathf.Cos(closestAngleRad);
			float sinAngle = Mathf.Sin(closestAngleRad);

			// The tile one step along the snapped normal must be empty (a negative id). If it
			// isn't, the struck face lies against other ground and the spear dies.
			int tileNormalId = tileMapManager.getTile(tileMap, tileX + Mathf.RoundToInt(cosAngle), tileY + Mathf.RoundToInt(sinAngle));
			if (tileNormalId >= 0)
			{
				// We are not tangent at this point.
				die();
				return;
			}

			// Update position and guard spear.
			transform.eulerAngles = new Vector3(0f, 0f, closestangle);

			Vector3 tilePos = tileMap.GetTilePosition(tileX, tileY);
			// The spear is placed at the tile centre plus half a tile along the normal, which puts
			// it on the struck face. At 90 degrees, cos is 0 and sin is 1, so it sits on the top
			// edge.
			tilePos += (Vector3)(tileMap.data.tileSize * 0.5f); // Move to the middle of the tile.
			tilePos.x += cosAngle * tileMap.data.tileSize.x * 0.5f;
			tilePos.y += sinAngle * tileMap.data.tileSize.y * 0.5f;
			tilePos.z = transform.position.z;
			transform.position = tilePos;

			stopMovement();
			mSpearState = SpearState.Attaching;
			mTimeLeft = _waitAfterAttach;

			// Put stone.
			GameObject go = (GameObject)Instantiate(effectsManager.getTilePrefabForAngle(closestangle));
			tilePos = transform.position;
			tilePos.z = -1.5f;
			go.transform.position = tilePos;
		}
	}

	/// <summary>
	/// Returns the entry with the smallest wrapped angular distance. On an exact tie, such as 45,
	/// the earlier entry wins, which here is 0.
	/// </summary>
	private float getClosestAngle(float angle)
	{
		float[] possible = { 0f, 90f, 180f, 270f };
		
		int closest = -1;
		float closestDist = float.MaxValue;
		for (int i = 0, iend = possible.Length; i < iend; i++)
		{
			float dist = Mathf.Abs(Mathf.DeltaAngle(possible[i], angle));
			if (dist < closestDist)
			{
				closestDist = dist;
				closest = i;
			}
		}

		return possible[closest];
	}

	private void startMovement()
	{
		foreach (Rigidbody2D r2d in _attachedRigidBodies)
		{
			if (r2d != mRigidbody)
			{
				// Child bodies are reset to their local origin and rotation so the parts stay
				// aligned with the root while physics is switched.
				r2d.transform.localPosition = Vector3.zero;
				r2d.transform.localRotation = Quaternion.identity;
			}
			r2d.isKinematic = false;
		}
	}

	private void stopMovement()
	{
		foreach (Rigidbody2D r2d in _attachedRigidBodies)
		{
			if (r2d != mRigidbody)
			{
				r2d.transform.localPosition = Vector3.zero;
				r2d.transform.localRotation = Quaternion.identity;
			}
			
			r2d.velocity = Vector2.zero;
			r2d.isKinematic = true;
		}
	}
	
	private enum SpearState
	{
		Waiting = 0,
		Flying,
		Attaching
	}
}
