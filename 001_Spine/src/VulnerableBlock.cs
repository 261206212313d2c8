/*
 * Passes every damage, health, kill and modifier event it receives to _owner, so hits on this
 * block act as hits on another DamageReceiver. Start only marks the block initialized and skips
 * the base setup. fixedUpdate does nothing, shouldDestroy returns false and blocksView returns
 * true.
 */
using UnityEngine;

public class VulnerableBlock : DamageReceiver
{
    public DamageReceiver _owner;

    protected override void Start()
    {
        // base.Start is not called; setting the flag is the only setup done.
        mInitialized = true;
    }

    public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider)
    {
        _owner.onBulletHit(bulletOwner, bulletPosition, damage, collider);
    }

    public override void onBulletHit(Bullet bullet, Collider2D collider)
    {
        _owner.onBulletHit(bullet, collider);
    }

    public override void onScreamReached(PlayerController sender)
    {
        _owner.onScreamReached(sender);
    }

    public override void onPlayerCallReached(PlayerController sender, bool shake)
    {
        _owner.onPlayerCallReached(sender, shake);
    }

    public override void onHealthGiven(int amount)
    {
        _owner.onHealthGiven(amount);
    }

    public override void onHealthTaken(int amount)
    {
        _owner.onHealthTaken(amount);
    }

    public override void kill(KillReason reason)
    {
        _owner.kill(reason);
    }

    public override bool canAttachModifier()
    {
        // Whether a modifier may attach is decided by the owner, not the block.
        return _owner.canAttachModifier();
    }

    public override void onModifierAttached(Modifier modifier)
    {
        _owner.onModifierAttached(modifier);
    }

    public override void fixedUpdate()
    {
    }

    public override bool shouldDestroy()
    {
        return false;
    }

    public override bool blocksView()
    {
        return true;
    }
}
