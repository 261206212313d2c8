/*
 * Starts spawning when a collider enters its trigger, by default only the main player, and runs
 * cloned wave objects one after another. Start turns `_spawnArea` and any extra boxes into world
 * rectangles shared by every wave and deactivates those boxes. Each tick the current wave is
 * polled, and when it reports finished the next is initialised, wrapping around if `_loop` is set.
 * After the last wave the spawner marks itself Finished, calls `onFinished` and
 * `_onFinishTrigger`, and asks to be destroyed. Leaving the trigger pauses spawning unless
 * `_keepSpawningOutsideTrigger` is set.
 */
using UnityEngine;

public class WaveSpawner : UpdatableObject
{
	public System.Action<WaveSpawner> onFinished;

	public WaveSpawnerWave[] _waves;

	/// <summary>
	/// Scene clones of `_waves`, so the wave prefabs keep their own state untouched.
	/// </summary>
	private WaveSpawnerWave[] mWaves;
	
	public bool _keepSpawningOutsideTrigger;
	public bool _loop;
	
	public BoxCollider2D _spawnArea;
	public BoxCollider2D[] _extraSpawnAreas;
	public bool _triggerOnlyWithMainPlayer = true;

	public ScriptTrigger _onFinishTrigger;

	enum Status
	{
		Waiting,
		Spawning,
		Finished,
	};

	Status mStatus;
	int mCurrIndex = -1;
	bool mEnabled = true;
	/// <summary>
	/// Kept so a delegate given before Start can still be handed to the clones created in Start.
	/// </summary>
	WaveSpawnerWave.TransformEnemyPosition mTransformEnemyPositionDelegate;

	protected override void Start()
	{
		base.Start();

		// create bounds for all waves
		int extraAreasCount = _extraSpawnAreas == null ? 0 : _extraSpawnAreas.Length;
		Rect[] spawnAreaRects = new Rect[1 + extraAreasCount];
		spawnAreaRects[0] = getSpawnAreaRect(_spawnArea);
		for (int i = 0; i < extraAreasCount; i++)
		{
			spawnAreaRects[i+1] = getSpawnAreaRect(_extraSpawnAreas[i]);
		}

		mWaves = new WaveSpawnerWave[_waves.Length];
		for (int i = 0; i < _waves.Length; i++)
		{
			mWaves[i] = (WaveSpawnerWave)Instantiate(_waves[i], _waves[i].transform.position, Quaternion.identity);
			mWaves[i]._spawnAreas = spawnAreaRects;
			if (mTransformEnemyPositionDelegate != null)
			{
				mWaves[i].transformEnemyPositionDelegate = mTransformEnemyPositionDelegate;
			}
		}
	}

	public void setTransformEnemyPositionDelegate(WaveSpawnerWave.TransformEnemyPosition transformEnemyPositionDelegate)
	{
		mTransformEnemyPositionDelegate = transformEnemyPositionDelegate;
		if (mWaves != null && mWaves.Length > 0)
		{
			for (int i = mWaves.Length-1; i >= 0; --i)
			{
				mWaves[i].transformEnemyPositionDelegate = transformEnemyPositionDelegate;
			}
		}
	}

	Rect getSpawnAreaRect(BoxCollider2D collider)
	{
		// set bounds
		Vector2 min = collider.transform.TransformPoint(collider.offset);
		Vector2 size = collider.size;
		Rect points = new Rect(min.x - size.x * 0.5f, min.y - size.y * 0.5f, size.x, size.y);

		// remove from scene
		collider.gameObject.SetActive(false);

		return points;
	}

	public override void fixedUpdate()
	{
		if (!mEnabled || mStatus != Status.Spawning)
		{
			return;
		}

		// An index of -1 means no wave has been initialised yet, so wave 0 is started on the first
		// Spawning tick.
		if (mCurrIndex < 0 || mWaves[mCurrIndex].hasFinished())
		{
			mCurrIndex++;
			if (_loop)
			{
				// With _loop the index wraps, e.g. 3 waves go 2 to 0, so the finish path is never
				// reached.
				mCurrIndex = mCurrIndex % mWaves.Length;
			}
			if (mCurrIndex >= mWaves.Length)
			{
				onWavesFinished();
			}
			else
			{
				mWaves[mCurrIndex].init();
			}
		}

		// Checked again because onWavesFinished may have just ended the spawner.
		if (mStatus == Status.Spawning)
		{
			mWaves[mCurrIndex].update();
		}
	}

	public override bool shouldDestroy()
	{
		return mStatus == Status.Finished;
	}

	void OnTriggerEnter2D(Collider2D collider)
	{
		onTriggerEnter(collider);
	}

	void OnTriggerStay2D(Collider2D collider)
	{
		// Stay is handled too, so spawning resumes while the player remains inside the trigger.
		onTriggerEnter(collider);
	}

	void onTriggerEnter(Collider2D collider)
	{
		if (mStatus == Status.Finished)
		{
			return;
		}

		if (_triggerOnlyWithMainPlayer)
		{
			PlayerController player = collider == null ? null : collider.GetComponent<PlayerController>();
			if (player == null || !player.isMainPlayer())
			{
				return;
			}
		}

		mStatus = Status.Spawning;
	}

	void OnTriggerExit2D(Collider2D collider)
	{
		if (mStatus == Status.Finished)
		{
			return;
		}

		if (_triggerOnlyWithMainPlayer)
		{
			PlayerController player = collider == null ? null : collider.GetComponent<PlayerController>();
			if (player == null || !player.isMainPlayer())
			{
				return;
			}
		}

		if (!_keepSpawningOutsideTrigger)
		{
			mStatus = Status.Waiting;
		}
	}

	void onWavesFinished()
	{
		mStatus = Status.Finished;
		if (onFinished != null)
		{
			onFinished(this);
		}
		if (_onFinishTrigger != null)
		{
			_onFinishTrigger.trigger();
		}
	}

	/// <summary>
	/// Starts spawning without a trigger contact, unless the spawner has already finished.
	/// </summary>
	public void forceStart()
	{
		if (mStatus == Status.Finished)
		{
			return;
		}
		mEnabled = true;
		mStatus = Status.Spawning;
	}

	public void setEnabled()
	{
		mEnabled = true;
	}

	public void setDisabled()
	{
		mEnabled = false;
	}

	/// <summary>
	/// Does not initialise a wave itself; the next Spawning tick starts wave 0 because the index is
	/// -1. It also clears Finished, so triggers work again.
	/// </summary>
	public void restart()
	{
		mStatus = Status.Waiting;
		mCurrIndex = -1;
	}
}
