/*
 * A spike wall driven by a state machine. startShaking runs an iTween chain: a delayed shake, then
 * a rip leftward by _ripDistance, then another shake, ending in Ripped and onSpikeWallRipped, with
 * a camera shake sized to each stage. followPath moves the wall point to point around a looping
 * Pathway in fixedUpdate, with velocity eased toward a target. moveBackToStart tweens the wall
 * home and fires onSpikeWallMovedBack. explode spawns particles, destroys the follower, and makes
 * shouldDestroy return true. The iTween callbacks are named as strings, so renaming them breaks
 * the chain.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;

public class BossTempleSpikeWall : UpdatableObject {
	public System.Action onSpikeWallRipped;
	public System.Action onSpikeWallMovedBack;
	public System.Action onSpikeWallLoopedPath;

	public Pathway[] _paths;
	public Pathway _finalPath;

	public float _delayBeforeRipShake;
	public float _beforeRipShakeAmount;
	public float _beforeRipCameraShakeAmount;
	public float _beforeRipShakeTime;

	public float _ripDistance;
	public float _ripSpeed;

	public float _ripShakeAmount;
	public float _ripCameraShakeAmount;
	
	public float _ripShakeTime;

	public float _acceleration;

	public GameObject _follower;

	public GameObject _explosionParticlesPrefab;

	private enum WallState {
		Idle,
		Ripping,
		Ripped,
		FollowingPath,
		MovingBack,
		Exploded
	}

	private WallState mWallState;
	private Vector3 mStartPos;

	private int mCurrPathIndex;
	private int mCurrPathPointIndex;
	private int mStartPathPointIndex;
	private float mVelocity;
	private float mVelocitySrc;
	private float mVelocityDst;
	private float mVelocityTimeTotal;
	private float mVelocityTimeElapsed;
	private bool mReverse;

	protected override void Start() {
		base.Start();

		// This position is both where the rip starts from and where moveBackToStart returns to.
		mStartPos = transform.position;
		mWallState = WallState.Idle;

		mReverse = false;
	}

	protected override void OnDestroy() {
		iTween.Stop(gameObject);

		base.OnDestroy();
	}

	public void startShaking() {
		iTween.Stop(gameObject);
		iTween.ShakePosition(gameObject, iTween.Hash(
			"delay", _delayBeforeRipShake,
			"amount", new Vector3(_beforeRipShakeAmount, _beforeRipShakeAmount, 0),
			"time", _beforeRipShakeTime,
			"oncomplete", "onRipShakeDone"));

		// The camera shake covers the delay as well as the shake itself.
		GameController.getInstance()._gameCameraFollow.addCameraShake(
			_delayBeforeRipShake + _beforeRipShakeTime, Vector2.one * _beforeRipCameraShakeAmount);

		mWallState = WallState.Ripping;
	}

	public void explode() {
		Instantiate(_explosionParticlesPrefab, transform.position, Quaternion.identity);
		Destroy(_follower);

		mWallState = WallState.Exploded;
	}

	public void moveBackToStart() {
		iTween.Stop(gameObject);
		// Speed is the velocity reached while following the path.
		iTween.MoveTo(gameObject, iTween.Hash(
			"position", mStartPos,
			"speed", mVelocity,
			"easetype", iTween.EaseType.easeOutSine,
			"oncomplete", "onMoveBackDone"));

		mWallState = WallState.MovingBack;
	}

	private void onRipShakeDone() {
		// Snapping back to the start removes any offset the shake left before the rip begins.
		transform.position = mStartPos;

		iTween.Stop(gameObject);
		iTween.MoveBy(gameObject, iTween.Hash(
			"amount", new Vector3(-_ripDistance, 0, 0),
			"speed", _ripSpeed,
			"easetype", iTween.EaseType.easeOutQuint,
			"oncomplete", "onRipDone"));

		// Duration is about distance / speed plus a 0.1 s margin, e.g. 3 / 6 + 0.1 = 0.6 s.
		GameController.getInstance()._gameCameraFollow.addCameraShake(
			_ripDistance / _ripSpeed + 0.1f, Vector2.one * _ripCameraShakeAmount);
	}

	private void onRipDone() {
		iTween.Stop(gameObject);
		iTween.ShakePosition(gameObject, iTween.Hash(
			"amount", new Vector3(_ripShakeAmount, _ripShakeAmount, 0),
			"time", _ripShakeTime,
			"oncomplete", "onRippedShakeDone"));

		GameController.getInstance()._gameCameraFollow.addCameraShake(
			_ripShakeTime, Vector2.one * _ripCameraShakeAmount);
	}

	private void onRippedShakeDone() {
		mWallState = WallState.Ripped;

		if(onSpikeWallRipped != null) {
			onSpikeWallRipped();
		}
	}

	private void onMoveBackDone() {
		mWallState = WallState.Idle;

		if(onSpikeWallMovedBack != null) {
			onSpikeWallMovedBack();
		}
	}

	public void followRandomPath(float velocity) {
		followPath(UnityEngine.Random.Range(0, _paths.Length), velocity);
	}

	public void followPath(int pathIndex, float velocity) {
		mCurrPathIndex = pathIndex;
		// Starts at the path point nearest the wall, and velocity restarts from 0, so the wall
		// speeds up from rest.
		mCurrPathPointIndex = _paths[mCurrPathIndex].getClosestPointIndex(transform.position);
		mStartPathPointIndex = mCurrPathPointIndex;
		mVelocity = 0;
		setTargetVelocity(velocity);

		mWallState = WallState.FollowingPath;
	}

	public override void fixedUpdate() {
		switch(mWallState) {
			case WallState.Idle:
				break;

			case WallState.Ripping:
				break;

			case WallState.Ripped:
				break;

			case WallState.FollowingPath:
				updateVelocity();
				float delta = Time.deltaTime;
				// One frame's delta can reach several points: each point reached moves the target
				// on, and the leftover time carries to the next target, e.g. delta 0.02 with the
				// point 0.01 s away leaves 0.01 s.
				while(moveTo(_paths[mCurrPathIndex].getWorldPoint(mCurrPathPointIndex), mVelocity, ref delta)) {
					int pointsCount = _paths[mCurrPathIndex].getPointsCount();
					// Adding pointsCount - 1 with modulo steps back by one, e.g. with 5 points
					// index 0 becomes 4.
					mCurrPathPointIndex = (mCurrPathPointIndex + (mReverse? pointsCount - 1 : 1)) % pointsCount;
					// Fires each time the target index comes back to the starting point, in either
					// direction.
					if(onSpikeWallLoopedPath != null && mCurrPathPointIndex == mStartPathPointIndex) {
						onSpikeWallLoopedPath();
					}
				}
				break;

			case WallState.MovingBack:
				break;
		}
	}

	//returns true when reaching the target, false otherwise
	private bool moveTo(Vector3 targetPos, float velocity, ref float delta) {
		Vector2 dir = targetPos - transform.position;
		// When already within 1e-5 on both axes, it reports arrival and leaves delta unchanged.
		if(Utils.approximately(dir.x, 0, 0.00001f) && Utils.approximately(dir.y, 0, 0.00001f)) {
			return true;
		}

		float mag = dir.magnitude;
		float duration = mag / velocity;

		Vector3 pos = transform.position;
		pos += (Vector3)dir.normalized * Mathf.Min(duration, delta) * velocity;
		transform.position = pos;
		bool done = duration <= delta;
		delta = Mathf.Max(0.0f, delta - duration);

		return done;
	}

	public void setReverse(bool reverse) {
		// Only a real change of direction shifts the target: the index steps once by the old
		// direction, using the same formula as fixedUpdate, before the flag is stored.
		if(mReverse != reverse) {
			int pointsCount = _paths[mCurrPathIndex].getPointsCount();
			mCurrPathPointIndex = (mCurrPathPointIndex + (mReverse? pointsCount - 1 : 1)) % pointsCount;
		}

		mReverse = reverse;
	}

	public bool isReversed() {
		return mReverse;
	}

	public float getCurrentVelocity() {
		return mVelocity;
	}

	public void setTargetVelocity(float target) {
		mVelocitySrc = mVelocity;
		mVelocityDst = target;
		// Ramp time is the velocity change / _acceleration, e.g. from 2 to 6 with acceleration 8
		// takes 0.5 s.
		mVelocityTimeTotal = Mathf.Abs(mVelocityDst - mVelocitySrc) / _acceleration;
		mVelocityTimeElapsed = 0;
	}

	private void updateVelocity() {
		// With a ramp time of 0, the first call still runs: t clamps to 1 and the velocity snaps
		// to the target.
		if(mVelocityTimeElapsed > mVelocityTimeTotal) {
			//don't have to update
			return;
		}

		mVelocityTimeElapsed += Time.deltaTime;
		float t = Mathf.Clamp01(mVelocityTimeElapsed / mVelocityTimeTotal);
		// At the end the velocity is set exactly to the target, avoiding easing rounding.
		mVelocity = (mVelocityTimeElapsed >= mVelocityTimeTotal)? mVelocityDst : EaseUtils.easeInOutExpo(mVelocitySrc, mVelocityDst, t);
	}

	public override bool shouldDestroy() {
		return mWallState == WallState.Exploded;
	}
}
