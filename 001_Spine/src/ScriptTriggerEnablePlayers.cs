using UnityEngine;

/// <summary>
/// Enables or disables players once, then removes itself.
/// </summary>
public class ScriptTriggerEnablePlayers : ScriptTrigger {
	
	public bool _enablePlayers;
	public bool _forceStopAnimation;
	
	public override void trigger()
	{
		PlayerManager playerManager = PlayerManager.getInstance();
		playerManager.setPlayersEnabled(_enablePlayers, _forceStopAnimation);
		
		// Destroy ourself since we dont need to trigger any script twice
		Destroy(gameObject);
	}
}
