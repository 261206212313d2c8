/*
 * Handles a door-like holder that swaps between _lockedObjects and _unlockedObjects according to a
 * saved unlocked flag. While locked, fixedUpdate passes the holder to player.unlock for the first
 * player in the detect area holding a key for _doorId. unlock reparents the key, tweens it to the
 * holder's origin and saves at once. When the tween completes, onKeyPlaced marks the key placed,
 * swaps the visible objects and spawns particles.
 */
using UnityEngine;
using System.Collections.Generic;


public class ShipCoreHolder : Door {

	/*********
	* PUBLIC
	*********/
	public string _doorId;
	public float FlyingTime;
	public GameObject _corePlaceParticlesPrefab;

	public PlayerDetect _playerDetect;

	public GameObject[] _lockedObjects;
	public GameObject[] _unlockedObjects;


	/**********
	* PRIVATE
	**********/
	private bool mLocked = true;


	protected override void Start() {
		base.Start();

		//unlocked from the beginning
		mLocked = SaveManager.getInstance().getInt("door_unlocked_" + _doorId, 0) == 0;
		updateLock();
	}

	private void updateLock() {
		// Each locked object is active exactly when the unlocked ones are not.
		foreach (GameObject obj in _lockedObjects) {
			obj.SetActive(mLocked);
		}

		foreach (GameObject obj in _unlockedObjects) {
			obj.SetActive(!mLocked);
		}
	}


	public override void fixedUpdate() {
		if (mLocked) {
			List<PlayerController> playerList = _playerDetect.getPlayerList();

			if (playerList.Count > 0) {
				//placing a key...?
				foreach (PlayerController player in playerList) {
					if (player.hasKey(_doorId)) {
						player.unlock(this);
						break;
					}
				}
			}
		}
	}


	public override void unlock(OrbKey key) {
		key.prepareToFly();

		//put the orb in the holder
		Vector3 pos = key.transform.position;
		key.transform.parent = transform;
		key.transform.position = pos;

		iTween.MoveTo(
			key.gameObject, 
			iTween.Hash("position", Vector3.zero, "islocal", true, "time", FlyingTime, "easetype", iTween.EaseType.easeInOutExpo, "oncompletetarget", gameObject,
				"oncomplete", "onKeyPlaced", "oncompleteparams", key));
	
		SaveManager saveManager = SaveManager.getInstance();
		saveManager.setInt("door_unlocked_" + _doorId, 1);
		saveManager.save();
		// mLocked is cleared now, but updateLock waits for onKeyPlaced, so the locked objects stay
		// visible during the flight.
		mLocked = false;
	}
	

	private void onKeyPlaced(Object arg) {
		OrbKey key = (OrbKey)arg;

		key.onPlaced();

		updateLock();

		GameObject tempObj = Object.Instantiate(_corePlaceParticlesPrefab) as GameObject;
		tempObj.transform.position = transform.position + new Vector3(0.0f, 0.0f, -0.5f);
	}


	public override bool shouldDestroy() {
		return false;
	}

}
