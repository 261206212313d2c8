/*
 * A shield is parented to a target, sits at _distance along its local x and rotates around that
 * target. It can swing its angle in random eased steps separated by random pauses, and it damages
 * players inside its attack area on a cooldown. Start chooses the angle mode and calls
 * updateShield, which finds the target's Enemy. When that enemy is killed, the shield spawns
 * particles and gibs and reports itself for destruction. frameUpdate drives the swing and
 * fixedUpdate the damage, and both stop once it is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShieldObject : UpdatableObject {
	enum AngleAnimationState {
		Static = 0,
		Idle,
		Moving
	}

	public GameObject _renderObject;
	public PolygonCollider2D _collider;
	public GameObject _target;
	public GameObject _destroyParticles;
	public GameObject _gibLauncher;
	public PlayerDetect _attackArea;
	public float MeleeAttackDelay;
	public float MeleeDamage;
	[Range(0, 3)]
	public float _distance;
	public float _angle;
	public float _minAngleIncrement;
	public float _maxAngleIncrement;
	public float _minAngleIncrementTime;
	public float _maxAngleIncrementTime;
	public float _minAnglePauseTime;
	public float _maxAnglePauseTime;
	public EaseUtils.EaseType _angleAnimationEaseType;

	AngleAnimationState mAngleAnimationState;
	float mAngleIdleTimeLeft;
	EaseUtils.EaseFunction mAngleAnimEaseFunction;
	float mAngleAnimSrc, mAngleAnimDst, mAngleAnimTime, mAngleAnimTimeLeft;

	Enemy mEnemy;

	bool mDestroyed = false;

	float mLastMeleeAttackTimeLeft;

	protected override void Start() {
		base.Start();

		// Rotation stays static when both increment bounds, or both time bounds, are approximately
		// zero. Otherwise it starts Idle with no wait, so the first swing begins on the first
		// frame.
		if((Utils.approximately(_minAngleIncrement, 0.0f) && Utils.approximately(_maxAngleIncrement, 0.0f)) ||
		   (Utils.approximately(_minAngleIncrementTime, 0.0f) && Utils.approximately(_maxAngleIncrementTime, 0.0f))) {
			mAngleAnimationState = AngleAnimationState.Static;
		} else {
			mAngleAnimationState = AngleAnimationState.Idle;
			mAngleIdleTimeLeft = 0.0f;
			
			mAngleAnimEaseFunction = EaseUtils.getEaseFunction(_angleAnimationEaseType);
		}

		updateShield();

		// mEnemy is set by updateShield, so the kill subscription depends on that call running
		// first.
		if(mEnemy != null)
			mEnemy.onKilled += onEnemyKilled;
	}

	protected override void OnDestroy() {
		if(mEnemy != null)
			mEnemy.onKilled -= onEnemyKilled;
		
		base.OnDestroy();
	}

	void onEnemyKilled(Enemy enemy) {
		mEnemy = null;
		blowUp();
	}

	public void updateShield() {
		// The modulo keeps the sign: 400 becomes 40, and -30 stays -30.
		_angle %= 360;

		mEnemy = null;

		if(_renderObject == null || _collider == null || _target == null)
			return;

		// The Enemy is looked for on the target, then on its direct parent; mEnemy stays null if
		// neither has one.
		mEnemy = getEnemyFromObject(_target);

		// I need the collider to be child of the root so
		// that I can also change child rotation when rotating parent.
		transform.parent = _target.transform;

		Vector3 localPos = _renderObject.transform.localPosition;
		localPos.x = _distance;
		localPos.y = 0.0f;
		_renderObject.transform.localPosition = localPos;

		// The collider offset matches the render offset, so the hit area follows the drawn shield
		// as the parent rotates.
		_collider.offset = new Vector2(_distance, 0.0f);

		transform.localEulerAngles = new Vector3(0.0f, 0.0f, _angle);
	}

	public Enemy getEnemyFromObject(GameObject obj) {
		Enemy retVal = null;

		if(obj != null) {
			retVal = obj.GetComponent<Enemy>();
			if(retVal == null && obj.transform.parent != null) {
				retVal = obj.transform.parent.GetComponent<Enemy>();
			}
		}

		return retVal;
	}

	void blowUp() {
		// This guard means repeated calls spawn the particles and gibs only once.
		if(mDestroyed)
			return;

		Vector3 pos = _renderObject.transform.position;
		Instantiate(_destroyParticles, pos, Quaternion.identity);

		var gibObject = (GameObject)Instantiate(_gibLauncher, pos, Quaternion.identity);
		GibsLauncher gibLauncher = gibObject.GetComponent<GibsLauncher>();
		gibLauncher.launchGibs();

		mDestroyed = true;
	}

	public override void frameUpdate() {
		if(mDestroyed) {
			return;
		}

		switch(mAngleAnimationState) {
			case AngleAnimationState.Static:
				break;

			case AngleAnimationState.Idle:
				mAngleIdleTimeLeft -= Time.deltaTime;
				if(mAngleIdleTimeLeft <= 0.0f) {
					mAngleAnimationState = AngleAnimationState.Moving;

					// Each swing picks a random duration and a random increment. For example, from
					// 40 with an increment of 30 over 0.5 s, t goes from 0 to 1 and the angle
					// eases from 40 to 70. The angle is not wrapped here, so it can grow past 360.
					mAngleAnimTime = mAngleAnimTimeLeft = Random.Range(_minAngleIncrementTime, _maxAngleIncrementTime);
					mAngleAnimSrc = _angle;
					mAngleAnimDst = mAngleAnimSrc + Random.Range(_minAngleIncrement, _maxAngleIncrement);	
				}
				
				break;

			case AngleAnimationState.Moving:
				mAngleAnimTimeLeft -= Time.deltaTime;
				float t = 1.0f - Mathf.Clamp01(mAngleAnimTimeLeft / mAngleAnimTime);

				_angle = mAngleAnimEaseFunction(mAngleAnimSrc, mAngleAnimDst, t);
				transform.localEulerAngles = new Vector3(0.0f, 0.0f, _angle);

				if(mAngleAnimTimeLeft <= 0.0f) {
					mAngleAnimationState = AngleAnimationState.Idle;
					mAngleIdleTimeLeft = Random.Range(_minAnglePauseTime, _maxAnglePauseTime);
				}

				break;
		}
	}

	public override void fixedUpdate() {
		if(!mInitialized || mDestroyed)
			return;

		updateAttack();
	}
	
	void updateAttack() {
		// Contact damage is off when there is no attack area or MeleeDamage is zero.
		if(_attackArea == null || MeleeDamage == 0.0f)
			return;
		
		mLastMeleeAttackTimeLeft -= Time.deltaTime;
		if(mLastMeleeAttackTimeLeft > 0.0f)
			return;
		
		List<PlayerController> list = _attackArea.getPlayerList();
		if(list.Count <= 0) {
			// Reset this so the player gets touch damage right away.
			mLastMeleeAttackTimeLeft = 0.0f;
			return;
		}
		
		// While players are in the area, the cooldown restarts and each listed player takes
		// MeleeDamage rounded down to an integer; for example, 2.7 deals 2.
		mLastMeleeAttackTimeLeft = MeleeAttackDelay;
		
		foreach(PlayerController pc in list) {
			pc.dealDamage(Mathf.FloorToInt(MeleeDamage), transform.position);
		}
	}

	public override bool shouldDestroy() {
		return mDestroyed;
	}
}
