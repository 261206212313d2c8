/*
 * Runs a carriable orb key that players summon, catch, drop and deliver to a door, using a state
 * enum that moves from Idle through Waiting and Caught to FlyingToTarget and then Placed, or to
 * Lost. fixedUpdate sets the visibility of both indicators for each state and runs the catch
 * countdown in Waiting; once the orb has left Idle it also runs shaking and following on every
 * step. onCaught destroys the Rigidbody2D, and drop rebuilds it from the mass, drag and gravity
 * scale saved in Awake, so the physics code checks mRigidbody for null. Player calls reach
 * onPlayerCallReached, which either shakes the orb or sets up a path: a single point when the
 * player is close, or an asynchronous Pathfinding request whose result arrives in
 * onPathfindingPathReached. KeyManager is told of each catch, drop, use and destruction, and Start
 * removes the orb when KeyManager reports a state other than Idle.
 */
using UnityEngine;
using System.Collections.Generic;

public class OrbKey : Carriable {

	/// <summary>
	/// shouldDestroy is true only for Placed and Lost, and canBeCatched accepts only Idle and
	/// Waiting.
	/// </summary>
	private enum OrbState {
		Idle,
		Waiting,
		Caught,
		FlyingToTarget,
		Placed,
		Lost
	}


	public ScriptTrigger _onOrbKeyCaughtTrigger;

	public float DelayAfterDrop = 0.5f;
	public float DropForce = 500.0f;
	public string _doorId;
	public GameObject _renderObject;
	public GameObject _destroyParticles;
	public GameObject _UIIndicatorPrefab;
	public GameObject _worldIndicatorPrefab;
	public ParticleSystem _moveParticles;
	public ParticleSystem _droppedParticles;
	public GameObject _startMoveParticles;

	public float FollowCheckTime = 0.2f;
	public float FollowMaxSpeed = 3.0f;
	public float FollowForce = 40.0f;
	public float FollowMinDistanceToNode = 0.7f;
	public float FollowDirectionInverseForceMultiplier = 0.5f;

	public float ShakeCheckTime = 0.2f;
	public float ShakeMaxAmount = 0.1f;

	public float _timeToCatch = 5.0f;

	public bool _startLevitating;


	/// <summary>
	/// Not serialized and hidden in the inspector; if code sets it before Start runs, the
	/// KeyManager state check is skipped.
	/// </summary>
	[System.NonSerialized]
	[HideInInspector]
	public bool _skipStateCheck;


	private OrbState mOrbState;
	/// <summary>
	/// Post-drop delay that counts down in Waiting; canBeCatched refuses a catch until it reaches
	/// zero.
	/// </summary>
	private float mTimeLeft;
	private float mFollowTimeLeft;
	private float mShakeTimeLeft;
	private Pathfinding mPathfinding;
	private List<Vector2> mPath;
	private PlayerController mFollowingPlayer;
	private Rigidbody2D mRigidbody;
	private CircleCollider2D mCollider;
	/// <summary>
	/// Saved in Awake before _startLevitating zeroes gravity, so drop and updateFollowing restore
	/// the original gravity rather than zero.
	/// </summary>
	private float mGravityScale;
	private float mMass;
	private float mDrag;
	/// <summary>
	/// Seconds left before a Waiting orb is lost; both indicators display it, and drop resets it to
	/// _timeToCatch.
	/// </summary>
	private float mTimeLeftToCatch;
	private UIKeyIndicator mUIKeyIndicator;
	private WorldKeyIndicator mWorldKeyIndicator;
	private Renderer mRenderer;


	/*********
	* PUBLIC
	*********/
	/* UNITY */
	protected override void Awake() {
		base.Awake();

		mRigidbody = GetComponent<Rigidbody2D>();
		mCollider = GetComponent<CircleCollider2D>();
		mRenderer = _renderObject.GetComponent<Renderer>();

		mPath = new List<Vector2>();
		mPathfinding = new Pathfinding();
		mPathfinding.onPathCanceled += onPathfindingPathCanceled;
		mPathfinding.onPathReached += onPathfindingPathReached;
		mPathfinding.setUseDiagonals(false);

		mOrbState = OrbState.Idle;
		mTimeLeft = 0.0f;
		mTimeLeftToCatch = _timeToCatch;

		mGravityScale = mRigidbody.gravityScale;
		mMass = mRigidbody.mass;
		mDrag = mRigidbody.drag;
		if (_startLevitating) {
			mRigidbody.gravityScale = 0;
		}


		Vector3 pos = transform.position;
		pos.z = -1.0f;
		transform.position = pos;
		// Both systems start playing with emission off, so the rest of the class starts and stops
		// particles by toggling enableEmission alone.
		_moveParticles.enableEmission = false;
		_droppedParticles.enableEmission = false;
		_moveParticles.Play(true);
		_droppedParticles.Play(true);
	}

	protected override void Start() {
		// Returns before base.Start and createIndicators, so an orb removed here has no
		// indicators, and OnDestroy's null check covers that case.
		if (!_skipStateCheck) {
			KeyManager.KeyState state = KeyManager.getInstance().getKeyState(this);
			if (state != KeyManager.KeyState.Idle) {
				Object.Destroy(gameObject);
				return;
			}
		}

		base.Start();

		createIndicators();
	}

	protected override void OnDestroy() {
		// Only the world indicator is parented to the orb, so the free-standing UI indicator has
		// to be destroyed here.
		if (mUIKeyIndicator != null) {
			Object.Destroy(mUIKeyIndicator.gameObject);
		}

		base.OnDestroy();
	}

	private void createIndicators() {
		GameObject tempObj = Object.Instantiate(_UIIndicatorPrefab) as GameObject;
		mUIKeyIndicator = tempObj.GetComponent<UIKeyIndicator>();

		tempObj = Object.Instantiate(_worldIndicatorPrefab) as GameObject;
		mWorldKeyIndicator = tempObj.GetComponent<WorldKeyIndicator>();
		// The world indicator becomes a child sitting one unit above the orb and slightly in front
		// of it.
		mWorldKeyIndicator.transform.parent = transform;
		mWorldKeyIndicator.transform.localPosition = new Vector3(0.0f, 1.0f, -0.2f);

		mUIKeyIndicator.setTarget(this);
		mWorldKeyIndicator.setTarget(this);
	}

	public float getTimeLeftToCatch() {
		return mTimeLeftToCatch;
	}


	public override void fixedUpdate() {
		switch (mOrbState) {
			case OrbState.Idle: {
				mWorldKeyIndicator.hide();
				mUIKeyIndicator.hide();
			}
			break;

			case OrbState.Waiting: {
				// In Waiting, mTimeLeft is clamped at zero while the catch timer keeps falling;
				// with _timeToCatch 5 the orb calls destroyKey after 5 seconds without a catch.
				// The screen arrow is shown only while the orb's renderer is off every camera.
				mTimeLeft -= Time.deltaTime;
				if (mTimeLeft <= 0.0f) {
					mTimeLeft = 0.0f;
				}

				mTimeLeftToCatch -= Time.deltaTime;
				if (mTimeLeftToCatch <= 0.0f) {
					destroyKey();
				} else {
					mWorldKeyIndicator.show();
					if (mRenderer.isVisible) {
						mUIKeyIndicator.hide();
					} else {
						mUIKeyIndicator.show();
					}
				}
			}
			break;

			case OrbState.Caught: {
				mWorldKeyIndicator.hide();
				mUIKeyIndicator.hide();
			}
			break;

			case OrbState.FlyingToTarget: {
				mWorldKeyIndicator.hide();
				mUIKeyIndicator.hide();
			}
			break;

			case OrbState.Placed: {
				mWorldKeyIndicator.hide();
				mUIKeyIndicator.hide();
			}
			break;

			case OrbState.Lost: {
				mWorldKeyIndicator.hide();
				mUIKeyIndicator.hide();
			}
			break;
		}

		// This also runs in Caught, FlyingToTarget, Placed and Lost; updateFollowing exits early
		// there because the rigidbody has been removed.
		if (mOrbState != OrbState.Idle) {
			updateShaking();
			updateFollowing();
		}
	}

	public override bool shouldDestroy() {
		return mOrbState == OrbState.Placed || mOrbState == OrbState.Lost;
	}


	public override void onCaught(PlayerController parent) {
		stopShaking();

		// Cancels any pending path request and clears queued points so nothing steers the orb
		// while it is carried.
		mPathfinding.cancelPath(this);
		mPath.Clear();

		gameObject.layer = LayerMask.NameToLayer("Water");

		mRigidbody.velocity = Vector2.zero;
		mRigidbody.angularVelocity = 0.0f;
		// Object.Destroy takes effect later in the frame, so the field is nulled at once to make
		// later checks treat the body as gone.
		Object.Destroy(mRigidbody);
		mRigidbody = null;

		mOrbState = OrbState.Caught;

		_moveParticles.enableEmission = false;
		_droppedParticles.enableEmission = false;

		// KeyManager is notified first, then the optional catch trigger fires.
		KeyManager.getInstance().onKeyCaught(this, parent.getPlayerIndex());


		if (_onOrbKeyCaughtTrigger != null) {
			_onOrbKeyCaughtTrigger.trigger();
		}
	}

	public override void drop() {
		stopShaking();

		gameObject.layer = LayerMask.NameToLayer("Key");
		transform.parent = null;
		// A new body is built from the saved values, with rotation frozen and continuous
		// collision, so a levitating start is not restored after a drop.
		mRigidbody = gameObject.AddComponent<Rigidbody2D>();
		mRigidbody.mass = mMass;
		mRigidbody.drag = mDrag;
		mRigidbody.gravityScale = mGravityScale;
		mRigidbody.constraints = RigidbodyConstraints2D.FreezeRotation;
		mRigidbody.interpolation = RigidbodyInterpolation2D.Interpolate;
		mRigidbody.collisionDetectionMode = CollisionDetectionMode2D.Continuous;

		mOrbState = OrbState.Waiting;

		// The orb enters Waiting with a catch delay of DelayAfterDrop, an upward impulse of
		// DropForce and a full catch timer.
		mTimeLeft = DelayAfterDrop;
		mRigidbody.velocity = Vector2.zero;
		mRigidbody.angularVelocity = 0.0f;
		mRigidbody.AddForce(new Vector2(0.0f, DropForce));

		_moveParticles.enableEmission = false;
		_droppedParticles.enableEmission = true;

		mTimeLeftToCatch = _timeToCatch;

		//flip arrows depending on object scale
		float scaleSignX = Mathf.Sign(transform.lossyScale.x);
		Vector3 arrowScale = mWorldKeyIndicator.transform.localScale;
		arrowScale.x = Mathf.Abs(arrowScale.x) * scaleSignX;
		mWorldKeyIndicator.transform.localScale = arrowScale;
		mWorldKeyIndicator._maxScale.x = Mathf.Abs(mWorldKeyIndicator._maxScale.x) * scaleSignX;

		KeyManager.getInstance().onKeyDropped(this, -1);
	}

	/// <summary>
	/// Left empty, so this call does nothing for an orb.
	/// </summary>
	public override void destroyObject() {
	}


	/// <summary>
	/// Called by a door's unlock; the body may already be gone if the orb was caught. After this,
	/// updateFollowing no longer moves the orb, which leaves the door's tween free to position it.
	/// </summary>
	public void prepareToFly() {
		if (mRigidbody != null) {
			_moveParticles.enableEmission = false;

			mRigidbody.velocity = Vector2.zero;
			mRigidbody.angularVelocity = 0.0f;
			Object.Destroy(mRigidbody);
			mRigidbody = null;
		}

		mOrbState = OrbState.FlyingToTarget;

		KeyManager.getInstance().onKeyUsed(this, -1);
	}

	/// <summary>
	/// Called when the door's tween finishes; Placed makes shouldDestroy return true.
	/// </summary>
	public void onPlaced() {
		mOrbState = OrbState.Placed;
	}

	/// <summary>
	/// Timeout path: the orb becomes Lost, spawns destroy particles at its position, hides both
	/// indicators and reports itself to KeyManager.
	/// </summary>
	public void destroyKey() {
		if (mRigidbody != null) {
			mRigidbody.velocity = Vector2.zero;
			mRigidbody.angularVelocity = 0.0f;
			Object.Destroy(mRigidbody);
			mRigidbody = null;
		}

		gameObject.layer = LayerMask.NameToLayer("Water");
		transform.parent = null;
		mOrbState = OrbState.Lost;

		GameObject tempObj = Object.Instantiate(_destroyParticles) as GameObject;
		tempObj.transform.position = transform.position;

		mWorldKeyIndicator.hide();
		mUIKeyIndicator.hide();

		KeyManager.getInstance().onKeyDestroyed(this);
	}

	public override string getDoorId() {
		return _doorId;
	}

	/// <summary>
	/// Idle orbs can always be caught; Waiting orbs only after DelayAfterDrop, for example 0.5
	/// seconds after a drop.
	/// </summary>
	public override bool canBeCatched() {
		switch (mOrbState) {
			case OrbState.Idle:
				return true;

			case OrbState.Waiting:
				return (mTimeLeft <= 0.0f);
		}

		return false;
	}

	public override bool destroyWhenCatching() {
		return false;
	}

	public override void onPlayerCallReached(PlayerController sender, bool doShake) {
		if (doShake) {
			shake();
		} else {
			followPlayer(sender);
		}
	}


	/**********
	* PRIVATE
	**********/
	private void shake() {
		// Shaking an Idle orb moves it to Waiting, which starts the catch countdown. A Waiting orb
		// that is following is left alone, and every other state returns without shaking.
		switch (mOrbState) {
			case OrbState.Idle:
				mOrbState = OrbState.Waiting;
				break;

			case OrbState.Waiting: {
				//are we following a player? then don't shake
				if (mPathfinding.isWaitingForPath() || mPath.Count > 0 || mFollowTimeLeft > 0.0f) {
					return;
				}
			}
			break;

			default:
				return;
		}

		// updateShaking counts this down and recentres the orb when it expires.
		mShakeTimeLeft = ShakeCheckTime;
	}

	private void followPlayer(PlayerController player) {
		// Only Idle and Waiting orbs follow; a follow call also moves an Idle orb into Waiting.
		switch (mOrbState) {
			case OrbState.Idle:
			case OrbState.Waiting:
				break;

			case OrbState.Caught:
			case OrbState.FlyingToTarget:
			case OrbState.Placed:
			case OrbState.Lost:
				return;
		}

		mOrbState = OrbState.Waiting;

		// While a request is pending or points remain, the current path is kept and only the
		// follow timer is refreshed.
		if (mPathfinding.isWaitingForPath() || mPath.Count > 0) {
			//nothing
		} else {
			mFollowingPlayer = null;

			Vector2 playerPos = player.getCenterPos();
			Vector2 selfPos = transform.position;

			float dist = (playerPos - selfPos).sqrMagnitude;
			int minTileX;
			int minTileY;
			tk2dTileMap tileMap = TileMapManager.getInstance().getTileMapAt(selfPos, out minTileX, out minTileY);
			//close to tile map. i.e. it's either inside or really close to a tile map
			if (tileMap != null && dist <= tileMap.data.tileSize.x * tileMap.data.tileSize.x) {
				mPath.Add(playerPos);
			//not close. calculate a path to the player
			} else {
				mPathfinding.getPath(this, selfPos, playerPos);
				mFollowingPlayer = player;
			}
		}

		// Start-move particles appear only when following begins after the timer has run out and
		// the orb is on the ground.
		if (mFollowTimeLeft <= 0.0f) {
			if (Utils.isTouchingGround(mCollider)) {
				GameObject tempObj = Object.Instantiate(_startMoveParticles) as GameObject;
				Vector3 pos = transform.position;
				pos.z -= 0.2f;
				tempObj.transform.position = pos;
			}
		}

		// Following stops FollowCheckTime after the last call, so the player has to keep calling.
		mFollowTimeLeft = FollowCheckTime;

		stopShaking();
	}

	private void stopShaking() {
		mShakeTimeLeft = 0.0f;
		_renderObject.transform.localPosition = Vector3.zero;
	}

	private void updateShaking() {
		// Each step picks a random x and y offset within ±ShakeMaxAmount and keeps z; once the
		// timer goes negative the orb is recentred.
		mShakeTimeLeft -= Time.deltaTime;
		if (mShakeTimeLeft < 0.0f) {
			stopShaking();
			return;
		}

		_renderObject.transform.localPosition = new Vector3(
			Random.Range(-ShakeMaxAmount, ShakeMaxAmount), 
			Random.Range(-ShakeMaxAmount, ShakeMaxAmount), 
			_renderObject.transform.localPosition.z);
	}

	private void updateFollowing() {
		//wasted during fix update? :(
		if (mRigidbody == null) {
			_moveParticles.enableEmission = false;
			return;
		}

		mFollowTimeLeft -= Time.deltaTime;
		// When following ends, gravity and drag are restored, horizontal velocity is zeroed so the
		// orb drops straight down, and leftover points are cleared.
		if (mFollowTimeLeft <= 0.0f || mPath.Count <= 0) {
			mRigidbody.gravityScale = mGravityScale;
			mRigidbody.drag = mDrag;
			Vector2 velocity = mRigidbody.velocity;
			velocity.x = 0.0f;
			mRigidbody.velocity = velocity;

			mPath.Clear();
			_moveParticles.enableEmission = false;
		} else {
			Vector2 pos = transform.position;
			Vector2 dir = (mPath[0] - pos).normalized;
			Vector2 moveForce = dir * FollowForce;
			Vector2 velocity = mRigidbody.velocity;

			// Adds a correction proportional to force minus velocity: with FollowForce 40, dir
			// (1,0), velocity (2,0) and multiplier 0.5, the force is (40,0)+(38,0)*0.5 = (59,0).
			moveForce += (moveForce - velocity) * FollowDirectionInverseForceMultiplier;

			mRigidbody.AddForce(moveForce);

			// Uses the speed sampled before AddForce, then clamps the body's current velocity to
			// FollowMaxSpeed.
			if (velocity.sqrMagnitude > FollowMaxSpeed * FollowMaxSpeed) {
				mRigidbody.velocity = mRigidbody.velocity.normalized * FollowMaxSpeed;
			}

			mRigidbody.gravityScale = 0.0f;
			mRigidbody.drag = 0.0f;

			Vector2 temp = mPath[0] - pos;
			// A node is popped once within FollowMinDistanceToNode, which is a squared distance of
			// 0.49 for the default 0.7.
			if (temp.sqrMagnitude <= FollowMinDistanceToNode * FollowMinDistanceToNode) {
				mPath.RemoveAt(0);
			}

			_moveParticles.enableEmission = true;
		}
	}

	/* PATHFINDING */
	private void onPathfindingPathCanceled() {
		mFollowingPlayer = null;
	}

	private void onPathfindingPathReached(List<Pathfinding.PathfindItem> path) {
		// Turns each tile into its centre by adding half the first item's tile size, appends the
		// stored player's current centre, and smooths the list against the collider. This reads
		// path[0] and mFollowingPlayer.
		mPath.Clear();

		Vector3 tileSize3 = new Vector3(
			path[0].tileMap.data.tileSize.x * 0.5f, path[0].tileMap.data.tileSize.y * 0.5f, 0.0f);

		foreach (Pathfinding.PathfindItem item in path) {
			Vector3 tileWorldPos = item.tileMap.GetTilePosition(item.x, item.y);
			tileWorldPos += tileSize3;
			tileWorldPos.z = transform.position.z;

			mPath.Add(tileWorldPos);
		}

		mPath.Add(mFollowingPlayer.getCenterPos());
		PathfindingUtils.smootPath(ref mPath, mCollider);

		mFollowingPlayer = null;
	}
}
