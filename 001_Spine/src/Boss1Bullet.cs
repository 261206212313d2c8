/*
 * A glowing bullet that, on top of the base impact handling, shakes the camera and starts a
 * matching vibration when it hits the ground, and spawns an explosion whenever it detonates.
 */
using UnityEngine;

public class Boss1Bullet : BulletGlow
{
	public float GroundHitCameraShakeTime;
	public float GroundHitCameraShakeAmount;

	public float GroundHitVibrationAmount;


	public GameObject _explosionPrefab;

	protected override void onGroundHit()
	{
		GameController game = GameController.getInstance ();

		game._gameCameraFollow.addCameraShake (GroundHitCameraShakeTime, new Vector2(
			GroundHitCameraShakeAmount, GroundHitCameraShakeAmount));
		VibrationManager.getInstance ().addVibration (VibrationManager.VibrationType.CameraShake, GroundHitVibrationAmount, GroundHitCameraShakeTime);
	}

	public override void detonate (Collision2D collision)
	{
		base.detonate (collision);
		GameObject expl = (GameObject)Instantiate(_explosionPrefab, transform.position, Quaternion.identity);
		Explosion explosion = expl.GetComponent<Explosion>();
		// The spawned explosion inherits this bullet's owner.
		explosion.Owner = mOwner;
	}
}
