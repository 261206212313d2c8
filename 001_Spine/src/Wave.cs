/*
 * Spawns `_totalCount` enemies at random points inside the spawner's areas, picking prefabs in
 * order or at random. It spaces spawns by a random delay and tops up whenever fewer than
 * `_minLiveEnemiesCount` are alive. Each spawned object is tracked in `mAliveEnemies` until its
 * destroy or kill callback removes it. The wave counts as finished once everything has spawned and
 * at most `_minEnemiesCountForFinish` remain alive. `_delayUntilFinish` must also have run out,
 * and it only counts down while that low count holds.
 */
using UnityEngine;
using System.Collections.Generic;

public class Wave : WaveSpawnerWave
{
	public GameObject[] _enemyPrefabs;

	public float _minTimeBetweenEnemies;
	public float _maxTimeBetweenEnemies;

	public int _minLiveEnemiesCount;
	public int _maxLiveEnemiesCount;

	public int _totalCount;
	public bool _sequence;
	public int _maxCoinValue;

	public int _minEnemiesCountForFinish;
	public float _delayUntilFinish;

	public enum FaceSide
	{
		Origin,
		Left,
		Right,
		Any,
	};
	public FaceSide _faceSide;

	public bool _usePrefabZ;

	float mTimeLeft;
	float mDelayLeft;
	int mCurrIndex;
	List<UpdatableObject> mAliveEnemies = new List<UpdatableObject>();

	void clearEnemyList()
	{
		// Removes the handlers so tracked enemies stop calling back into this wave, and so init
		// can run again without subscribing twice.
		foreach (UpdatableObject enemy in mAliveEnemies)
		{
			enemy.onDestroyNotification -= onEnemyDestroyed;
			if (enemy is Enemy)
			{
				(enemy as Enemy).onKilled -= onEnemyKilled;
			}
		}
		mAliveEnemies.Clear();
	}

	void OnDestroy()
	{
		clearEnemyList();
	}

	public override void init()
	{
		clearEnemyList();

		mTimeLeft = 0;
		mCurrIndex = 0;
		if (_sequence)
		{
			// In sequence mode every prefab spawns at least once, e.g. 3 prefabs with _totalCount
			// 2 raises it to 3.
			_totalCount = Mathf.Max(_totalCount, _enemyPrefabs.Length);
		}

		mDelayLeft = _delayUntilFinish;
	}
	
	public override void update()
	{
		if (mCurrIndex >= _totalCount)
		{
			if (mAliveEnemies.Count <= _minEnemiesCountForFinish)
			{
				// Counts down only while few enough enemies remain; it is not reset if the count
				// rises again.
				mDelayLeft -= Time.deltaTime;
			}
			return;
		}

		mTimeLeft -= Time.deltaTime;
		// A negative maximum removes the cap on live enemies.
		if (_maxLiveEnemiesCount < 0 || mAliveEnemies.Count < _maxLiveEnemiesCount)
		{
			// Spawns one enemy per update when the timer ran out, or at once when below the
			// minimum live count, e.g. minimum 2 with one alive.
			if (mTimeLeft <= 0 || mAliveEnemies.Count < _minLiveEnemiesCount)
			{
				spawnNext();
			}
		}
	}

	Vector2 getRandomSpawnPosition()
	{
		// Each area is equally likely whatever its size.
		int areaIndex = Random.Range(0, _spawnAreas.Length);
		return new Vector2(Random.Range(_spawnAreas[areaIndex].xMin, _spawnAreas[areaIndex].xMax)
			, Random.Range(_spawnAreas[areaIndex].yMin, _spawnAreas[areaIndex].yMax));
	}

	void spawnNext()
	{
		mTimeLeft = Random.Range(_minTimeBetweenEnemies, _maxTimeBetweenEnemies);

		// In sequence mode the prefab index wraps, e.g. 4 prefabs and mCurrIndex 5 pick prefab 1.
		GameObject prefab = _enemyPrefabs[_sequence ? mCurrIndex % _enemyPrefabs.Length : Random.Range(0, _enemyPrefabs.Length)];
		Vector3 position = getRandomSpawnPosition();
		// The random point has z 0, so the prefab's own depth is kept.
		position.z = prefab.transform.position.z;
		GameObject instance = instantiateEnemy(prefab, position, Quaternion.identity);

		Enemy enemy = instance.GetComponent<Enemy>();
		if (enemy == null)
		{
			EnemyContainer container = instance.GetComponent<EnemyContainer>();
			if (container != null)
			{
				enemy = container.getEnemy();
				container.showEnemy();
			}
		}
		else
		{
			// Airborne enemies are moved to z -4 unless the prefab's z is to be kept.
			if (!_usePrefabZ && enemy.isAirborne())
			{
				Vector3 pos = instance.transform.position;
				pos.z = -4f;
				instance.transform.position = pos;
			}
		}

		// Objects without an Enemy still count toward live and finish limits, but get no facing,
		// coin or id setup.
		if (enemy == null)
		{
			UpdatableObject obj = instance.GetComponent<UpdatableObject>();
			if (obj != null)
			{
				addUpdatableObject(obj);
			}
		}
		else
		{
			addEnemy(enemy);
		}
		instance.SetActive(true);
		
		mCurrIndex++;
	}

	void addEnemy(Enemy enemy)
	{
		mAliveEnemies.Add(enemy);

		switch (_faceSide)
		{
		case FaceSide.Origin:
			break;
		case FaceSide.Left:
			enemy.setFacingDirection(-1);
			break;
		case FaceSide.Right:
			enemy.setFacingDirection(1);
			break;
		case FaceSide.Any:
			enemy.setFacingDirection(Random.Range(0f, 1f) > 0.5f ? 1 : -1);
			break;
		}

		// A negative _maxCoinValue leaves the enemy's own coin value.
		if (_maxCoinValue >= 0)
		{
			enemy.setMaxCoinValue(_maxCoinValue);
		}

		updateEnemyId(enemy);

		enemy.onDestroyNotification += new System.Action<UpdatableObject>(onEnemyDestroyed);
		enemy.onKilled += new System.Action<Enemy>(onEnemyKilled);
	}

	void addUpdatableObject(UpdatableObject obj)
	{
		mAliveEnemies.Add(obj);

		obj.onDestroyNotification += new System.Action<UpdatableObject>(onEnemyDestroyed);
	}

	public override bool hasFinished()
	{
		return mDelayLeft <= 0 && mCurrIndex >= _totalCount && !(mAliveEnemies.Count > _minEnemiesCountForFinish);
	}

	void onEnemyDestroyed(UpdatableObject enemy)
	{
		mAliveEnemies.Remove(enemy);
	}

	void onEnemyKilled(Enemy enemy)
	{
		// A kill is handled like a destroy; removing an enemy that is already gone does nothing.
		onEnemyDestroyed(enemy);
	}
}
