/*
 * Makes this area's spawn point the current respawn point when the main player enters, saving
 * player state and notifying KeyManager; it does nothing while the key is dropped.
 */
using UnityEngine;

public class RespawnArea : MonoBehaviour {
	
	public PlayerSpawn _playerSpawn;
	
	void OnTriggerEnter2D(Collider2D collider) 
	{
		KeyManager keyManager = KeyManager.getInstance();
		if(keyManager.isKeyDropped())
		{
			return;
		}
		PlayerController player = collider.GetComponent<PlayerController>();
		if(!player)
		{
			return;
		}
		
		// Only trigger with main player
		if(player.isMainPlayer() == false)
		{
			return;
		}
		
		// Setup respawn player state
		SpawnManager spawnManager = SpawnManager.getInstance();
		// The spawn id comes from the linked PlayerSpawn.
		spawnManager.setSpawnPointId(_playerSpawn._spawnId);
		spawnManager.savePlayersState();
		
		// Respawn areas

		keyManager.onRespawnAreaActivated(this);
	}
}
