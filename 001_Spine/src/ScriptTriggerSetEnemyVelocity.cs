/*
 * Applies a new maximum velocity and/or move force to a list of enemies. trigger() passes each
 * enemy to a dispatcher that checks its runtime type against three enemy classes. The dispatcher
 * then calls the overload written for the matching class.
 */
using UnityEngine;

public class ScriptTriggerSetEnemyVelocity : ScriptTrigger {

	public Enemy[] _enemies;
	public bool _changeMaxVelocity;
	public float _maxVelocity;
	public bool _changeMoveForce;
	public float _moveForce;
	
	public override void trigger()
	{
		foreach(Enemy enemy in _enemies)
		{
			changeVelocity(enemy);
		}
	}
	
	private void changeVelocity(Enemy enemy)
	{
		// Checks run in order and the first match wins; an enemy of none of these classes is left
		// unchanged.
		System.Type enemyType = enemy.GetType();
		if(enemyType == typeof(PlatformEnemy) || enemyType.IsSubclassOf(typeof(PlatformEnemy)))
		{
			// The cast gives the argument the static type PlatformEnemy, so overload resolution
			// picks the PlatformEnemy version instead of calling this method again.
			changeVelocity(enemy as PlatformEnemy);
		}
		else if(enemyType == typeof(SpitterFloaterEnemy) || enemyType.IsSubclassOf(typeof(SpitterFloaterEnemy)))
		{
			changeVelocity(enemy as SpitterFloaterEnemy);
		}
		else if(enemyType == typeof(FloaterFollower) || enemyType.IsSubclassOf(typeof(FloaterFollower)))
		{
			changeVelocity(enemy as FloaterFollower);
		}
	}
	
	private void changeVelocity(PlatformEnemy enemy)
	{
		if(_changeMaxVelocity)
		{
			// For platform enemies the maximum velocity is written to XVelocity.
			enemy.XVelocity = _maxVelocity;
		}
		if(_changeMoveForce)
		{
			enemy.MoveForce = _moveForce;
		}
	}
	
	private void changeVelocity(SpitterFloaterEnemy enemy)
	{
		if(_changeMaxVelocity)
		{
			enemy.MaxVelocity = _maxVelocity;
		}
		if(_changeMoveForce)
		{
			enemy.MoveForce = _moveForce;
		}
	}
	
	private void changeVelocity(FloaterFollower enemy)
	{
		if(_changeMaxVelocity)
		{
			enemy.MaxVelocity = _maxVelocity;
		}
		if(_changeMoveForce)
		{
			enemy.MoveForce = _moveForce;
		}
	}
}
