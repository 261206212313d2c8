using UnityEngine;

/// <summary>
/// Enables or disables player movement once, then removes itself.
/// </summary>
public class ScriptTriggerEnablePlayerMovements : ScriptTrigger {
	
	public bool _enableMovements;

	public override void trigger()
	{
		PlayerManager playerManager = PlayerManager.getInstance();
		playerManager.setPlayersMovement(_enableMovements, true);
		
		// Destroy ourself since we dont need to trigger any script twice
		Destroy(gameObject);
	}
}
