/*
 * Handles a level exit reached by the main player. When the key is dropped it only gathers all
 * players to the main player and disables them. Otherwise it looks up the destination in
 * ExitsManager, records the spawn point and player state, notifies KeyManager and starts a fade
 * transition into the new level.
 */
using UnityEngine;

public class ExitArea : MonoBehaviour {
	
	public string _levelToLoad;
	public string _levelSpawnId;
	
	// Special editor icon
	private void OnDrawGizmos()
      {
		Gizmos.DrawIcon(transform.position, "editor_ui_exit.png", true);
	}
	
	void OnTriggerEnter2D(Collider2D collider) 
	{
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
	
		forceTrigger();
	}
	
	public void forceTrigger()
	{
		// Ignored while a scene fade is already running, so repeated contacts do not start a
		// second load.
		if(SceneFadeTransition.isTransitioning())
		{
			return;
		}
		
		KeyManager keyManager = KeyManager.getInstance();
		if(keyManager.isKeyDropped())
		{
			PlayerManager playerManager = PlayerManager.getInstance();
			// No level is loaded on this branch; the players are only gathered and disabled.
			playerManager.teleportAllToMainPlayer(null);
			playerManager.setPlayersEnabled(false, true);
		}
		else
		{
			// Retrieve exit info from exits manager
			ExitsManager.ExitInfo exitInfo = ExitsManager.getInstance().getExitInfoFor(this);
			
			// Set spawn info
			SpawnManager spawnManager = SpawnManager.getInstance();
			spawnManager.setSpawnPointId(exitInfo.spawnId);
			spawnManager.savePlayersState();
			
			// Exiting level
			keyManager.onExitingLevel(exitInfo.levelName, exitInfo.spawnId);
			
			// Transition into new level
			SceneFadeTransition.transitionTo(exitInfo.levelName, true);
			// The current state is saved after the transition has been started, under the
			// destination level's name.
			spawnManager.saveCurrentState( exitInfo.levelName );
		}
	}
}
