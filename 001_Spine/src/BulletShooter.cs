/*
 * Spawns a row of animated floaters, one per point of this object's EdgeCollider2D, and makes them
 * fire volleys of bullets at `_target`. The scene's `_floaterAnimation` sits on path point 0 and
 * is cloned for every other point. Only that first floater reports animation events and
 * completions, so its timing drives the whole row. A state machine counts down `Delay` (later
 * `TimeBetweenWaves`), then plays "shoot" on all floaters. It then waits for the "fire" event and
 * fires `ShotCount` volleys spaced by `TimeBetweenShots`. Every skeleton update turns each floater
 * toward the target, aims its nozzle and stores the weapon bone's world position as that floater's
 * muzzle.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
public class BulletShooter : UpdatableObject
{
	public GameObject _bulletPrefab;
	public Transform _target;
	public SkeletonAnimation _floaterAnimation;
	public float Delay;
	public float BulletVelocity;
	public float TimeBetweenShots;
	public float TimeBetweenWaves;
	public int ShotCount;

	enum ShooterState
	{
		Waiting,
		WaitForFireAnimation,
		Firing,
		Done
	};

	ShooterState mShooterState;
	/// <summary>
	/// Path points in world space, converted once in Start; the count sets how many floaters, fire
	/// points and bullets per volley there are.
	/// </summary>
	List<Vector3> mPath;
	float mTimeLeft;
	SkeletonAnimation[] mFloaters;
	/// <summary>
	/// Filled by onUpdateSkeleton from each floater's "weapon" bone and read when a volley fires,
	/// so it lags the animation by at most one skeleton update.
	/// </summary>
	Vector3[] mFirePoints;
	int mCurrCount;

	protected override void Start()
	{
		base.Start();

		mPath = new List<Vector3>();
		EdgeCollider2D edgeCollider = GetComponent<EdgeCollider2D>();
		foreach (Vector2 p in edgeCollider.points)
		{
			mPath.Add(transform.TransformPoint(p));
		}
		mTimeLeft = Delay;

		mCurrCount = 0;

		int count = mPath.Count;
		mFirePoints = new Vector3[count];

		mFloaters = new SkeletonAnimation[count];
		// Slot 0 reuses the scene instance; only it gets the Event and Complete handlers below, so
		// its "fire" event starts firing for all floaters.
		mFloaters[0] = _floaterAnimation;

		_floaterAnimation.state.Event += new Spine.AnimationState.EventDelegate(onEvent);
		_floaterAnimation.transform.position = mPath[0];
		_floaterAnimation.UpdateWorld += new UpdateBonesDelegate(onUpdateSkeleton);
		_floaterAnimation.state.Complete += new Spine.AnimationState.CompleteDelegate(onAnimationComplete);
		for (int i = 1; i < count; i++)
		{
			GameObject floaterGO = (GameObject)Instantiate(_floaterAnimation.gameObject);
			mFloaters[i] = floaterGO.GetComponent<SkeletonAnimation>();
			mFloaters[i].transform.position = mPath[i];
			mFloaters[i].UpdateWorld += new UpdateBonesDelegate(onUpdateSkeleton);
		}
		// Track 0 carries the body or shoot animation and track 1 the looping wing flap, so
		// playing "shoot" on track 0 leaves the wings flapping.
		setAnimation(0, "idle_body", true);
		setAnimation(1, "wings_flap", true);

		mShooterState = ShooterState.Waiting;
	}

	void setAnimation(int trackIndex, string animationName, bool loop)
	{
		int count = mFloaters.Length;
		for (int i = 0; i < count; i++)
		{
			mFloaters[i].state.SetAnimation(trackIndex, animationName, loop);
		}
	}

	void onEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
	{
		switch (e.Data.Name)
		{
		case "fire":
			// it started firing
			mShooterState = ShooterState.Firing;
			mTimeLeft = 0;
			mCurrCount = 0;
			break;
		default:
			break;
		}
	}

	void onUpdateSkeleton(SkeletonRenderer skeletonRenderer)
	{
		Vector3 scale = skeletonRenderer.transform.localScale;
		// Mirrors the floater toward the target while keeping its scale size, e.g. target x = 3
		// and floater x = 5 give sign -1 and a flipped sprite; Mathf.Sign returns 1 when both are
		// equal.
		scale.x = Mathf.Abs(scale.x) * Mathf.Sign(_target.position.x - skeletonRenderer.transform.position.x);
		skeletonRenderer.transform.localScale = scale;

		Spine.Bone nozzleBone = skeletonRenderer.skeleton.FindBone("nozzle");
		if (nozzleBone != null)
		{
			float angle = 0;
			angle = Utils.getAngleForTarget(skeletonRenderer.gameObject, nozzleBone, _target.position);
			nozzleBone.Rotation = angle;
			// Spine bone rotation is local, so the parent's world rotation is subtracted to turn
			// the computed angle into one relative to the parent.
			nozzleBone.Rotation -= nozzleBone.Parent.WorldRotation;
		}

		// Every floater shares this handler, so the renderer's position in mFloaters picks which
		// fire point to update.
		int index = Array.FindIndex(mFloaters, obj => obj == skeletonRenderer as SkeletonAnimation);
		Spine.Bone firePointBone = skeletonRenderer.skeleton.FindBone("weapon");
		if (firePointBone != null)
		{
			mFirePoints[index] = skeletonRenderer.transform.TransformPoint(
				new Vector3(firePointBone.WorldX, firePointBone.WorldY, 0));
		}
	}

	void onAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
	{
		// Once the non-looping "shoot" on track 0 ends, all floaters go back to the looping idle.
		if (trackIndex == 0 && !state.GetCurrent(trackIndex).loop)
		{
			setAnimation(0, "idle_body", true);
		}
	}

	public override void fixedUpdate()
	{
		switch (mShooterState)
		{
		case ShooterState.Waiting:
			mTimeLeft -= Time.deltaTime;
			if (mTimeLeft <= 0)
			{
				mShooterState = ShooterState.WaitForFireAnimation;
				// start shoot
				setAnimation(0, "shoot", false);
			}
			break;
		case ShooterState.WaitForFireAnimation:
			break;
		case ShooterState.Firing:
			mTimeLeft -= Time.deltaTime;
			// At most one volley per tick; each fires one bullet from every floater's stored fire
			// point.
			if (mTimeLeft <= 0)
			{
				// shot!
				int count = mPath.Count;
				for (int i = 0; i < count; i++)
				{
					fireBullet(mFirePoints[i]);
				}
				mTimeLeft = TimeBetweenShots;

				mCurrCount++;
			}
			// E.g. ShotCount 3 and TimeBetweenShots 0.2 give volleys at 0, 0.2 and 0.4 s after the
			// fire event; the wait for the next wave then starts.
			if (mCurrCount >= ShotCount)
			{
				mShooterState = ShooterState.Waiting;
				mTimeLeft = TimeBetweenWaves;
			}
			break;
		case ShooterState.Done:
		break;
		}
	}

	void fireBullet(Vector3 pos)
	{
		GameObject bulletGO = (GameObject)Instantiate(_bulletPrefab);
		bulletGO.transform.position = pos;

		// Aims each bullet straight from its own muzzle at the target's current position; the
		// conversion to Vector2 drops z.
		Vector2 normalizedVelocity = (_target.transform.position - pos).normalized;
		Bullet bullet = bulletGO.GetComponent<Bullet>();
		bullet.setVelocity(normalizedVelocity * BulletVelocity);

		// muzzle
		playFireEffect(normalizedVelocity, pos);
	}

	void playFireEffect(Vector2 direction, Vector3 pos)
	{
		// Atan2 measures from the +x axis, so direction (0,1) gives 0 degrees and (1,0) gives -90.
		float rotation = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90;
		SimpleAnimationController.getInstance().playAnimationAt(SimpleAnimationController.AnimationType.EnemyMuzzle,
		                                                        "enemy_muzzle", pos, rotation, 1f);
	}

	public override bool shouldDestroy()
	{
		// The update system never removes the shooter; it keeps cycling between waves.
		return false;
	}
}
