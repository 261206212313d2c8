/*
 * Starts a music clip once, when the main player or any collider without a PlayerController
 * touches the area or when onTrigger is called, and can then remove itself.
 */
using UnityEngine;
using Selbevio.Core;

public class MusicAreaTrigger : MonoBehaviour {
	
	public AudioClip _musicToPlay;
	public bool DestroyOnTrigger;
	
	private bool mTriggered;
	
	void OnTriggerEnter2D(Collider2D collider) {
		if(!mTriggered && collider != null)
		{
			onTrigger(collider);
		}
	}
	
	void OnTriggerStay2D(Collider2D collider) {
		if(!mTriggered && collider != null)
		{
			onTrigger(collider);
		}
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
		
		onTrigger();
	}
	
	public void onTrigger()
	{
		// mTriggered also guards the public entry, so the clip is requested only once per
		// instance.
		if(mTriggered)
		{
			return;
		}
		mTriggered = true;
		MusicManager.getInstance().playMusic(_musicToPlay, true, true, 0);
		if(DestroyOnTrigger)
		{
			Destroy(gameObject);
		}
	}
}
