/*
 * Forwards the ground-eaten and ground-regurgitated events to the assigned boss.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class BossTempleGround : MonoBehaviour {
	public BossTemple _boss;

	public void onGroundEaten() {
		_boss.onGroundEaten();
	}

	public void onGroundRegurgitated() {
		_boss.onGroundRegurgitated();
	}
}
