/*
 * A pickup that bobs up and down until the player touches it. On touch it starts the player's
 * ability animation and shrinks away. When that animation ends, it opens a dialogue, tells the
 * boss if one is set, and destroys itself. startHovering starts the bobbing; after that, moveDown
 * and moveUp call each other by name through iTween's oncomplete.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class BossTempleDna : MonoBehaviour {
	public string _dialogueId;

	[HideInInspector]
	public BossTemple _boss;

	public float MoveDistance = 0.2f;
	public float HoverTime = 0.5f;

	private Vector3 mHoverUp;
	private Vector3 mHoverDown;

	private bool mWasCaught;

	private void OnDestroy() {
		iTween.Stop(gameObject);
	}

	private void OnTriggerEnter2D(Collider2D collider) {
		// The flag stops later trigger entries from subscribing the handler a second time or
		// restarting the shrink.
		if (mWasCaught) {
			return;
		}

		PlayerController playerController = collider.gameObject.GetComponent<PlayerController>();
		playerController.OnAbilityGetAnimationEnd += onPlayerFinishedAnimation;
		playerController.onCaughtKeyCallAbility();

		// Stopping the hover tweens first keeps the bobbing chain from running on during the
		// shrink.
		iTween.Stop(gameObject);
		mWasCaught = true;
		iTween.ScaleTo(gameObject, iTween.Hash(
			"scale", new Vector3(0, 0, 1), 
			"time", 0.25f,
			"easetype", iTween.EaseType.easeInSine));
	}

	private void onPlayerFinishedAnimation(PlayerController player) {
		DialogueManager.getInstance().createDialogue(_dialogueId);
		if(_boss != null) {
			_boss.onDNACaught();
		}

		Destroy(gameObject);
	}

	public void startHovering() {
		// Both end points are taken from the current position, e.g. y 1 with MoveDistance 0.2
		// gives 1.2 up and 0.8 down; the first leg starts from the midpoint, so it takes only half
		// of HoverTime.
		mHoverDown = mHoverUp = transform.position;
		mHoverUp.y += MoveDistance;
		mHoverDown.y -= MoveDistance;
		iTween.MoveTo(gameObject, iTween.Hash(
			"position", mHoverUp, 
			"time", HoverTime * 0.5f,
			"easetype", iTween.EaseType.easeInOutSine,
			"oncompletetarget", gameObject,
			"oncomplete", "moveDown"));
	}

	private void moveUp() {
		iTween.MoveTo(gameObject, iTween.Hash(
			"position", mHoverUp, 
			"time", HoverTime,
			"easetype", iTween.EaseType.easeInOutSine,
			"oncompletetarget", gameObject,
			"oncomplete", "moveDown"));
	}

	private void moveDown() {
		iTween.MoveTo(gameObject, iTween.Hash(
			"position", mHoverDown, 
			"time", HoverTime,
			"easetype", iTween.EaseType.easeInOutSine,
			"oncompletetarget", gameObject,
			"oncomplete", "moveUp"));
	}
}
