using System;
using UnityEngine;

/// <summary>
/// One attack of the Fero boss: bullet waves fired from one side of the boss, or from both for the
/// double attacks. The waves update themselves; the boss polls isAttacking to chain its attacks.
/// </summary>
[Serializable]
public class BossFeroAttackConfig
{
	public BossFero.BossSide side;
	public BulletWave[] rightBulletWaves;
	public BulletWave[] leftBulletWaves;
	public AudioClip fireSound;
	public GameObject bulletPrefab;
	public int bulletDamage;
	/// <summary>
	/// Fixed aim as seen on the right side (mirrored on the flipped left one); otherwise the waves
	/// aim at a random player.
	/// </summary>
	public bool useFixedDirection;
	public Vector2 fixedDirection = Vector2.left;

	private BossFero mBoss;

	public void setup(BossFero boss)
	{
		mBoss = boss;
	}

	public void startAttack(bool bothSides)
	{
		mBoss.playFireAnimation();
		if (bothSides || side == BossFero.BossSide.Right) {
			fire(BossFero.BossSide.Right, rightBulletWaves);
		}
		if (bothSides || side == BossFero.BossSide.Left) {
			fire(BossFero.BossSide.Left, leftBulletWaves);
		}

		if (fireSound != null) {
			AudioManager.playOneShot(fireSound, true);
		}
	}

	public void stopAttack()
	{
		stop(rightBulletWaves);
		stop(leftBulletWaves);
	}

	public bool isAttacking()
	{
		return isFiring(rightBulletWaves) || isFiring(leftBulletWaves);
	}

	private void fire(BossFero.BossSide fireSide, BulletWave[] waves)
	{
		if (waves == null) return;

		Transform skeleton = mBoss.getSkeleton(fireSide).transform;
		foreach (BulletWave wave in waves) {
			// Each wave fires from where it is placed on its side, a bit in front of the boss.
			Vector3 firePos = wave.transform.position;
			firePos.z = skeleton.position.z - 1f;

			Vector2 direction = fixedDirection;
			PlayerController target = getRandomPlayer();
			if (useFixedDirection || target == null) {
				// The left side is the flipped skeleton, so its aim is mirrored too.
				direction.x *= Mathf.Sign(skeleton.localScale.x);
			} else {
				direction = (Vector2)target.getCenterPos() - (Vector2)firePos;
			}
			direction.Normalize();

			wave.setMainDirection(direction);
			wave.setFirePos(firePos);
			wave._bulletOwner = mBoss.gameObject;
			wave._bulletPrefab = bulletPrefab;
			wave._bulletDamage = bulletDamage;
			wave.restart();
		}
	}

	private void stop(BulletWave[] waves)
	{
		if (waves == null) return;
		foreach (BulletWave wave in waves) {
			wave.stop();
		}
	}

	private bool isFiring(BulletWave[] waves)
	{
		if (waves == null) return false;
		foreach (BulletWave wave in waves) {
			if (wave.isSpawningBullets()) return true;
		}
		return false;
	}

	private PlayerController getRandomPlayer()
	{
		var players = PlayerManager.getInstance().getPlayerList();
		if (players == null || players.Count <= 0) return null;
		return players[UnityEngine.Random.Range(0, players.Count)];
	}
}
