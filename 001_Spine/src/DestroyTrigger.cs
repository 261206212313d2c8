/*
 * Destroys a list of objects once, when the main player or any non-player collider touches this
 * area or when forceTrigger is called. It then optionally teleports the other players and destroys
 * itself.
 */
using UnityEngine;

public class DestroyTrigger : MonoBehaviour {
	
	public GameObject[] _targets;
	// If camera follows second player
	public bool TeleportSecondPlayer;
	public GameObject _secondPlayerAllowableArea;
	
	private bool mTriggered;
	
	void OnTriggerEnter2D(Collider2D collider) {
		onTrigger(collider);
	}
	
	void OnTriggerStay2D(Collider2D collider) {
		onTrigger(collider);
	}
	
	void onTrigger(Collider2D collider)
	{
		PlayerController player = collider.GetComponent<PlayerController>();
		if(player)
		{
			// Only trigger with main player
			if(player.isMainPlayer() == false)
			{
				return;
			}
		}
		
		forceTrigger();
	}
	
	public void forceTrigger()
	{
		// mTriggered makes repeat calls do nothing, including stay events that arrive before
		// Unity's deferred Destroy removes this object.
		if(mTriggered)
		{
			return;
		}
		
		foreach(GameObject target in _targets)
		{
			Destroy(target);
		}
		_targets = null;
		mTriggered = true;
		
		if(TeleportSecondPlayer)
		{
			PlayerManager.getInstance().teleportAllToMainPlayer( _secondPlayerAllowableArea == null ? gameObject : _secondPlayerAllowableArea );
		}

		Destroy(gameObject);
	}
}
