/*
 * A boss eye that slides along a Pathway, opens and closes, and sends damage on to the boss only
 * while it is open. slideDistance and slideToY both reduce to slideToPercentage, which sets up a
 * timed, eased move that fixedUpdate carries out. The state goes Moving, then MoveDone, then Idle,
 * and onSlideDone fires on the tick after the move ends. Hits while the eye is closed play an
 * invulnerable sound instead of dealing damage.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;

public class BossTempleEye : DamageReceiver {
	public System.Action onEyeOpen;
	public System.Action onSlideDone;

	[HideInInspector]
	public BossTemple _bossTemple;

	public GameObject _eyeClosed;
	public GameObject _eyeOpen;
	public Pathway _pathLimits;
	public ParticleSystem _callParticles;

	private enum EyeState {
		Idle,
		Moving,
		MoveDone
	}

	private EyeState mEyeState;
	/// <summary>
	/// Position along the path as a fraction of its total length, 0 to 1; it defaults to 0, so
	/// slides measure from the path start until the first move.
	/// </summary>
	private float mCurrPercentage;
	private float mSrcPercentage;
	private float mDstPercentage;
	private float mTotalTime;
	private float mTimeElapsed;

	protected override void Awake() {
		base.Awake();

		_callParticles.Stop(true);
	}

	protected override void Start() {
		base.Start();

		_eyeOpen.SetActive(false);
		_eyeClosed.SetActive(true);
		mEyeState = EyeState.Idle;
	}

	public void open() {
		_eyeOpen.SetActive(true);
		_eyeClosed.SetActive(false);

		if(onEyeOpen != null) {
			onEyeOpen();
		}
	}

	public void close() {
		_eyeOpen.SetActive(false);
		_eyeClosed.SetActive(true);
	}

	public void stopSliding() {
		mEyeState = EyeState.Idle;
	}

	/// <summary>
	/// Near an end (within minDistance) the direction is forced away from that end; otherwise it is
	/// random. Example: length 10, current 0.1 gives distance 1; with minDistance 2 it goes forward
	/// by a random 2 to min(max, 9), and a roll of 4 gives 5/10 = 0.5.
	/// </summary>
	public void slideDistance(float minDistance, float maxDistance, float speed) {
		float totalLength = _pathLimits.getTotalLength();
		float distance = mCurrPercentage * totalLength;

		//get direction
		float pivotDistance;
		if(distance <= minDistance) {
			pivotDistance = 1;
		} else if(totalLength - distance <= minDistance) {
			pivotDistance = -1;
		} else {
			// Mathf.Sign returns 1 for 0, so a zero roll counts as forward.
			pivotDistance = Mathf.Sign(UnityEngine.Random.Range(-1.0f, 1.0f));
		}

		//get movement amount
		float movementDistance;
		if(pivotDistance > 0.0f) {
			movementDistance = UnityEngine.Random.Range(minDistance, Mathf.Min(maxDistance, totalLength - distance));
		} else {
			movementDistance = UnityEngine.Random.Range(minDistance, Mathf.Min(maxDistance, distance));
		}

		//slide to distance
		float dst = distance + movementDistance * pivotDistance;
		slideToPercentage(dst / totalLength, speed);
	}

	public void slideToY(float y, float speed) {
		int pointsCount = _pathLimits.getPointsCount();

		float dstPercentage = 0;

		Vector2 pt0 = _pathLimits.getWorldPoint(0);
		Vector2 pt1 = _pathLimits.getWorldPoint(pointsCount - 1);

		// A y beyond the first point, on the side away from the last point, clamps to 0; a y
		// beyond the last point clamps to 1.
		if((y < pt0.y && pt0.y < pt1.y) ||
		   (y > pt0.y && pt0.y > pt1.y)) {
			dstPercentage = 0;
		} else if((y > pt1.y && pt1.y > pt0.y) ||
				  (y < pt1.y && pt1.y < pt0.y)) {
			dstPercentage = 1;
		} else {
			//find pivot segment that contains the eye
			float totalLength = _pathLimits.getTotalLength();

			float lengthTotal = 0;
			pt1 = pt0;
			// Walks the segments in order and stops at the first one whose y span contains y,
			// adding up the lengths of the segments before it.
			for(int i = 1; i < pointsCount; i++) {
				Vector2 pt2 = _pathLimits.getWorldPoint(i);

				float min = Mathf.Min(pt1.y, pt2.y);
				float max = Mathf.Max(pt1.y, pt2.y);

				if(max >= y && min <= y) {
					//solve (y - pt1.y) / (pt2.y - pt1.y) = (x - pt1.x) / (pt2.x - pt1.x)
					float ratio = (y - pt1.y) / (pt2.y - pt1.y);
					float x = pt1.x + (pt2.x - pt1.x) * ratio;

					Vector2 pointOnPath = new Vector2(x, y);
					// Example: segments of length 3 and 4 (total 7), with y halfway along the
					// second, give (3 + 2) / 7.
					dstPercentage = (lengthTotal + (pointOnPath - pt1).magnitude) / totalLength;
					break;
				}

				lengthTotal += (pt2 - pt1).magnitude;
				pt1 = pt2;
			}
		}

		slideToPercentage(dstPercentage, speed);
	}

	/// <summary>
	/// Duration is distance / speed, e.g. a change of 0.25 on a path of length 8 is 2 units, and at
	/// speed 4 that takes 0.5 s. A change of almost zero goes straight to MoveDone, so onSlideDone
	/// still fires.
	/// </summary>
	public void slideToPercentage(float percentage, float speed) {
		mSrcPercentage = mCurrPercentage;
		mDstPercentage = percentage;

		float percentageDif = Mathf.Abs(mDstPercentage - mSrcPercentage);
		if(Utils.approximately(percentageDif, 0.0f, 0.00001f)) {
			mEyeState = EyeState.MoveDone;
		} else {
			float totalLength = _pathLimits.getTotalLength();

			//speed = distance / time
			float dif = percentageDif * totalLength;
			mTotalTime = dif / speed;

			mTimeElapsed = 0;

			mEyeState = EyeState.Moving;
		}
	}

	/// <summary>
	/// Closing the eye makes it invulnerable while calling; emission is turned on for the particle
	/// system and for each of its direct children.
	/// </summary>
	public void startCalling() {
		close();

		_callParticles.Play(true);
		_callParticles.enableEmission = true;
		for(int i = _callParticles.transform.childCount - 1; i >= 0; i--) {
			_callParticles.transform.GetChild(i).GetComponent<ParticleSystem>().enableEmission = true;
		}
	}

	/// <summary>
	/// Reopening fires onEyeOpen. Only emission is turned off, so particles already emitted play
	/// out.
	/// </summary>
	public void stopCalling() {
		open();
		_callParticles.enableEmission = false;
		for(int i = _callParticles.transform.childCount - 1; i >= 0; i--) {
			_callParticles.transform.GetChild(i).GetComponent<ParticleSystem>().enableEmission = false;
		}
	}

	public override void fixedUpdate() {
		switch(mEyeState) {
			case EyeState.Idle:
				break;

			case EyeState.Moving:
				mTimeElapsed += Time.deltaTime;
				// Clamp01 keeps the eased value between source and destination once elapsed time
				// overshoots.
				mCurrPercentage = EaseUtils.easeInOutSine(mSrcPercentage, mDstPercentage, Mathf.Clamp01(mTimeElapsed / mTotalTime));

				setPosition(_pathLimits.getWorldPointAt(mCurrPercentage));

				if(mTimeElapsed >= mTotalTime) {
					mEyeState = EyeState.MoveDone;
				}
				break;

			// MoveDone lasts one tick, so the callback runs once and the eye then rests in Idle.
			case EyeState.MoveDone:
				mEyeState = EyeState.Idle;
				if(onSlideDone != null) {
					onSlideDone();
				}
				break;
		}
	}

	private void setPosition(Vector2 pos) {
		Vector3 newPos = pos;
		newPos.z = transform.position.z;
		transform.position = newPos;
	}

	public bool isOpen() {
		// activeInHierarchy also checks the parents, so if the eye object itself is inactive, this
		// reports closed.
		return !_eyeClosed.activeInHierarchy && _eyeOpen.activeInHierarchy;
	}

	/// <summary>
	/// Vulnerable hits go to the boss with the original arguments; others only play the
	/// invulnerable sound at the bullet's position.
	/// </summary>
	public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider) {
		if(isVulnerable()) {
			_bossTemple.onBulletHit(bulletOwner, bulletPosition, damage, collider);
		} else {
			AudioManager.playOneShot(EffectsPrefabsManager.getInstance().getInvulnerableHitSound(), (Vector2)bulletPosition, true);
		}
	}

	public override void onBulletHit(Bullet bullet, Collider2D collider) {
		onBulletHit(bullet.Owner, bullet.transform.position, bullet.Damage, collider);
	}

	public override void onScreamReached(PlayerController sender) {
		_bossTemple.onScreamReached(sender);
	}

	public override void onHealthTaken(int amount) {
		_bossTemple.onHealthTaken(amount);
	}

	public override bool isVulnerable() {
		return isOpen();
	}

	/// <summary>
	/// Player calls, healing, kill and modifiers have no effect on the eye, and shouldDestroy
	/// always returns false.
	/// </summary>
	public override void onPlayerCallReached(PlayerController sender, bool shake) {}
	public override void onHealthGiven(int amount) {}
	public override void kill(KillReason reason) {}
	public override bool canAttachModifier() { return false; }
	public override void onModifierAttached(Modifier modifier) {}
	public override bool shouldDestroy() { return false; }
}
