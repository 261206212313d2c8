/*
 * Holds disabled enemy templates and, once a player enters the trigger area, waits _spawnDelay and
 * then creates an active clone of each, moving through Waiting, Spawning and Spawned. Once
 * Spawned, shouldDestroy reports true.
 */
using UnityEngine;
using System.Collections.Generic;

public class Spawner : UpdatableObject
{
    public PlayerDetect _triggerArea;
    public float _spawnDelay;
    public GameObject[] _enemies;

	public bool _triggerOnlyWithMainPlayer = true;

	private enum SpawnState
	{
		Waiting,
		Spawning,
		Spawned,
	};

	private SpawnState mSpawnState;
	private float mSpawnTimeLeft;

	void OnDrawGizmos()
	{
		Gizmos.DrawIcon(transform.position, "editor_ui_spawner.png", true);
	}

	protected override void Start()
	{
		base.Start();

		mSpawnState = SpawnState.Waiting;

		foreach(GameObject enemy in _enemies)
		{
			// Templates stay inactive and only serve as sources for clones, which copy their
			// position and rotation.
			enemy.SetActive(false);
		}
	}

	public override void fixedUpdate()
	{
		switch(mSpawnState)
		{
		case SpawnState.Waiting:
            if (_triggerArea == null)
            {
                return;
            }
            List<PlayerController> players = _triggerArea.getPlayerList();
            bool shouldTrigger = false;
			// With the flag set only a main player in the area counts; otherwise any player does.
			if(_triggerOnlyWithMainPlayer)
			{
                foreach (PlayerController player in players)
				{
                    if (player.isMainPlayer())
					{
						shouldTrigger = true;
						break;
					}
				}
			}
            else
            {
                shouldTrigger = players.Count > 0;
            }

			if(shouldTrigger)
			{
				trigger();
			}
			break;

		case SpawnState.Spawning:
			mSpawnTimeLeft -= Time.deltaTime;
			if(mSpawnTimeLeft <= 0)
			{
				spawn();
			}
			break;

		case SpawnState.Spawned:
			break;
		}
	}

	public override bool shouldDestroy()
	{
		return mSpawnState == SpawnState.Spawned;
	}

	private void spawn()
	{
		foreach(GameObject enemy in _enemies)
		{
			GameObject enemyInstance = (GameObject)Instantiate(enemy, enemy.transform.position, enemy.transform.rotation);
			enemyInstance.SetActive(true);
		}
		mSpawnState = SpawnState.Spawned;
	}

	public void trigger()
	{
		// Restarts the countdown from _spawnDelay whatever the current state; with a delay of 0
		// the spawn happens on the next fixedUpdate.
		mSpawnTimeLeft = _spawnDelay;
		mSpawnState = SpawnState.Spawning;
	}
}
