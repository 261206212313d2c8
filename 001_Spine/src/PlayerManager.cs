/*
 * A lazily created singleton that tracks up to two players. Each player sits in a fixed slot, and
 * a compact list mirrors the filled slots in slot order. It also holds the ability-unlock flags
 * read from SaveManager and the PlayerConfiguration loaded from Resources. The constructor
 * subscribes to save resets and controller changes. release removes those subscriptions and drops
 * the instance, so the next getInstance rebuilds everything and reads the saved flags again. Most
 * bulk operations run over the list, while slot lookups and teleports go through the array.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerManager
{
	public enum PlayerCharacterType { Bob, Kate };
	public enum AbilityType { Roll, CallKey, Scream };

	private const int MaxPlayers = 2;

	private bool[] mHasAbility;

	private static PlayerManager mInstance = null;

	private PlayerController[] mPlayers = new PlayerController[MaxPlayers];
	private List<PlayerController> mPlayerList;

	private bool mPlayersEnabled;

	private PlayerConfiguration mPlayerConfig;

	// bullet event
	public System.Action<PlayerController, GameObject> OnBulletHitPlayer; 

	private PlayerManager()
	{
		mPlayerList = new List<PlayerController>();
		mPlayersEnabled = true;

		string[] abilityNames = System.Enum.GetNames(typeof(AbilityType));
		int length = abilityNames.Length;
		// Sized by the count of AbilityType names and indexed by casting i to AbilityType, so
		// ability values are used as 0-based indices. Any nonzero saved int counts as unlocked.
		mHasAbility = new bool[length];

		SaveManager save = SaveManager.getInstance();
		for(int i=0; i<length; ++i)
		{
			mHasAbility[i] = (save.getInt(getAbilityKey((AbilityType)i), 0) == 0) ? false : true;
		}

		mPlayerConfig = ((GameObject)Resources.Load("Config/PlayerConfiguration")).GetComponent<PlayerConfiguration>();

		save.onSaveReset += onSaveReset;
		InputManager.getInstance().onControllerChanged += refreshInputType;
	}

	~PlayerManager()
	{
	}

	public static bool hasInstance()
	{
		return mInstance != null;
	}

	public static PlayerManager getInstance()
	{
		if(mInstance == null)
		{
			// mInstance is assigned before the SpawnManager calls, so a getInstance made from
			// inside them returns this instance instead of building another one.
			mInstance = new PlayerManager();
			SpawnManager sp = SpawnManager.getInstance();
			sp.resetTemporaryPlayerLife();
			sp.updateAbilities();
		}
		
		return mInstance;
	}

	public static void release()
	{
		if(mInstance != null)
		{
			SaveManager.getInstance().onSaveReset -= mInstance.onSaveReset;
			InputManager input = InputManager.tryGetInstance();
			if(input != null)
				input.onControllerChanged -= mInstance.refreshInputType;
		}
		
		mInstance = null;
	}

	private void onSaveReset()
	{
		// A save reset discards the singleton, so the ability flags are read again from the reset
		// save on the next access.
		release();
	}

	public void addPlayer(PlayerController player, int index)
	{
		// Storing into a slot that is already filled replaces its player, and the rebuild below
		// also drops that player from the list.
		mPlayers[index] = player;
		if(!mPlayersEnabled)
		{
			player.disableMovements(true);
			player.gameObject.SetActive(false);
		}

		// Rebuilds the list in slot order, whatever order the players arrive in. For example,
		// adding slot 1 and then slot 0 gives [slot 0, slot 1].
		mPlayerList.Clear();
		for(int i = 0; i < MaxPlayers; ++i)
		{
			if(mPlayers[i] != null)
				mPlayerList.Add(mPlayers[i]);
		}

		if(index == SpawnManager.getInstance().getMainPlayerIndex())
			player.setMainPlayer(true);
	}

	public void removePlayer(PlayerController player)
	{
		mPlayerList.Remove(player);

		for(int i = 0; i < MaxPlayers; ++i)
		{
			// Clears every slot that holds this player, not just the first one.
			if(mPlayers[i] == player)
				mPlayers[i] = null;
		}
	}

	public void clearInput()
	{
		foreach(PlayerController player in mPlayerList)
		{
			player.clearInput();
		}
	}

	public PlayerController getMainPlayer()
	{
		// Returns the first player in the list whose flag says it is main, or null when no player
		// has it.
		foreach(PlayerController player in mPlayerList)
		{
			if(player.isMainPlayer())
				return player;
		}
		
		return null;
	}

	public void setPlayerOwnership(PlayerController mainPlayer)
	{
		foreach(PlayerController player in mPlayerList)
		{
			player.setMainPlayer(mainPlayer == player);
		}
	}

	public void teleportAllToMainPlayer(GameObject triggerObject)
	{
		PlayerController mainPlayer = getMainPlayer();
		if(mainPlayer == null)
			return;

		Collider2D[] colliders = null;

		for(int i = 0; i < MaxPlayers; ++i)
		{
			// Only living players that are not main are moved, and the trigger's colliders are
			// fetched once, when the first of them is found.
			if(mPlayers[i] != null && !mPlayers[i].isMainPlayer() && !mPlayers[i].isDead())
			{		
				if(colliders == null && triggerObject != null)
					colliders = triggerObject.GetComponents<Collider2D>();

				BoxCollider2D collider = mPlayers[i]._mainCollider;
				Vector2 playerPos = collider.transform.TransformPoint(collider.offset);
				// Half the world-space box size, passed on as half extents.
				Vector2 playerSize = collider.transform.TransformVector(collider.size) * 0.5f;

				// A player overlapping any collider on triggerObject stays where it is. With a
				// null triggerObject, checkColliders returns false and every eligible player is
				// teleported.
				if(!checkColliders(colliders, playerPos, playerSize))
					mPlayers[i].teleportTo(mainPlayer.getCenterPos());
			}
		}
	}

	private bool checkColliders(Collider2D[] colliders, Vector2 playerPos, Vector2 hPlayerSize)
	{
		if(colliders == null)
			return false;

		// Tests the center and four offset points against every collider, and any single overlap
		// counts as a hit.
		for(int i = colliders.Length; --i >= 0; )
		{
			if( colliders[i].OverlapPoint(playerPos) ||
				colliders[i].OverlapPoint(playerPos + hPlayerSize * 0.5f) ||
				colliders[i].OverlapPoint(playerPos - hPlayerSize * 0.5f) ||
				colliders[i].OverlapPoint(playerPos + new Vector2(hPlayerSize.x, -hPlayerSize.y)) ||
				colliders[i].OverlapPoint(playerPos + new Vector2(-hPlayerSize.x, hPlayerSize.y)) )
			{
				return true;
			}
		}

		return false;
	}

	public List<PlayerController> getPlayerList()
	{
		return mPlayerList;
	}

	public static int getMaxPlayerCount()
	{
		return MaxPlayers;
	}

	public PlayerController getPlayerAtIndex(int index)
	{
		if(index >= MaxPlayers)
			return null;

		return mPlayers[index];
	}

	public bool hasActivePlayers()
	{
		foreach(PlayerController player in mPlayerList)
		{
			// Despite the two names, this checks isDead, while hasAlivePlayers below checks
			// isFinished.
			if(!player.isDead())
				return true;
		}

		return false;
	}

	public bool hasAlivePlayers()
	{
		foreach(PlayerController player in mPlayerList)
		{
			if(!player.isFinished())
				return true;
		}
		
		return false;
	}
	
	public void setPlayersMovement(bool enable, bool forceStopAnimation = true)
	{
		foreach(PlayerController player in mPlayerList)
		{
			if(enable)
				player.enableMovements();
			else
				player.disableMovements(forceStopAnimation);
		}
	}

	public void setPlayersEnabled(bool enable, bool forceStopAnimation = true)
	{
		// The flag is kept so that a player added later through addPlayer is disabled and hidden
		// at once.
		mPlayersEnabled = enable;
		foreach(PlayerController player in mPlayerList)
		{
			if(!mPlayersEnabled)
			{
				player.disableMovements(forceStopAnimation);
				player.gameObject.SetActive(false);
			}
			else
			{
				player.enableMovements();
				player.gameObject.SetActive(true);
			}
		}
	}

	public void restorePlayersMovements()
	{
		foreach(PlayerController player in mPlayerList)
		{
			if(!player.isDead())
			{
				player.restoreMovements();
			}
		}
	}

	private string getAbilityKey(AbilityType ability)
	{
		switch(ability)
		{
			case AbilityType.Roll: return "ability_roll";
			case AbilityType.CallKey: return "ability_callkey";
			case AbilityType.Scream: return "ability_scream";
			default: return string.Empty;
		}
	}

	public void setAbility(AbilityType ability, bool enable)
	{
		// Changes the flag in memory only. unlockAbility is the one that writes to the save and
		// flushes it.
		mHasAbility[(int)ability] = enable;
	}

	public void unlockAbility(AbilityType ability)
	{
		SaveManager save = SaveManager.getInstance();
		save.setInt(getAbilityKey(ability), 1);
		save.save();

		mHasAbility[(int)ability] = true;
	}

	public bool hasAbility(AbilityType ability)
	{
		return mHasAbility[(int)ability];
	}

	public PlayerCharacterType getPartnerCharacter(PlayerCharacterType from)
	{
		switch(from)
		{
			case PlayerCharacterType.Bob: return PlayerCharacterType.Kate;
			case PlayerCharacterType.Kate: return PlayerCharacterType.Bob;
			default: return PlayerCharacterType.Bob;
		}
	}

	public PlayerConfiguration.PlayerDetails getPlayerDetails(PlayerCharacterType type)
	{
		// Indexes the configuration array by enum value: Bob reads element 0 and Kate reads
		// element 1.
		return mPlayerConfig.playerDetails[(int)type];
	}

	public void refreshInputType()
	{
		foreach(PlayerController player in mPlayerList)
		{
			player.refreshInputType(false);
		}
	}

	public void updatePlayersTotalLife()
	{
		int life = SpawnManager.getInstance().getInitialPlayerLife();
		foreach(PlayerController player in mPlayerList)
		{
			// Sets both the total and the current life to the initial value from SpawnManager.
			player.setTotalLife(life);
			player.setLife(life);
		}
	}
	
	public void onPlayerHit(PlayerController player, GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider)
	{
		// Passes on only the player and the bullet owner, and only when something has subscribed.
		if(OnBulletHitPlayer != null)
			OnBulletHitPlayer(player, bulletOwner);
	}
}
