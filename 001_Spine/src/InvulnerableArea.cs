/*
 * Acts as a damage receiver that cannot be hurt: bullet hits only play the invulnerable-hit sound
 * at the impact point. It ignores health, kills, screams, calls and modifiers, is never destroyed,
 * and blocks view.
 */
using UnityEngine;

public class InvulnerableArea : DamageReceiver {

	/// <summary>
	/// Marks itself initialized directly, without calling the base Start.
	/// </summary>
	protected override void Start() {
		mInitialized = true;
	}

	public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider) {
		AudioManager.playOneShot(EffectsPrefabsManager.getInstance().getInvulnerableHitSound(), (Vector2) bulletPosition, true);
	}

	/// <summary>
	/// Forwards to the position-based overload, so both hit paths play the same sound.
	/// </summary>
	public override void onBulletHit(Bullet bullet, Collider2D collider) {
		onBulletHit(bullet.Owner, bullet.transform.position, bullet.Damage, collider);
	}

	public override void onScreamReached(PlayerController sender) {
	}

	public override void onPlayerCallReached(PlayerController sender, bool shake) {
	}

	public override void onHealthGiven(int amount) {
	}
	
	public override void onHealthTaken(int amount) {
	}

	public override void kill(KillReason reason) {
	}

	public override bool canAttachModifier() {
		return false;
	}

	public override void onModifierAttached(Modifier modifier) {
	}

	public override void fixedUpdate() {
	}

	public override bool shouldDestroy () {
		return false;
	}

	public override bool blocksView () {
		return true;
	}

	public override bool isVulnerable () {
		return false;
	}
}
