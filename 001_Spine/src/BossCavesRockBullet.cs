/*
 * Defines a falling rock bullet. It starts kinematic, with its render object hidden and mActive
 * false. On destruction it shakes the game camera for _hitCameraShakeTime by _hitCameraShakeAmount
 * on both axes. It opts out of being destroyed with a scream.
 */
using UnityEngine;

public class BossCavesRockBullet : Bullet
{
	public GameObject _announcementParticles;
	public float _minTimeToAppear;
	public float _maxTimeToAppear;
	public float _hitCameraShakeTime;
	public float _hitCameraShakeAmount;
	
	protected override void Start()
	{
		base.Start();
		
		mRigidbody.isKinematic = true;
		
		_renderObject.SetActive(false);
		mActive = false;
	}
	
	public override void setVelocity(Vector2 velocity)
	{
		base.setVelocity(velocity);
		
	}
	
	protected override void setDestroyed()
	{
		base.setDestroyed();
		
		CameraFollow camFollow = GameController.getInstance()._gameCameraFollow;
		// Vector2.one times the amount gives the same shake strength on x and y.
		camFollow.addCameraShake(_hitCameraShakeTime, Vector2.one * _hitCameraShakeAmount);
	}
	
	public override bool willDestroyWithScream()
	{
		return false;
	}
}
