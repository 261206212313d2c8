/*
 * Defines the base for objects a player can pick up and carry, such as keys, tagged by a
 * CarriableType. Subclasses supply catching, dropping and destruction, while the damage hooks
 * inherited from DamageReceiver are all made inert.
 */
using UnityEngine;

public abstract class Carriable : DamageReceiver {
    public enum CarriableType { Key, Object }

    protected CarriableType mCarriableType;

    /// <summary>
    /// Subclasses decide when a player may pick them up and whether catching destroys the object.
    /// </summary>
    public abstract bool canBeCatched();
    public abstract bool destroyWhenCatching();
    public abstract void onCaught(PlayerController player);
    public abstract void drop();
    public abstract void destroyObject();

    /// <summary>
    /// Reads mCarriableType, which subclasses are expected to set; its default is Key, the enum's
    /// first value.
    /// </summary>
    public virtual CarriableType getCarriableType() { return mCarriableType; }
    public virtual string getDoorId() { return string.Empty; }

    //DamageReceiver's methods are empty on purpose

    public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider) {
    }

    public override void onBulletHit(Bullet bullet, Collider2D collider) {
    }

    public override void onScreamReached(PlayerController sender) {
    }

    public override void onHealthGiven(int amount) {
    }

    public override void onHealthTaken(int amount) {
    }

    public override void kill(DamageReceiver.KillReason reason) {
    }

    /// <summary>
    /// Returning false tells callers that no modifier may be attached to a carriable.
    /// </summary>
    public override bool canAttachModifier() {
        return false;
    }

    public override void onModifierAttached(Modifier modifier) {
    }
}
