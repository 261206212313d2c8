/*
 * Lets a boss part take hits without being destroyed or accepting modifiers. It forwards every
 * bullet, scream, call, health and kill event to _boss, so the boss takes the effect. It also
 * exposes a shader ratio on its own render object.
 */
using UnityEngine;

public class BossMotherRollEye : DamageReceiver
{
	public GameObject _renderObject;
	public BossMotherRollBase _boss;
	
	public override bool shouldDestroy()
	{
		return false;
	}
	
	/// <summary>
	/// Left empty so this part keeps no per-frame behaviour of its own.
	/// </summary>
	public override void fixedUpdate()
	{}
	public override void attachModifier(Modifier modifier)
	{}
	public override void onModifierAttached(Modifier modifier)
	{}
	public override bool canAttachModifier()
	{
		return false;
	}
	
	public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider)
	{
		_boss.onBulletHit(bulletOwner, bulletPosition, damage, collider);
	}
	public override void onBulletHit(Bullet bullet, Collider2D collider) 
	{
		_boss.onBulletHit(bullet, collider);
	}
	
	public override void onScreamReached(PlayerController sender)
	{
		_boss.onScreamReached(sender);
	}
	public override void onPlayerCallReached(PlayerController sender, bool shake)
	{
		_boss.onPlayerCallReached(sender, shake);
	}
	
	public override void onHealthGiven(int amount) {_boss.onHealthGiven(amount);}
	public override void onHealthTaken(int amount) {_boss.onHealthTaken(amount);}
	
	/// <summary>
	/// Killing this part kills the boss, not just the eye.
	/// </summary>
	public override void kill(KillReason reason)
	{
		_boss.kill (reason);
	}
	
	public void updateOverrideRatio(float value)
	{
		// Renderer.material gives this renderer its own material instance, so the value changes
		// only this eye's look.
		_renderObject.GetComponent<Renderer>().material.SetFloat("_OverrideRatio", value);
	}
}
