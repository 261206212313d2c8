using UnityEngine;

/// <summary>
/// Coin pickup made by CoinManager. Its CoinTrigger child forwards the trigger messages; the first
/// living player touching it gets its value and the update loop then removes it.
/// </summary>
public class Coin : UpdatableObject {

	private int mValue;
	private bool mCaught;

	public void setValue(int value) {
		mValue = value;
	}

	public void onTriggerEnter2D(Collider2D collider) {
		tryCatch(collider);
	}

	public void onTriggerStay2D(Collider2D collider) {
		tryCatch(collider);
	}

	/// <summary>
	/// Only the player's own body counts; its child colliders have no PlayerController.
	/// </summary>
	private void tryCatch(Collider2D collider) {
		if(mCaught) {
			return;
		}

		PlayerController player = collider.GetComponent<PlayerController>();
		if(player == null || player.isDead()) {
			return;
		}

		mCaught = true;
		// PlayerController.addCoins also puts them in the bank.
		player.addCoins(mValue);
	}

	public override void fixedUpdate() {
		// Moved by its Rigidbody2D.
	}

	public override bool shouldDestroy() {
		return mCaught;
	}
}
