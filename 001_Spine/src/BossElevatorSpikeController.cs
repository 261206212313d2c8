/*
 * Spawns waves of downward-moving spikes on a timed schedule. Start copies the configured waves
 * and sorts them by time, and the controller stays idle until startSpawn is called. After that,
 * each fixedUpdate advances a timer and fires, in order, every wave whose time has passed. Each
 * wave's integer is a bitmask: sendSpikes spawns one spike for each set bit, shifting right by
 * xOffset per bit.
 */
using UnityEngine;
using System;

public class BossElevatorSpikeController : UpdatableObject
{
	private enum ControllerState
	{
		Waiting,
		Spawning
	}
	
	public GameObject _spikePrefab;
	public float _velocity = 10.0f;
	public float _xStart = 5.83f;
	public float _xOffset = 1.53f;
	[HideInInspector]
	[SerializeField]
	public SpikeConfig[] _spikeconfigs;
	
	private ControllerState mControllerState;
	private SpikeConfig[] mWaves;
	private float mTime;
	private int mCurrIndex;
	
	[Serializable]
	public class SpikeConfig
	{
		public int spikeConfig;
		public float time;
	}
	
	private int compareFloats(float f1, float f2)
	{
		if(f1 < f2)
		{
			return -1;
		}
		else if(f1 > f2)
		{
			return 1;
		}
		
		
		return 0;
	}
	
	// Use this for initialization
	protected override void Start ()
	{
		base.Start();
		
		int size = _spikeconfigs.Length;
		mWaves = new SpikeConfig[size];
		// Sorting a copy leaves the serialized array in its inspector order. Array.Sort is not
		// stable, so waves with equal times may fire in either order.
		System.Array.Copy(_spikeconfigs, mWaves, size);
		System.Array.Sort(mWaves, delegate(SpikeConfig c1, SpikeConfig c2)
		{
			return compareFloats(c1.time, c2.time);
		});
		
		
		mTime = 0.0f;
		mCurrIndex = 0;
		mControllerState = ControllerState.Waiting;
	}
	
	public override void fixedUpdate ()
	{
		switch (mControllerState)
		{
			case ControllerState.Waiting:
				break;
			case ControllerState.Spawning:
				updateSpawning();
				break;
		}		
	}
	
	public void startSpawn()
	{
		mControllerState = ControllerState.Spawning;
	}
	
	private void updateSpawning()
	{
		mTime += Time.deltaTime;
		int size = mWaves.Length;
		// Several waves can fire in one step if all their times have passed. mCurrIndex only
		// increases, so each wave fires once.
		while(mCurrIndex < size && mWaves[mCurrIndex].time <= mTime)
		{
			sendSpikes(_xStart, transform.position.y, _xOffset, _velocity, mWaves[mCurrIndex].spikeConfig);
			mCurrIndex++;
		}
	}
	
	public void sendSpikes(float x, float y, float xOffset, float velocity, int config)
	{
		Vector3 spawnPosition = new Vector3(x, y, 0.0f);
	
		// Example: config 5 (binary 101) spawns spikes at x and at x + 2 * xOffset, leaving the
		// middle slot empty.
		while(config != 0)
		{
			if((config & 1) != 0)
			{
				GameObject spike = (GameObject)Instantiate(_spikePrefab);
				SpikeEnemy enemy = spike.GetComponent<SpikeEnemy>();
				// Only x and y come from the wave; z keeps the spawned spike's own value.
				spawnPosition.z = enemy.transform.position.z;
				enemy.transform.position = spawnPosition;
				Rigidbody2D spikeRigidbody = enemy.getRigidbody();
				spikeRigidbody.velocity = new Vector2(0.0f, -velocity);
			}
		
			config >>= 1;
			spawnPosition.x += xOffset;
		}
	}
	
	public override bool shouldDestroy()
	{
		return false;
	}
}
