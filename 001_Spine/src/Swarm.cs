/*
 * A flying enemy made of a rigidbody centre plus a list of Bug objects that are steered each
 * update to random points on a ring around it. mSwarmState selects the logic: Idle finds a player
 * or follows a master swarm, Attacking keeps re-requesting paths to the player, Retreating flees
 * from a screaming player, and AwaitingReorder brakes and waits for onMasterUpdate. Path requests
 * run through mPathfinding, whose reached callback replaces mPath with tile-centre positions that
 * updateNormalMovement consumes front to back. Damage kills bugs in proportion to lost life, and
 * the swarm is destroyed only after it has finished, canBeDestroyed is set, and every bug is gone.
 */
using UnityEngine;
using System.Collections.Generic;

public class Swarm : Enemy {
	public GameObject _bugPrefab;
	public int BugCount;
	public PlayerDetect _playerDetect;
	public float MinDistForNode;
	public float MinMoveMaxVelocity;
	public float MaxMoveMaxVelocity;
	public float MoveForce;
	public float DirectionInverseForceMultiplier = 0.5f;
	public float StoppedDragForce;
	public float RetreatForce;
	public float RetreatDirectionInverseForceMultiplier = 0.5f;
	public float MinRetreatMaxVelocity;
	public float MaxRetreatMaxVelocity;
	public float MinRetreatDuration;
	public float MaxRetreatDuration;
	public float RetreatStopDuration;
	public float MinIdleBugDistance;
	public float MaxIdleBugDistance;
	public float MinAttackBugDistance;
	public float MaxAttackBugDistance;
	public float MinRetreatBugDistance;
	public float MaxRetreatBugDistance;
	public float MinPathChangeReactionTime;
	public float MaxPathChangeReactionTime;
	public float MinPathFollowReactionTime;
	public float MaxPathFollowReactionTime;

	protected float mVelocity;
	protected Swarm mMaster;
	protected List<Bug> mBugs;

	protected enum SwarmState { Idle, Attacking, Retreating, AwaitingReorder };
	protected SwarmState mSwarmState;
	protected Vector3 mOrigin;
	protected List<Vector3> mPath = new List<Vector3>();
	protected Pathfinding mPathfinding;
	protected float mPathChangeTimeLeft;
	protected Vector2 mRetreatDir;
	protected float mRetreatVelocity;
	protected float mRetreatTimeLeft;

	public bool canBeDestroyed {
		get;
		set;
	}

	/// <summary>
	/// Bugs are created here so they exist before Start, which positions them.
	/// </summary>
	protected override void Awake() {
		base.Awake();
		mPathfinding = new Pathfinding();
		mPathfinding.onPathCanceled += onPathfindingPathCanceled;
		mPathfinding.onPathReached += onPathfindingPathReached;
		mBugs = new List<Bug>();
		for(int i = 0;i < BugCount;++i) {
			GameObject bug = GameObject.Instantiate(_bugPrefab);
			Bug b = bug.GetComponent<Bug>();
			mBugs.Add(b);
		}
	}
	
	protected override void Start() {
		base.Start();
		mOrigin = getCenter();
		mSwarmState = SwarmState.Idle;
		mVelocity = UnityEngine.Random.Range(MinMoveMaxVelocity, MaxMoveMaxVelocity);

		foreach(Bug bug in mBugs) {
			// Bugs are parented to the swarm's parent rather than the swarm, so they move only
			// through moveTo.
			bug.transform.parent = transform.parent;
			bug.transform.position = transform.position + getBugOffset();
		}
	}

	public virtual void setMaster(Swarm master) {
		mMaster = master;
		if(master != null) {
			mPath.Clear();
			mPath.Add(mMaster.getCenter());
		}
	}

	protected virtual Vector3 getBugOffset() {
		float angle = UnityEngine.Random.Range(0.0f, Mathf.PI * 2.0f);
		float radius = 0.0f;
		switch(mSwarmState) {
			case SwarmState.Attacking:
				radius = UnityEngine.Random.Range(MinAttackBugDistance, MaxAttackBugDistance);
				break;
			case SwarmState.Retreating:
				radius = UnityEngine.Random.Range(MinRetreatBugDistance, MaxRetreatBugDistance);
				break;
			default:
				radius = UnityEngine.Random.Range(MinIdleBugDistance, MaxIdleBugDistance);
				break;
		}
		// A random angle on a ring whose radius depends on state, e.g. radius 1 at angle π/2 gives
		// offset (0,1,0).
		return new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0.0f) * radius;
	}

	protected virtual float getBugSpeed() {
		float speed = 0.0f;
		switch(mSwarmState) {
			case SwarmState.Idle:
			case SwarmState.Attacking:
			case SwarmState.AwaitingReorder:
				speed = mVelocity;
				break;
			case SwarmState.Retreating:
				speed = mRetreatVelocity;
				break;
			default:
				break;
		}
		// A swarm velocity of 2 gives bugs a speed of 20.
		return speed * 10.0f;
	}

	public override void fixedUpdate() {
		base.fixedUpdate();

		foreach(Bug b in mBugs) {
			b._renderObject.GetComponent<tk2dSprite>().color = mModifiersAttributes.receiverColor;
		}
	}

	/// <summary>
	/// State logic runs first, so a state change made there already picks the movement branch in
	/// this same call.
	/// </summary>
	protected override void updateLiving() {
		switch(mSwarmState) {
			case SwarmState.Idle:
				this.updateIdle();
				break;
			case SwarmState.Attacking:
				this.updateAttacking();
				break;
			case SwarmState.Retreating:
				this.updateRetreating();
				break;
			case SwarmState.AwaitingReorder:
				break;
			default:
				break;
		}

		switch(mSwarmState) {
			case SwarmState.Idle:
			case SwarmState.Attacking:
				this.updateNormalMovement();
				break;
			case SwarmState.Retreating:
				this.updateRetreatingMovement();
				break;
			case SwarmState.AwaitingReorder:
				mRigidbody.drag = StoppedDragForce;
				break;
			default:
				break;
		}

		this.updateBugs();
	}

	protected virtual void updateIdle() {
		if(mPathfinding.isWaitingForPath()) {
			return;
		}
		// A follower swarm swaps its whole path for the master's current centre each time the
		// timer runs out, and never searches for players itself.
		if(mMaster != null) {
			mPathChangeTimeLeft -= Time.deltaTime;
			if(mPathChangeTimeLeft <= 0.0f) {
				mPathChangeTimeLeft = UnityEngine.Random.Range(MinPathFollowReactionTime, MaxPathFollowReactionTime);
				mPath.Clear();
				mPath.Add(mMaster.getCenter());
			}
			return;
		}
		else if(!mPathfinding.isWaitingForPath()) {
			PlayerController closestPlayer = _playerDetect.getClosestPlayer(getCenter());
			if(closestPlayer != null) {
				mPath.Clear();
				mPathfinding.getPath(this, getCenter(), closestPlayer.getCenterPos());
				mSwarmState = SwarmState.Attacking;
			}
		}
	}

	protected virtual void updateAttacking() {
		if(mMaster != null || mPathfinding.isWaitingForPath()) {
			return;
		}
		PlayerController closestPlayer = _playerDetect.getClosestPlayer(getCenter());
		mPathChangeTimeLeft -= Time.deltaTime;
		// An empty path with no player puts the swarm in AwaitingReorder; otherwise it repaths to
		// the player each time the timer elapses.
		if(mPath.Count <= 0) {
			if(closestPlayer != null) {
				mPathfinding.getPath(this, getCenter(), closestPlayer.getCenterPos());
			}
			else {
				mSwarmState = SwarmState.AwaitingReorder;
			}
		}
		else if(closestPlayer != null && mPathChangeTimeLeft <= 0.0f) {
			mPathfinding.getPath(this, getCenter(), closestPlayer.getCenterPos());
			mPathChangeTimeLeft = UnityEngine.Random.Range(MinPathChangeReactionTime, MaxPathChangeReactionTime);
		}
	}

	protected virtual void updateRetreating() {
		mRetreatTimeLeft -= Time.deltaTime;
		if(mRetreatTimeLeft <= 0.0f) {
			stopRetreating();
		}
	}

	private void stopRetreating() {
		if(mMaster != null) {
			mSwarmState = SwarmState.Idle;
			// The master's centre is appended so a follower heads back to it right away.
			mPath.Add(mMaster.getCenter());
		}
		else {
			mSwarmState = SwarmState.AwaitingReorder;
		}
	}

	protected virtual void updateBugs() {
		// Iterating backwards keeps RemoveAt from skipping the next bug; each live bug gets a new
		// random target point every update.
		for(int i = mBugs.Count - 1;i >= 0;--i) {
			mBugs[i].fixedUpdate();
			if(mBugs[i].shouldDestroy()) {
				Destroy(mBugs[i].gameObject);
				mBugs.RemoveAt(i);
				continue;
			}
			mBugs[i].moveTo(transform.position + getBugOffset(), getBugSpeed());
		}
	}

	protected virtual void onPathReached() {
		//Empty.
	}

	/// <summary>
	/// With no path the stopped drag brakes the body; drag is cleared while following so the force
	/// is not damped.
	/// </summary>
	private void updateNormalMovement() {
		if(mPath.Count <= 0) {
			mRigidbody.drag = StoppedDragForce;
			return;
		}
		mRigidbody.drag = 0.0f;

		this.updateMovement(mPath[0]);
		if(isCloseToNodePosition(mPath[0])) {
			mPath.RemoveAt(0);
			if(mPath.Count <= 0) {
				this.onPathReached();
			}
		}
	}

	private bool isCloseToNodePosition(Vector2 pos) {
		Vector2 diff = (Vector2)getCenter();
		diff -= pos;
		// Squared distances avoid a square root, e.g. MinDistForNode 0.5 accepts any node within a
		// squared distance of 0.25.
		return diff.sqrMagnitude <= MinDistForNode * MinDistForNode;
	}

	private void updateRetreatingMovement() {
		// mRetreatTimeLeft includes RetreatStopDuration, e.g. a 2 second retreat plus 0.5 pushes
		// for 2 seconds and then brakes for the last 0.5.
		if(mRetreatTimeLeft <= RetreatStopDuration) {
			mRigidbody.drag = StoppedDragForce;
			return;
		}
		mRigidbody.drag = 0.0f;

		Vector2 force = mRetreatDir * RetreatForce * mModifiersAttributes.speedMultiplier;
		Vector2 vel = mRigidbody.velocity;
		force += (force - vel) * RetreatDirectionInverseForceMultiplier;
		mRigidbody.AddForce(force);

		float clampedVelocity = mRetreatVelocity * mModifiersAttributes.speedMultiplier;
		if((mRigidbody.velocity.sqrMagnitude) > (clampedVelocity * clampedVelocity)) {
			mRigidbody.velocity = vel.normalized * (clampedVelocity);
		}
	}

	private void updateMovement(Vector3 target) {
		Vector2 dir = ((Vector2)(target - getCenter())).normalized;

		// The steering term pushes toward the gap between force and current velocity, e.g. force
		// (10,0), velocity (0,4) and multiplier 0.5 give (15,-2).
		Vector2 force = dir * MoveForce * mModifiersAttributes.speedMultiplier;
		Vector2 vel = mRigidbody.velocity;
		force += (force - vel) * DirectionInverseForceMultiplier;
		mRigidbody.AddForce(force);

		float clampedVelocity = mVelocity * mModifiersAttributes.speedMultiplier;
		if((mRigidbody.velocity.sqrMagnitude) > (clampedVelocity * clampedVelocity)) {
			mRigidbody.velocity = vel.normalized * (clampedVelocity);
		}
	}

	public Vector3 getOrigin() {
		return mOrigin;
	}

	public override Vector3 getCenter() {
		return transform.position;
	}
 
	public override bool isVisible() {
		foreach(Bug b in mBugs) {
			if(b._renderObject.GetComponent<Renderer>().isVisible) {
				return true;
			}
		}
		return false;
	}

	protected override void updateOverrideRatio(float value) {
		foreach(Bug b in mBugs) {
			if(b.isDead()) {
				// Dead bugs can only fade down, e.g. old 0.6 and new 0.9 give 0.3.
				float old = b._renderObject.GetComponent<Renderer>().material.GetFloat("_OverrideRatio");
				value = Mathf.Max(0.0f, old - Mathf.Abs(old - value));
			}
			b._renderObject.GetComponent<Renderer>().material.SetFloat("_OverrideRatio", value);
		}
	}

	private void onPathfindingPathCanceled() {
		//Empty.
	}

	private void onPathfindingPathReached(List<Pathfinding.PathfindItem> path) {
		mPath.Clear();
		// Tile positions are shifted by half a tile to reach tile centres, z is matched to the
		// swarm, and a first node that is already within reach is dropped.
		Vector3 shift = new Vector3(path[0].tileMap.data.tileSize.x * 0.5f, path[0].tileMap.data.tileSize.y * 0.5f, 0.0f);
		int len = path.Count;
		for(int i = 0;i < len;++i) {
			Vector3 pos = path[i].tileMap.GetTilePosition(path[i].x, path[i].y);
			pos += shift;
			pos.z = transform.position.z;
			mPath.Add(pos);
		}
		PathfindingUtils.smootPath(ref mPath, mMainCollider);
		if(isCloseToNodePosition(mPath[0])) {
			mPath.RemoveAt(0);
		}
	}

	public override void onScreamReached(PlayerController sender) {
		if(IgnorePlayerScream) {
			return;
		}
		// Only a retreating swarm ignores screams, so a new scream does not restart a retreat
		// already in progress.
		switch(mSwarmState) {
			case SwarmState.Idle:
			case SwarmState.Attacking:
			case SwarmState.AwaitingReorder:
				break;
			default:
				return;
		}
		// A pending request is cancelled so its callback cannot refill mPath during the retreat.
		if(mPathfinding.isWaitingForPath()) {
			mPathfinding.cancelPath(this);
		}
		mPath.Clear();
		mRetreatVelocity = UnityEngine.Random.Range(MinRetreatMaxVelocity, MaxRetreatMaxVelocity);
		Vector2 diff = (Vector2)(getCenter() - sender.getCenterPos());
		// When the sender is at the same spot the flee angle is random in [0, π), giving an upward
		// direction.
		float angle = Utils.approximately(diff.x, 0.0f, 0.00001f) && Utils.approximately(diff.y, 0.0f, 0.00001f) ? UnityEngine.Random.Range(0.0f, Mathf.PI) : Mathf.Atan2(diff.y, diff.x);
		mRetreatDir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
		mRetreatTimeLeft = UnityEngine.Random.Range(MinRetreatDuration, MaxRetreatDuration) + RetreatStopDuration;
		mSwarmState = SwarmState.Retreating;
	}

	public override bool shouldDestroy() {
		// Finishing alone is not enough: canBeDestroyed must be set and every bug removed by
		// updateBugs.
		return hasFinished() && canBeDestroyed && !(mBugs.Count > 0);
	}

	public virtual bool hasFinished() {
		return base.shouldDestroy();
	}

	public bool needsReordering() {
		return mSwarmState == SwarmState.AwaitingReorder;
	}

	public bool isRetreating() {
		return mSwarmState == SwarmState.Retreating;
	}

	/// <summary>
	/// A swarm with no master paths to the closest player, or back to its origin when there is
	/// none, after cancelling any pending request; a follower returns to Idle unless it is
	/// retreating.
	/// </summary>
	public void onMasterUpdate(PlayerController closestPlayer) {
		if(mMaster == null) {
			Vector3 dest;
			if(closestPlayer != null) {
				mSwarmState = SwarmState.Attacking;
				dest = closestPlayer.getCenterPos();
			}
			else {
				mSwarmState = SwarmState.Idle;
				dest = mOrigin;
			}
			if(mPathfinding.isWaitingForPath()) {
				mPathfinding.cancelPath(this);
			}
			mPathfinding.getPath(this, getCenter(), dest);
		}
		else if(mSwarmState != SwarmState.Retreating) { //So the user can retreat the whole swarm.
			mSwarmState = SwarmState.Idle;
		}
	}

	protected override void die() {
		base.die();
		foreach(Bug b in mBugs) {
			b.dealDamage(b.getLifeLeft());
		}
	}
 
	public override void dealDamage(int damage) {
		base.dealDamage(damage);
		// Bugs die in proportion to lost life, e.g. BugCount 10, Life 100, mLife 35 keeps
		// ceil(3.5)=4 bugs, so 6 of 10 listed bugs take fatal damage.
		float proportionOfLifeLeft = (float)mLife / (float)Life;
		int bugsThatHadToDie = mBugs.Count - Mathf.Min(mBugs.Count, Mathf.CeilToInt(BugCount * proportionOfLifeLeft));
		while(bugsThatHadToDie-- > 0) {
			int index = UnityEngine.Random.Range(0, mBugs.Count);
			mBugs[index].dealDamage(mBugs[index].getLifeLeft());
		}
	}

	public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider) {
		base.onBulletHit(bulletOwner, bulletPosition, damage, collider);
		PlayerController player = bulletOwner == null ? null : bulletOwner.GetComponent<PlayerController>();
		if(player != null) {
			reactToBulletFromPlayer(player);
		}
	}

	/// <summary>
	/// Followers pass the hit up to their master, so only a swarm without a master starts an attack
	/// from it.
	/// </summary>
	protected void reactToBulletFromPlayer(PlayerController player) {
		if(mMaster != null) {
			mMaster.reactToBulletFromPlayer(player);
		}
		else if(!this.isDead() && mSwarmState == SwarmState.Idle) {
			if(this.mPathfinding.isWaitingForPath()) {
				mPathfinding.cancelPath(this);
			}
			mPath.Clear();
			mPathfinding.getPath(this, getCenter(), player.getCenterPos());
			mSwarmState = SwarmState.Attacking;
		}
	}

	protected override void updateDead() {
		base.updateDead();
		// Bugs keep updating after death so they finish dying and are removed, which shouldDestroy
		// requires.
		updateBugs();
	}

	public override bool isAirborne() {
		return true;
	}
}
