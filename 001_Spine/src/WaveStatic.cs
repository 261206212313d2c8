/*
 * Spawns a fixed set of enemy templates one at a time, keeps a list of the spawned objects that
 * are still alive, and reports when the wave is done. init must run first: it fills the spawn
 * queue from _enemies, clears tracked objects and resets both timers. Each update either spawns
 * from the queue, paced by a random timer and the live-count limits, or, once the queue is empty
 * and few enough remain alive, counts down the finish delay that hasFinished checks. Destroy and
 * kill events remove objects from the live list.
 */
using UnityEngine;
using System.Collections.Generic;

public class WaveStatic : WaveSpawnerWave
{
	public GameObject[] _enemies;
	public float _minTimeBetweenEnemies;
	public float _maxTimeBetweenEnemies;
	public int _minLiveEnemiesCount;
	public int _maxLiveEnemiesCount;
	public bool _sequence;
	
	public int _maxCoinValue;
	
	public int _minEnemiesCountForFinish;
	public float _delayUntilFinish;

	private float mTimeLeft;
	private float mDelayLeft;
	private List<UpdatableObject> mAliveEnemies = new List<UpdatableObject>();
	private List<GameObject> mSpawnList = new List<GameObject>();

	private void Start()
	{
		// The scene objects act as hidden templates; spawnNext copies them at their own position
		// and rotation.
		foreach(GameObject enemy in _enemies) enemy.SetActive(false);
	}

	private void OnDestroy()
	{
		clearEnemyList();
	}

	private void clearEnemyList()
	{
		foreach(UpdatableObject enemy in mAliveEnemies)
		{
			// Unsubscribes before clearing so that objects which outlive this wave stop calling
			// back into it.
			enemy.onDestroyNotification -= onEnemyDestroyed;
			if(enemy is Enemy)
				((Enemy)enemy).onKilled -= onEnemyKilled;
		}
		mAliveEnemies.Clear();
	}

	public override void init()
	{
		mSpawnList.Clear();
		mSpawnList.AddRange(_enemies);
		if(!_sequence)
			mSpawnList.shuffle();

		clearEnemyList();
		mDelayLeft = _delayUntilFinish;
		mTimeLeft = 0f;
	}

	public override void update()
	{
		if(mSpawnList.Count > 0)
		{
			mTimeLeft -= Time.deltaTime;
			// A negative _maxLiveEnemiesCount means no cap. With min 2 and max 4, one live enemy
			// forces a spawn even before the timer runs out, and four block all spawns.
			if(_maxLiveEnemiesCount < 0 || mAliveEnemies.Count < _maxLiveEnemiesCount)
			{
				// Below the minimum, one enemy spawns per frame until the minimum is reached.
				if(mTimeLeft <= 0f || mAliveEnemies.Count < _minLiveEnemiesCount)
					spawnNext();
			}
		}
		else if(mAliveEnemies.Count <= _minEnemiesCountForFinish)
			mDelayLeft -= Time.deltaTime;
	}

	private void spawnNext()
	{
		mTimeLeft = Random.Range(_minTimeBetweenEnemies, _maxTimeBetweenEnemies);
		
		GameObject enemyPrefab = mSpawnList[0];
		mSpawnList.RemoveAt(0);

		GameObject obj = instantiateEnemy(enemyPrefab, enemyPrefab.transform.position, enemyPrefab.transform.rotation);
		Enemy enemy = obj.GetComponent<Enemy>();
		if(enemy == null)
		{
			EnemyContainer container = obj.GetComponent<EnemyContainer>();
			if(container != null)
			{
				enemy = container.getEnemy();
				container.showEnemy();
			}
		}

		// An object with neither Enemy nor UpdatableObject is activated but not tracked, so it
		// never holds up hasFinished.
		if(enemy == null)
		{
			UpdatableObject updatableObject = obj.GetComponent<UpdatableObject>();
			if(updatableObject != null)
				addUpdatableObject(updatableObject);
		}
		else
			addEnemy(enemy);
		
		obj.SetActive(true);		
	}

	private void addEnemy(Enemy enemy)
	{
		mAliveEnemies.Add(enemy);
		// A negative _maxCoinValue leaves the enemy's own coin value as it is.
		if(_maxCoinValue >= 0)
			enemy.setMaxCoinValue(_maxCoinValue);

		updateEnemyId(enemy);

		enemy.onDestroyNotification += onEnemyDestroyed;
		enemy.onKilled += onEnemyKilled;
	}

	private void addUpdatableObject(UpdatableObject obj)
	{
		mAliveEnemies.Add(obj);
		obj.onDestroyNotification += onEnemyDestroyed;
	}

	public override bool hasFinished()
	{
		return mDelayLeft <= 0f && mSpawnList.Count <= 0 && mAliveEnemies.Count <= _minEnemiesCountForFinish;
	}

	#region signal-handling
	private void onEnemyDestroyed(UpdatableObject enemy)
	{
		mAliveEnemies.Remove(enemy);
	}

	/// <summary>
	/// Both events lead to the same removal. List.Remove does nothing for an item that is already
	/// gone, so getting both events is harmless.
	/// </summary>
	private void onEnemyKilled(Enemy enemy)
	{
		onEnemyDestroyed(enemy);
	}
	#endregion
}
