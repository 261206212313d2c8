/*
 * Sets the configured character type on any player, main or secondary, whose collider enters this
 * trigger; other colliders are ignored.
 */
using UnityEngine;

public class ChangePlayerGenderTrigger : MonoBehaviour {
	
	public PlayerManager.PlayerCharacterType _characterType;
	
	void OnTriggerEnter2D(Collider2D collider) {
		onTrigger(collider);
	}
	
	void onTrigger(Collider2D collider)
	{		
		PlayerController player = collider.GetComponent<PlayerController>();
		if(!player)
		{
			return;
		}

		player.setPlayerCharacterType(_characterType);
	}
}
