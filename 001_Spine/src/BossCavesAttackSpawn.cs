/*
 * Runs one enemy-spawn attack: a random WaveSpawner is restarted and force-started. The attack
 * ends through that spawner's onFinished event rather than through polling, which is why
 * updateAttacking is empty. Spawned enemies have their y moved onto the top or bottom edge of the
 * game camera, depending on _side.
 */
using UnityEngine;

public class BossCavesAttackSpawn : BossCavesAttack
{
	public enum AttackSide
	{
		Top,
		Bottom
	}
	
	public GameObject _enemyDropParticlesPrefab;
	
	public WaveSpawner[] _waves;
	public AttackSide _side;
	
	private int mChosenWave;
	
	protected override void Awake()
	{
		base.Awake();
		
		foreach (WaveSpawner wave in _waves)
		{
			// The delegate and handler are wired once in Awake, so every wave is ready before the
			// first startAttack.
			wave.setTransformEnemyPositionDelegate(this.transformSpawningEnemyPosition);
			wave.onFinished += this.onWavesFinished;
		}
	}
	
	private Vector3 transformSpawningEnemyPosition(Vector3 pos)
	{
		// Only y changes: Top takes the world y of viewport corner (1,1) and Bottom that of (0,0);
		// x and z pass through unchanged.
		Camera cam = GameController.getInstance()._gameCamera;
		Vector3 upperRight = cam.ViewportToWorldPoint(Vector2.one);
		Vector3 lowerLeft = cam.ViewportToWorldPoint(Vector2.zero);
		
		switch (_side)
		{
			case AttackSide.Top:
				pos.y = upperRight.y;
				break;
			
			case AttackSide.Bottom:
				pos.y = lowerLeft.y;
				break;
		}
		
		return pos;
	}
	
	protected override void startAttacking()
	{
		mChosenWave = Random.Range(0, _waves.Length);
		
		_waves[mChosenWave].restart();
		_waves[mChosenWave].forceStart();
	}
	
	protected override void updateAttacking()
	{
		
	}
	
	private void onWavesFinished(WaveSpawner waveSpawner)
	{
		// Every wave shares this handler, so a finish from any wave other than the chosen one is
		// ignored.
		if (waveSpawner == _waves[mChosenWave])
			onAttackFinished();
	}
}
