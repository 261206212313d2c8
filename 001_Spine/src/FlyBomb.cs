/*
 * A FlyAngle that explodes once: when it gets within _distanceToExplode of a target that isn't
 * rolling, when a scream reaches it, or when its dead animation plays. mExploded guards explode,
 * which spawns the explosion at the centre, sets its owner and kills the fly if it is still
 * living.
 */
using UnityEngine;

public class FlyBomb : FlyAngle
{
	public float _distanceToExplode;

	public GameObject _explosionPrefab;

	private bool mExploded;

	protected override void updateMovement(Vector3 target)
	{
		base.updateMovement(target);
		if (!(mTargetPlayer != null) || mTargetPlayer.isRolling())
		{
			return;
		}
		Vector2 center = getCenter();
		// Squared distances are compared; with _distanceToExplode 1.5 it explodes at squared
		// distance 2.25 or less.
		float sqrMagnitude = (center - (Vector2)mTargetPlayer.getCenterPos()).sqrMagnitude;
		if (!(sqrMagnitude > _distanceToExplode * _distanceToExplode))
		{
			explode();
		}
	}

	public override void onScreamReached(PlayerController sender)
	{
		if (!IgnorePlayerScream && mLifeState == LifeState.Living && mInitialized)
		{
			explode();
		}
	}

	protected override void playDeadAnimation()
	{
		base.playDeadAnimation();
		explode();
	}

	private void explode()
	{
		if (!mExploded)
		{
			mExploded = true;
			Vector3 center = getCenter();
			center.z = -1f;
			GameObject gameObject = Object.Instantiate(_explosionPrefab, center, Quaternion.identity) as GameObject;
			Explosion component = gameObject.GetComponent<Explosion>();
			component.Owner = base.gameObject;
			// Killed by damage it is already dying (die() led here): dying again would drop its coins twice.
			if (mLifeState == LifeState.Living) die();
		}
	}
}
