/*
 * Remote-detonated weapon. A fire call launches bullets only when none are live and the
 * post-detonation wait has passed. A later fire call, once MinTimeForDetonation has elapsed,
 * detonates every live bullet and starts a MinTimeBetweenBullets wait. Bullets reported through
 * onBulletFired are tracked, and their destroyed events remove them from the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeaponRemote : Weapon {

	public float MinTimeForDetonation = 0.5f;
	public float MinTimeBetweenBullets = 0.2f;

	private List<Bullet> mLiveBullets;
	private float mTimeLeft;
	private float mTimeLeftForNextBullet;

	protected override void Start () {
		base.Start ();
		mLiveBullets = new List<Bullet>();
	}

	protected override void OnDestroy () {
		foreach (var b in mLiveBullets) {
			b.OnBulletDestroyed -= onBulletDestroyed;
		}
		base.OnDestroy ();
	}

	public override bool willFire() {
		return mLiveBullets.Count <= 0 && base.willFire ();
	}

	public override void fire (Vector2 origin, Vector3 direction, ModifiersAttributes modifier) {
		int liveCount = mLiveBullets.Count;
		// liveCount is read before detonating, so a call that detonates never also launches a new
		// shot.
		if (mTimeLeft <= 0 && liveCount > 0) {
			// detonate!
			foreach(Bullet b in mLiveBullets) {
				b.detonate(null);
				b.OnBulletDestroyed -= onBulletDestroyed;
			}
			mLiveBullets.Clear();
			mTimeLeftForNextBullet = MinTimeBetweenBullets;
		}

		if (liveCount <= 0 && mTimeLeftForNextBullet <= 0) {
			base.fire (origin, direction, modifier);
		}

		// The detonation timer starts only when this call put bullets into a previously empty
		// list.
		if (liveCount <= 0 && mLiveBullets.Count > 0) {
			mTimeLeft = MinTimeForDetonation;
		}
	}

	public override void update () {
		base.update ();
		mTimeLeft -= Time.deltaTime;
		mTimeLeftForNextBullet -= Time.deltaTime;
	}

	protected override void onBulletFired (Bullet bullet) {
		bullet.OnBulletDestroyed += onBulletDestroyed;
		mLiveBullets.Add(bullet);
	}

	private void onBulletDestroyed(Bullet bullet) {
		mLiveBullets.Remove(bullet);
	}
}
