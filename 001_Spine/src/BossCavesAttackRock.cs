/*
 * Runs one falling-rock attack: a random BulletWave is set up to fire _rockPrefab straight down
 * from the top of the screen above the boss. The attack counts as finished once that wave stops
 * spawning bullets.
 */
using UnityEngine;

public class BossCavesAttackRock : BossCavesAttack
{
	public GameObject _rockPrefab;
	public GameObject _rockDropParticlesPrefab;
	public BulletWave[] _waves;
	public int _rockDamage;
	
	private int mChosenWave;
	
	protected override void startAttacking()
	{
		mChosenWave = Random.Range(0, _waves.Length);
		
		tk2dCamera cam = tk2dCamera.CameraForLayer(gameObject.layer);
		Vector3 pos = _boss.getCenter();
		// Keeps the boss center's x and replaces y with the world y at the top middle of the
		// screen camera's viewport. z is lowered by 0.2.
		pos.y = cam.ScreenCamera.ViewportToWorldPoint(new Vector3(0.5f, 1f, 0f)).y;
		pos.z -= 0.2f;
		
		// Owner, damage, prefab, direction and fire position are written into the chosen wave
		// before restart(), so the wave fires rocks with these settings.
		_waves[mChosenWave]._bulletOwner = _boss.gameObject;
		_waves[mChosenWave]._bulletDamage = _rockDamage;
		_waves[mChosenWave]._bulletPrefab = _rockPrefab;
		_waves[mChosenWave].setMainDirection(new Vector2(0f, -1f));
		_waves[mChosenWave].setFirePos(pos);
		_waves[mChosenWave].restart();
	}
	
	protected override void updateAttacking()
	{
		if (!_waves[mChosenWave].isSpawningBullets())
			onAttackFinished();
	}
	
	public override void stopAttack()
	{
		base.stopAttack();
		// Stops whichever wave was last chosen; before any attack this is index 0.
		_waves[mChosenWave].stop();
	}
}
