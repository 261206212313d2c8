/*
 * A DamageReceiver on a player's collider that forwards every bullet hit, scream, player call,
 * health change, kill and modifier call it receives to its owning PlayerController. Damage landing
 * on this collider is therefore handled by the player itself. Its own fixedUpdate does nothing.
 */
using UnityEngine;

public class PlayerCollider : DamageReceiver {
    public PlayerController _owner;

    protected override void Start() {
        // Marks itself initialized directly instead of calling the base Start.
        mInitialized = true;
    }

    public override void fixedUpdate() {
    }

    public override bool shouldDestroy() {
        return false;
    }

    public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider) {
        _owner.onBulletHit(bulletOwner, bulletPosition, damage, collider);
    }

    public override void onBulletHit(Bullet bullet, Collider2D collider) {
        _owner.onBulletHit(bullet, collider);
    }

    public override void onScreamReached(PlayerController sender) {
        _owner.onScreamReached(sender);
    }

    public override void onPlayerCallReached(PlayerController sender, bool shake) {
        _owner.onPlayerCallReached(sender, shake);
    }

    public override void onHealthGiven(int amount) {
        _owner.onHealthGiven(amount);
    }

    public override void onHealthTaken(int amount) {
        _owner.onHealthTaken(amount);
    }

    public override void kill(DamageReceiver.KillReason reason) {
        _owner.kill(reason);
    }

    public override bool canAttachModifier() {
        return _owner.canAttachModifier();
    }

    public override void onModifierAttached(Modifier modifier) {
        _owner.onModifierAttached(modifier);
    }
}
