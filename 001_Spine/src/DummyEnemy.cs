/*
 * Enemy subclass that ignores damage and health changes and instead fires optional script triggers
 * when a bullet hits it, when a scream reaches it, and on each living update while a visible
 * player is detected. Calling kill marks it dead and ready for destruction at once.
 */
using UnityEngine;

public class DummyEnemy : Enemy
{
	public PlayerDetect _playerDetect;
	
	public ScriptTrigger _onBulletHitTrigger;
	
	public ScriptTrigger _onScreamReachedTrigger;
	
	public ScriptTrigger _onPlayerDetectedTrigger;
	
	public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider)
	{
		if(_onBulletHitTrigger != null)
		{
			_onBulletHitTrigger.trigger();
		}
	}
	
	public override void onScreamReached (PlayerController sender)
	{		
		if(_onScreamReachedTrigger != null)
		{
			_onScreamReachedTrigger.trigger();
		}
	}
	
	public override void onHealthGiven (int amount)
	{
	}
	
	public override void onHealthTaken (int amount)
	{
	}
	
	public override void kill(KillReason reason)
	{
		mLifeState = LifeState.Dead;
		mShouldDestroy = true;
	}
	
	protected override void playDeadAnimation()
	{
	}
	
	protected override void updateLiving()
	{
		if(_onPlayerDetectedTrigger != null && getClosestPlayer() != null)
		{
			_onPlayerDetectedTrigger.trigger();
		}
	}
	
	private PlayerController getClosestPlayer()
	{
		// The visibility query gets a mask of both the Ground and Player layers.
		int layerMask = 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("Player");
		return _playerDetect.getClosestVisiblePlayer(getCenter(), layerMask);
	}
}
