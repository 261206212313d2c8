using UnityEngine;

/// <summary>
/// Area version of ScriptTriggerObjects: a player collider entering or staying calls the inherited
/// trigger(), and forceTrigger lets other code do the same.
/// </summary>
public class ScriptAreaTrigger : ScriptTriggerObjects {
	
	public bool OnlyWithMainPlayer = true;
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
		if(mTriggered && _triggerOnlyOnce)
		{
			return;
		}
		
		PlayerController player = collider.GetComponent<PlayerController>();
		// Unlike most area triggers here, colliders without a PlayerController are ignored;
		// secondary players pass when OnlyWithMainPlayer is off.
		if(!player || (OnlyWithMainPlayer && player.isMainPlayer() == false))
		{
			return;
		}
		
		forceTrigger();
	}
	
	public void forceTrigger()
	{
		// With _triggerOnlyOnce off, the stay event calls trigger() on every physics step while a
		// player stays inside, advancing the inherited count each time.
		if(mTriggered && _triggerOnlyOnce)
		{
			return;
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
