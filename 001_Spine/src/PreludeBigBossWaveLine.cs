/*
 * One wave of boss shots. The constructor turns a ShotsConfig bitfield into a list of slots, and
 * updateShots fires one slot every timeBetweenShots, sending each bullet to its slot below the
 * boss. Whenever every tracked bullet is waiting at its target, they drop together and leave
 * tracking. PreludeBigBoss polls hasSpawnedAllBullets to start the next wave and shouldDestroy to
 * discard this one.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Linq;

public class PreludeBigBossWaveLine
{
	public PreludeBigBossWaveLine(PreludeBigBoss boss, PreludeBigBoss.ShotsConfig config)
	{
		mBigBoss = boss;
		mConfig = config;
		mCurrShots = new List<int>();
		mBullets = new List<PreludeBigBossBullet>();
		mTimeForNextShot = 0f;

		// For example, shotConfig 11 (binary 1011) with MaxShotCount 5 gives slots 0, 1 and 3,
		// shuffled unless sequence is set.
		int flag = 1 << 0;
		for (int i = 0; i < boss.MaxShotCount; ++i)
		{
			if ((config.shotConfig & flag) != 0)
			{
				mCurrShots.Add(i);
			}
			flag <<= 1;
		}
		if (!config.sequence) { Utils.shuffle(mCurrShots); }
	}
	~PreludeBigBossWaveLine()
	{
		foreach (PreludeBigBossBullet bullet in mBullets)
		{
			bullet.OnBulletDestroyed -= onBulletDestroyed;
			if (!bullet.isFalling()) { bullet.startFalling(); }
		}
		mBullets.Clear();
	}

	public void updateShots()
	{
		mTimeForNextShot -= Time.deltaTime;
		if (mCurrShots.Count > 0 && mTimeForNextShot <= 0f)
		{
			mTimeForNextShot = mConfig.timeBetweenShots;
			int id = mCurrShots[0];
			mCurrShots.RemoveAt(0);

			Vector3 pos = mBigBoss.getFirePos();
			GameObject go = UnityEngine.Object.Instantiate(mBigBoss._bulletPrefab);
			go.transform.position = pos - new Vector3(0f, 0f, 0.5f);
			PreludeBigBossBullet bullet = go.GetComponent<PreludeBigBossBullet>();
			float startX = pos.x - mBigBoss.BossWidthForBullets * 0.5f;
			Vector2 target = new Vector2();
			// Slots spread evenly across BossWidthForBullets: a width of 8 with 5 slots gives a
			// spacing of 2, so slots 0 to 4 land at -4, -2, 0, 2 and 4 from the fire point.
			target.x = startX + (mBigBoss.BossWidthForBullets / (mBigBoss.MaxShotCount - 1)) * id;
			target.y = pos.y - mBigBoss.BulletYDistance;
			bullet.setTarget(target);
			bullet.OnBulletDestroyed += onBulletDestroyed;
			mBullets.Add(bullet);
		}
		// If a bullet already waits before the next one spawns, it drops alone; an empty list also
		// passes this check but does nothing.
		bool allWaiting = true;
		foreach (PreludeBigBossBullet b in mBullets) { if (!b.isWaiting()) {allWaiting = false; break;} }
		if (allWaiting)
		{
			foreach (PreludeBigBossBullet b in mBullets)
			{
				b.startFalling();
				b.OnBulletDestroyed -= onBulletDestroyed;
			}
			mBullets.Clear();
		}
	}
	private void onBulletDestroyed(Bullet bullet) { mBullets.Remove((PreludeBigBossBullet)bullet); }
	public bool hasSpawnedAllBullets() { return mCurrShots.Count <= 0; }
	public bool shouldDestroy() { return mBullets.Count <= 0 && !(mCurrShots.Count > 0); }
	public void onBossFleeing()
	{
		// Unlike the drop in updateShots, bullets here stay in the list and stay subscribed.
		foreach (PreludeBigBossBullet b in mBullets) { if (!b.isFalling()) { b.startFalling(); } }
	}

	private PreludeBigBoss mBigBoss;
	private PreludeBigBoss.ShotsConfig mConfig;
	private List<int> mCurrShots;
	private List<PreludeBigBossBullet> mBullets;
	private float mTimeForNextShot;
}
