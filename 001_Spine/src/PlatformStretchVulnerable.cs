/*
 * Passes hits on the heart area to its owning PlatformStretch and ignores screams, calls, healing
 * and modifiers. A bullet hit becomes a direction from the hit circle collider's center to the
 * bullet, which the owner uses to orient hit particles. Health loss and kill requests go straight
 * to the owner.
 */
using UnityEngine;

public class PlatformStretchVulnerable : DamageReceiver
{
	public PlatformStretch _owner;
	
	protected override void Start()
	{
		// Marks itself initialized without running the base Start.
		mInitialized = true;
	}
	
	public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider)
	{
		onBulletHit(bulletPosition, damage, collider);
	}
	
	public override void onBulletHit(Bullet bullet, Collider2D collider)
	{
		onBulletHit(bullet.transform.position, bullet.Damage, collider);
	}
	
	private void onBulletHit(Vector3 bulletPosition, int damage, Collider2D collider)
	{
		// The hit collider must be a CircleCollider2D, or this cast throws.
		CircleCollider2D circle = (CircleCollider2D)collider;
		Vector2 circlePos = circle.transform.TransformPoint(circle.offset);
		
		Vector2 dir = ((Vector2)bulletPosition - circlePos).normalized;
		
		_owner.onBulletHitVulnerable(bulletPosition, damage, dir);
	}
	
	public override void onScreamReached(PlayerController sender)
	{
	}
	
	public override void onPlayerCallReached(PlayerController sender, bool shake) 
	{
	}
	
	public override void onHealthGiven(int amount)
	{
	}
	
	public override void onHealthTaken(int amount)
	{
		_owner.onHealthTakenVulnerable(amount);
	}
	
	public override void kill (KillReason reason)
	{
		_owner.kill(reason);
	}

	public override bool canAttachModifier ()
	{
		return false;
	}

	public override void onModifierAttached (Modifier modifier)
	{
	}
	
	public override void fixedUpdate()
	{
	}

	public override bool shouldDestroy()
	{
		return false;
	}
}
