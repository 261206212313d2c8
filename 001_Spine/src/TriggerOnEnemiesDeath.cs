/*
 * Fires _finishTrigger once every enemy in _enemies has reported its death.
 */
using UnityEngine;
using System.Collections.Generic;

public class TriggerOnEnemiesDeath : MonoBehaviour {

	public ScriptTrigger _finishTrigger;
	public Enemy[] _enemies;
	
	private List<Enemy> mEnemies;
	
	private bool mDone;

	// Use this for initialization
	void Start () {
		mEnemies = new List<Enemy>();
		foreach(Enemy enemy in _enemies)
		{
			// Each enemy's onKilled event is subscribed here, so the list shrinks as each one
			// dies.
			enemy.onKilled += this.onEnemyDeath;
			mEnemies.Add(enemy);
		}
	}

	private void onEnemyDeath(Enemy enemy)
	{
		if(mDone)
		{
			return;
		}
		
		mEnemies.Remove(enemy);
		
		// With an empty _enemies array no death ever arrives, so the trigger never fires.
		if(mEnemies.Count <= 0)
		{
			_finishTrigger.trigger();
			mDone = true;
		}
	}
}
