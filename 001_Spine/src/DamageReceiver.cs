/*
 * Abstract base for objects that take bullet hits, screams, calls, healing and kills, and that
 * carry Modifier components. Subclasses collect modifiers with fillModifierAttributes and pass the
 * returned array to updateModifiers. They decide through canAttachModifier and onModifierAttached
 * what attaching means.
 */
using UnityEngine;

public abstract class DamageReceiver : UpdatableObject
{
	public enum KillReason
	{
		Normal,
		Spikes,
	}
	
	public abstract void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider);
	public abstract void onBulletHit(Bullet bullet, Collider2D collider);
	public abstract void onScreamReached(PlayerController sender);
	public abstract void onPlayerCallReached(PlayerController sender, bool shake);
	public abstract void onHealthGiven(int amount);
	public abstract void onHealthTaken(int amount);
	public abstract void kill(KillReason reason);
	
	protected ModifiersAttributes mModifiersAttributes = new ModifiersAttributes();
	
	protected virtual Modifier[] fillModifierAttributes()
	{
		Modifier[] modifiers = this.gameObject.GetComponents<Modifier>();
		mModifiersAttributes.fillWith(modifiers);
		
		return modifiers;
	}
	
	protected virtual void updateModifiers(Modifier[] modifiers)
	{
		foreach (Modifier modifier in modifiers) {
			modifier.update();
		}
	}
	
	public virtual bool blocksView()
	{
		return false;
	}
	
	public virtual bool isVulnerable()
	{
		return true;
	}
	
	public virtual void attachModifier(Modifier modifier)
	{
		Modifier[] modifiers = this.gameObject.GetComponents<Modifier>();
		
		// Just add it once.
		foreach (Modifier m in modifiers) {
			// A modifier copied from the same source instance is already attached, so nothing
			// changes.
			if(m.originalInstance == modifier) {
				return;
			}
		}
		
		// Every existing modifier is marked for removal, so the new copy replaces them rather than
		// stacking.
		foreach (Modifier m in modifiers) {
			m.markForRemoval();
		}
		
		// Adds a component of the source's runtime type and copies its settings, keeping a link to
		// the source for the duplicate check above.
		Modifier newModifier = (Modifier)this.gameObject.AddComponent(modifier.GetType());
		newModifier.originalInstance = modifier;
		newModifier.copyFrom(modifier);
		
		onModifierAttached(newModifier);
	}
	
	public abstract bool canAttachModifier();
	public abstract void onModifierAttached(Modifier modifier);
}
