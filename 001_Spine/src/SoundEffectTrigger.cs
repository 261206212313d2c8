/*
 * Plays a one-shot sound on the first contact from a player or any collider without a
 * PlayerController, and can destroy itself afterwards.
 */
using UnityEngine;

public class SoundEffectTrigger : MonoBehaviour {

	public AudioClip _soundEffect;
	public bool _destroyOnTrigger;
	public bool _onlyWithMainPlayer;
	
	private bool mTriggered;
	
	void OnTriggerEnter2D(Collider2D collider) {
		onTrigger(collider);
	}
	
	void OnTriggerStay2D(Collider2D collider) {
		onTrigger(collider);
	}
	
	void onTrigger(Collider2D collider)
	{
		if(mTriggered)
		{
			return;
		}
		
		PlayerController player = collider.GetComponent<PlayerController>();
		// Secondary players are filtered out only when _onlyWithMainPlayer is set.
		if(player)
		{
			// Only trigger with main player
			if(_onlyWithMainPlayer && player.isMainPlayer() == false)
			{
				return;
			}
		}
		
		trigger();
	}
	
	public void trigger()
	{
		// The public trigger() does not check mTriggered, so direct calls play the sound again;
		// only contact events are limited to one.
		mTriggered = true;
		AudioManager.playOneShot(_soundEffect, true);
		if(_destroyOnTrigger)
		{
			Destroy(gameObject);
		}
	}
}
