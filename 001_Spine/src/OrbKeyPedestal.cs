/*
 * Drives a door pedestal that rises and bobs while a player stands in its activation area and
 * sinks when they leave, until an orb key is placed on it. Start reads the unlocked flag for
 * _doorId from SaveManager; an unlocked pedestal starts levitating with its orb shown and never
 * reacts to players. While locked, fixedUpdate passes the door to player.unlock for the first
 * player in the placement area holding a matching key. unlock tweens the key with iTween, saves at
 * once and starts lifting. The onKeyStartFlying and onKeyPlaced callbacks reparent the key to the
 * pedestal and finish the placement.
 */
using UnityEngine;

public class OrbKeyPedestal : Door {

	private enum PedestalState {
		Resting,
		Lifting,
		Levitating,
		Falling
	}


	public string _doorId;
	public LockedDoor _door;
	public PlayerDetect _playerDetectActivate;
	public PlayerDetect _playerDetectPlace;
	public GameObject _pedestal;
	public GameObject _pedestalOrb;
	public GameObject _orbPlaceParticlesPrefab;

	public float FlyingTime = 1.0f;
	public float TimeBeforeFlying = 0.0f;

	/// <summary>
	/// Taken from the pedestal's local y in Start, not from the inspector.
	/// </summary>
	private float PedestalRestingY;
	public float PedestalLevitatingY = 2.0f;
	public float PedestalLiftingMaxSpeed = 2.0f;
	public float PedestalLiftingAcceleration = 6.0f;
	public float PedestalLevitatingMaxSpeed = 2.0f;
	public float PedestalFallingMaxSpeed = 5.0f;
	public float PedestalFallGravityMultiplier = 5.0f;
	public float PedestalLevitatingMaxDistance = 0.2f;
	public float PedestalLevitatingAcceleration = 3.0f;


	public ScriptTrigger _onUnlockingStartTrigger;


	private PedestalState mPedestalState;
	private float mPedestalVelocity;
	private bool mPedestalLevitatingUp;
	private bool mLocked;


	protected override void Start() {
		base.Start();

		PedestalRestingY = _pedestal.transform.localPosition.y;

		//unlocked from the beginning
		mLocked = SaveManager.getInstance().getInt("door_unlocked_" + _doorId, 0) == 0;
		if (mLocked) {
			_pedestalOrb.SetActive(false);
			mPedestalState = PedestalState.Resting;
		} else {
			_pedestalOrb.SetActive(true);
			Vector3 temp = _pedestal.transform.localPosition;
			temp.y = PedestalLevitatingY;
			_pedestal.transform.localPosition = temp;
			mPedestalState = PedestalState.Levitating;
		}

		//randomize it
		mPedestalLevitatingUp = Random.Range(0.0f, 1.0f) >= 0.5f;
	}


	/// <summary>
	/// Stores the unlocked flag and snaps the pedestal to levitating height with the orb shown,
	/// with no flight.
	/// </summary>
	public void setUnlocked() {
		SaveManager.getInstance().setInt("door_unlocked_" + _doorId, 1);
		_pedestalOrb.SetActive(true);
		Vector3 temp = _pedestal.transform.localPosition;
		temp.y = PedestalLevitatingY;
		_pedestal.transform.localPosition = temp;
		mPedestalState = PedestalState.Levitating;
	}

	//Update using fixedUpdate to fix a funny bug with the player that it doesnt change direction for the pedestal.........
	//...but now the player is shaking......... -_- but at least it works 
	public override void fixedUpdate() {
		if (mLocked) {
			// Standing in the activation area lifts the pedestal, and leaving it drops it. Only
			// the first matching key holder is handled per step.
			if (_playerDetectActivate.getPlayerList().Count > 0) {
				activate();

				//placing a key...?
				foreach (PlayerController player in _playerDetectPlace.getPlayerList()) {
					if (player.hasKey(_doorId)) {
						player.unlock(this);
						break;
					}
				}
			} else {
				deactivate();
			}
		}

		updatePedestal();
	}


	private void updatePedestal() {
		Vector3 pos = _pedestal.transform.localPosition;

		switch (mPedestalState) {
			case PedestalState.Resting: {
				mPedestalVelocity = 0.0f;
				pos.y = PedestalRestingY;
			}
			break;

			case PedestalState.Lifting: {
				//lifting to levitating
				if (pos.y <= PedestalRestingY) {
					pos.y = PedestalRestingY;
					mPedestalVelocity = 0.0f;
				}

				//move
				if (mPedestalVelocity < -0.1f) {
					mPedestalVelocity -= Time.deltaTime * mPedestalVelocity * 10.0f;
				//accelerating
				} else {
					mPedestalVelocity = Mathf.Min(mPedestalVelocity + Time.deltaTime * PedestalLiftingAcceleration, PedestalLiftingMaxSpeed);
				}
				pos.y += mPedestalVelocity * Time.deltaTime;

				// Reaching PedestalLevitatingY hands the current velocity over to the bob.
				if (pos.y >= PedestalLevitatingY) {
					mPedestalState = PedestalState.Levitating;
				}
			}
			break;

			case PedestalState.Levitating: {
				//accelerate
				if (mPedestalLevitatingUp) {
					mPedestalVelocity = Mathf.Min(mPedestalVelocity + Time.deltaTime * PedestalLevitatingAcceleration, 
						PedestalLevitatingMaxSpeed);
				} else {
					mPedestalVelocity = Mathf.Max(mPedestalVelocity - Time.deltaTime * PedestalLevitatingAcceleration, 
						-PedestalLevitatingMaxSpeed);
				}
				pos.y += mPedestalVelocity * Time.deltaTime;


				// && binds tighter than ||, so each direction is tested with its own limit.
				if (mPedestalLevitatingUp && pos.y >= PedestalLevitatingY + PedestalLevitatingMaxDistance || 
				    !mPedestalLevitatingUp && pos.y <= PedestalLevitatingY - PedestalLevitatingMaxDistance) {
					mPedestalLevitatingUp = !mPedestalLevitatingUp;
				}
			}
			break;

			case PedestalState.Falling: {
				// Falls under gravity times PedestalFallGravityMultiplier, capped at
				// PedestalFallingMaxSpeed; at gravity -9.81, multiplier 5 and dt 0.02, speed grows
				// by about 0.98 per step until it reaches 5.
				mPedestalVelocity = Mathf.Max(-PedestalFallingMaxSpeed, mPedestalVelocity + 
				                   Physics2D.gravity.y * Time.deltaTime * PedestalFallGravityMultiplier);
				pos.y += mPedestalVelocity * Time.deltaTime;

				if (pos.y <= PedestalRestingY) {
					pos.y = PedestalRestingY;
					mPedestalState = PedestalState.Resting;
				}
			}
			break;
		}

		_pedestal.transform.localPosition = pos;
	}

	public override void unlock(OrbKey key) {
		// prepareToFly runs first so that no rigidbody fights the tween. The door is saved as
		// unlocked before the flight ends.
		key.prepareToFly();

		// "islocal" applies _pedestalOrb's local position in the key's parent space;
		// onKeyStartFlying reparents the key to the pedestal when the delayed tween starts, so it
		// rides the moving pedestal.
		iTween.MoveTo(
			key.gameObject, 
			iTween.Hash("delay", TimeBeforeFlying, "position", _pedestalOrb.transform.localPosition, "islocal", true, "time", FlyingTime, "easetype", iTween.EaseType.easeInOutExpo, "onstarttarget", gameObject, 
			 	"onstart", "onKeyStartFlying", "onstartparams", key, "oncompletetarget", gameObject, "oncomplete", "onKeyPlaced", "oncompleteparams", key));
	
		SaveManager saveManager = SaveManager.getInstance();
		saveManager.setInt("door_unlocked_" + _doorId, 1);
		saveManager.save();
		mLocked = false;

		switch (mPedestalState) {
			case PedestalState.Resting:
			case PedestalState.Falling:
				mPedestalState = PedestalState.Lifting;
				break;
		}


		if (_onUnlockingStartTrigger != null) {
			_onUnlockingStartTrigger.trigger();
		}
	}
	
	private void onKeyStartFlying(Object arg) {
		OrbKey key = (OrbKey)arg;

		Vector3 orbPos = key.transform.position;
		// The key's world position is restored after reparenting so it does not jump.
		key.transform.parent = _pedestal.transform;
		key.transform.position = orbPos;
	}

	private void onKeyPlaced(Object arg) {
		OrbKey key = (OrbKey)arg;

		// Marks the key placed, shows the pedestal's own orb, tells the LockedDoor and spawns
		// particles just in front of the orb.
		key.onPlaced();

		_pedestalOrb.SetActive(true);

		_door.onKeyPlaced();

		GameObject tempObj = Object.Instantiate(_orbPlaceParticlesPrefab) as GameObject;
		tempObj.transform.position = _pedestalOrb.transform.position + new Vector3(0.0f, 0.0f, -0.5f);
	}


	private void activate() {
		// Starts lifting from Resting or Falling with a new random bob direction; it is a no-op
		// while already Lifting or Levitating.
		switch (mPedestalState) {
			case PedestalState.Lifting:
			case PedestalState.Levitating:
				return;

			default: {
				mPedestalState = PedestalState.Lifting;
				mPedestalLevitatingUp = Random.Range(0.0f, 1.0f) >= 0.5f;
			}
			break;
		}

	}

	private void deactivate() {
		// Switches to Falling unless the pedestal is already Resting or Falling.
		switch (mPedestalState) {
			case PedestalState.Resting:
			case PedestalState.Falling:
				return;

			default: {
				mPedestalState = PedestalState.Falling;
			}
			break;
		}
	}


	public override bool shouldDestroy() {
		return false;
	}
}
