/*
 * Abstract updatable object that exposes a contained enemy and reveals it.
 */
using UnityEngine;

public abstract class EnemyContainer : UpdatableObject
{
	public abstract Enemy getEnemy();
	
	public abstract void showEnemy();
}
