using UnityEngine;

/// <summary>
/// Area version of ScriptTriggerPerObject. It calls the inherited trigger() on the first contact
/// from the main player or any non-player collider, then optionally teleports the other players and
/// destroys itself.
/// </summary>
public class ScriptAreaTriggerPerObject : ScriptTriggerPerObject {
	
	public bool DestroyOnTrigger;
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
		// This local flag stops the area after one call, whatever _triggerOnlyOnce is set to.
		if(mTriggered)
		{
			return;
		}
		
		PlayerController player = collider.GetComponent<PlayerController>();
		if(player)
		{
			// Only trigger with main player
			if(player.isMainPlayer() == false)
			{
				return;
			}
		}
		
		mTriggered = true;
		trigger();

		if(TeleportSecondPlayer)
		{
			PlayerManager.getInstance().teleportAllToMainPlayer( _secondPlayerAllowableArea == null ? gameObject : _secondPlayerAllowableArea );
		}
		
		if(DestroyOnTrigger)
		{
			Destroy(gameObject);
		}
	}
}
