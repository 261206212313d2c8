/*
 * Makes a pickup that bobs up and down until a player touches it. On contact it stops the bob,
 * shrinks to zero and waits for the player's ability animation to end. It then opens a dialogue,
 * notifies the boss if one is set, and destroys itself. The bob starts only when startHovering is
 * called; after that, moveDown and moveUp chain each other by name through iTween's oncomplete
 * callback.
 */
using UnityEngine;

public class BossMotherRollDna : MonoBehaviour
{
	public float MoveDistance = 0.2f;
	public float HoverTime = 0.5f;
	
	public string _dialogueId;
	[HideInInspector] public BossMotherRollBase _boss;

	private Vector3 mHoverUp;
	private Vector3 mHoverDown;
	
	/// <summary>
	/// Makes later trigger contacts do nothing while the shrink and the player's animation finish.
	/// </summary>
	private bool mWasCaught;
	
	private void OnDestroy()
	{
		iTween.Stop(gameObject);
	}

	private void OnTriggerEnter2D(Collider2D collider)
	{
		if (!mWasCaught)
		{
			PlayerController player = collider.gameObject.GetComponent<PlayerController>();
			player.OnAbilityGetAnimationEnd += onPlayerFinishedAnimation;
			player.onCaughtRollAbility();

			// Halts the hover loop so its pending oncomplete callbacks stop and only the scale
			// tween runs.
			iTween.Stop(gameObject);

			mWasCaught = true;
			iTween.ScaleTo(gameObject, iTween.Hash("scale", new Vector3(0, 0, 1), "time", 0.25f, "easetype", iTween.EaseType.easeInSine));
		}
	}
	
	private void onPlayerFinishedAnimation(PlayerController player)
	{
		DialogueManager.getInstance().createDialogue(_dialogueId);
		
		if (_boss != null)
		{
			_boss.onDNACaught();
		}
		
		Destroy(gameObject);
	}
	
	public void startHovering()
	{
		// Example: at y = 1 with MoveDistance 0.2, the top is 1.2 and the bottom is 0.8.
		mHoverDown = mHoverUp = transform.position;
		mHoverUp.y += MoveDistance;
		mHoverDown.y -= MoveDistance;
		
		// The first leg goes from the centre to the top, half the full travel, so it takes half of
		// HoverTime.
		iTween.MoveTo(gameObject, iTween.Hash("position", mHoverUp, "time", HoverTime * 0.5f, "easetype", iTween.EaseType.easeInOutSine, "oncompletetarget", gameObject, "oncomplete", "moveDown"));
	}

	private void moveUp()
	{
		iTween.MoveTo(gameObject, iTween.Hash("position", mHoverUp, "time", HoverTime, "easetype", iTween.EaseType.easeInOutSine, "oncompletetarget", gameObject, "oncomplete", "moveDown"));
	}

	private void moveDown()
	{
		iTween.MoveTo(gameObject, iTween.Hash("position", mHoverDown, "time", HoverTime, "easetype", iTween.EaseType.easeInOutSine, "oncompletetarget", gameObject, "oncomplete", "moveUp"));
	}
}
