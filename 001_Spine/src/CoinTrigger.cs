/*
 * Forwards enter and stay contacts from this collider to the owning Coin, which decides what they
 * mean.
 */
using UnityEngine;

public class CoinTrigger : MonoBehaviour {

	public Coin _parent;
	
	void OnTriggerEnter2D(Collider2D collider) {
		_parent.onTriggerEnter2D(collider);
	}
	
	void OnTriggerStay2D(Collider2D collider) {
		_parent.onTriggerStay2D(collider);
	}
}
