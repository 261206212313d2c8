/*
 * A lazily created singleton that holds player spawn state across scenes: lives, weapon slots,
 * which players are in use and the current spawn point. The constructor marks only player 0 as in
 * use and parses a text config resource. saveCurrentState and the getSaved methods persist state
 * through SaveManager, alongside health tokens that raise starting life. spawnPlayer places every
 * in-use player at the chosen PlayerSpawn, and insertNewPlayer adds one at the main player's
 * position; both go through the private spawnPlayer overload. release drops the instance, so the
 * next getInstance reads the config again.
 */
using UnityEngine;

using System.IO;

public class SpawnManager
{
	public static SpawnManager getInstance() { if (mInstance == null) { mInstance = new SpawnManager(); } return mInstance; }
	public static void release() { mInstance = null; }

	public int getPartialsPerFullHealthToken() { return PartialsPerFullHealthToken; }
	public int getHealthTokensCount() { return SaveManager.getInstance().getInt("saved_health_tokens_count", 0); }
	public int getPartialHealthTokensCount() { return SaveManager.getInstance().getInt("saved_partial_health_tokens_count", 0); }
	/// <summary>
	/// Partials carry into full tokens at 4 each: 3 stored plus 6 added gives 9, so two full tokens
	/// are added and 1 partial is kept. Player totals refresh only when a full token is gained,
	/// while partials are saved on every call.
	/// </summary>
	public void addPartialHealthToken(int count = 1)
	{
		int partialTokens = getPartialHealthTokensCount();
		partialTokens += count;
		SaveManager saveManager = SaveManager.getInstance();
		if (partialTokens >= PartialsPerFullHealthToken)
		{
			int fullTokens = getHealthTokensCount() + (partialTokens / PartialsPerFullHealthToken);
			partialTokens %= PartialsPerFullHealthToken;
			saveManager.setInt("saved_health_tokens_count", fullTokens);
			PlayerManager.getInstance().updatePlayersTotalLife();
		}
		saveManager.setInt("saved_partial_health_tokens_count", partialTokens);
		saveManager.save();
	}

	public int getBasePlayerLife() { return mInitialPlayerLife; }
	public int getLifePerFullToken() { return mLifePerFullToken; }
	/// <summary>
	/// Base life plus a bonus per full token: a base of 6 with 2 per token and 3 tokens gives 12.
	/// </summary>
	public int getInitialPlayerLife() { return mInitialPlayerLife + (mLifePerFullToken * getHealthTokensCount()); }

	public int getMainPlayerIndex() { return mMainPlayerIndex; }
	public void setMainPlayerIndex(int playerIndex) { mMainPlayerIndex = playerIndex; }

	public void updateAbilities()
	{
		PlayerManager playerManager = PlayerManager.getInstance();
		// Config flags are OR-ed with the current abilities, so this can grant an ability but
		// never remove one.
		if (mOverrideAbilities)
		{
			playerManager.setAbility(PlayerManager.AbilityType.Roll, playerManager.hasAbility(PlayerManager.AbilityType.Roll) || mEnableRoll);
			playerManager.setAbility(PlayerManager.AbilityType.CallKey, playerManager.hasAbility(PlayerManager.AbilityType.CallKey) || mEnableCallKey);
			playerManager.setAbility(PlayerManager.AbilityType.Scream, playerManager.hasAbility(PlayerManager.AbilityType.Scream) || mEnableScream);
		}
	}
	public void setSpawnPointId(string spawnId) { mSpawnPointId = spawnId; }
	public string getInitialSpawnPointId() { return mInitialSpawnPointId; }
	public string getSpawnPointId() { return mSpawnPointId; }

	public GameObject[] getWeaponPrefabs(int playerIndex) { return mPlayerInput[playerIndex].weaponPrefabs; }

	public static void setOverridePlayerCharacterType(int playerIndex, PlayerManager.PlayerCharacterType characterType)
	{
		SaveManager save = SaveManager.getInstance();
		string key = "override_player_character_" + playerIndex;
		save.setInt(key, (int)characterType);
		save.save();
	}
	public PlayerManager.PlayerCharacterType getPlayerCharacterType(int playerIndex)
	{
		SaveManager save = SaveManager.getInstance();
		string key = "override_player_character_" + playerIndex;
		// A saved override wins over the character type from the config.
		if (save.hasKey(key)) { return (PlayerManager.PlayerCharacterType)save.getInt(key, 0); }
		return mPlayerInput[playerIndex].playerCharacterType;
	}

	public void setTemporaryPlayerLife(int playerIndex, int life) { mPlayerTemporaryLife[playerIndex] = life; }
	/// <summary>
	/// Zero means no temporary life, which makes insertNewPlayer fall back to the stored life.
	/// </summary>
	public void resetTemporaryPlayerLife() { for (int i = mPlayerTemporaryLife.Length - 1; i >= 0; --i) { mPlayerTemporaryLife[i] = 0; } }

	public void setPlayerLife(int playerIndex, int life) { mPlayerLife[playerIndex] = life; }
	public void setPlayerUsedWeapon(int playerIndex, int weaponIndex) { mPlayerUsedWeapon[playerIndex] = weaponIndex; }
	/// <summary>
	/// Captures the life and weapon slot of each present player and marks absent players as not in
	/// use, so the next spawnPlayer recreates the same set.
	/// </summary>
	public void savePlayersState()
	{
		PlayerManager playerManager = PlayerManager.getInstance();

		for (int i = PlayerManager.getMaxPlayerCount() - 1; i >= 0; --i)
		{
			PlayerController player = playerManager.getPlayerAtIndex(i);
			if (player != null)
			{
				setPlayerLife(i, player.getLife());
				setPlayerUsedWeapon(i, player.getUsedWeaponSlot());
				if (player.isMainPlayer()) { mMainPlayerIndex = i; }
				mInUse[i] = true;
			}
			else { mInUse[i] = false; }
		}
	}
	public void resetPlayersLives()
	{
		// Lives follow the current token count, so tokens gained earlier raise the reset value.
		for (int i = mPlayerLife.Length - 1; i >= 0; --i) { setPlayerLife(i, getInitialPlayerLife()); }
	}

	public PlayerSpawn getPlayerSpawn(string spawnId)
	{
		PlayerSpawn[] foundSpawns = Object.FindObjectsOfType<PlayerSpawn>();
		foreach (PlayerSpawn spawn in foundSpawns) { if (spawn._spawnId.Equals(spawnId)) { return spawn; } }
		return null;
	}
	public void spawnPlayer()
	{
		PlayerSpawn[] foundSpawns = Object.FindObjectsOfType<PlayerSpawn>();
		PlayerSpawn spawn = null;
		// The stored spawn id is tried first; with no match or an empty id, the first PlayerSpawn
		// found is used, and its id becomes the current one.
		if (mSpawnPointId.Length > 0)
		{
			foreach (PlayerSpawn auxSpawn in foundSpawns) { if (auxSpawn._spawnId.Equals(mSpawnPointId)) { spawn = auxSpawn; break; } }
		}

		if (spawn == null && foundSpawns.Length > 0) spawn = foundSpawns[0];
		if (spawn != null)
		{
			mSpawnPointId = spawn._spawnId;
			int playerCount = PlayerManager.getMaxPlayerCount();
			float offsetX = 0f;
			{
				// To avoid an empty playthrough by the User, make sure we're setting at least one player in use.
				int countInUse = 0;
				for (int i = 0; i < playerCount; ++i) { if (mInUse[i]) ++countInUse; }
				if (countInUse <= 0) mInUse[0] = true;
			}
			// A main index at or past the array end, or one pointing at an unused player, moves to
			// the first player in use.
			if (mInUse.Length <= mMainPlayerIndex || mInUse[mMainPlayerIndex] == false)
			{
				for (int i = 0; i < playerCount; ++i)
				{
					if (mInUse[i]) { mMainPlayerIndex = i; break; }
				}
			}
			KeyManager keyManager = KeyManager.getInstance();
			int keyInd = keyManager.getCarriedKeyIndex();
			int keyPlayerIdx = keyInd >= 0 ? keyManager.getPlayerIndexForKey(keyInd) : -1;
			// A carried key whose owner is not in use goes to the main player instead.
			if (keyPlayerIdx >= 0 && keyPlayerIdx < playerCount && mInUse[keyPlayerIdx] == false) { keyPlayerIdx = mMainPlayerIndex; }
			for (int i = 0; i < playerCount; ++i)
			{
				if (mInUse[i] == false) continue;
				Vector3 spawnPos = spawn.transform.position;
				// Players line up 0.75 apart, stepping away opposite to _enterSide: with
				// _enterSide 1 and three players, they stand at x, x - 0.75 and x - 1.5.
				spawnPos.x += -spawn._enterSide * offsetX;
				PlayerController player = spawnPlayer(mPlayerPrefab, mPlayerInput[i], mPlayerLife[i], mPlayerUsedWeapon[i], spawn._playerEnterAnim, spawn._playerEnterKeyAnim, spawn._enterSide, spawnPos, i);
				if (keyPlayerIdx == i)
				{
					player.forceCatchKey(keyManager.instantiateKey(keyInd));
				}
				offsetX += 0.75f;
			}
		}
	}
	public bool insertNewPlayer(int index)
	{
		PlayerController mainPlayer = PlayerManager.getInstance().getMainPlayer();
		// With no main player there is nowhere to spawn, so nothing is inserted.
		if (mainPlayer == null) return false;
		// A positive temporary life wins over the stored life.
		int life = mPlayerTemporaryLife[index] <= 0 ? mPlayerLife[index] : mPlayerTemporaryLife[index];
		spawnPlayer(mPlayerPrefab, mPlayerInput[index], life, mPlayerUsedWeapon[index], PlayerController.AnimationType.Respawn, PlayerController.AnimationType.Respawn, 1f, mainPlayer.transform.position, index);
		mInUse[index] = true;
		return true;
	}
	private PlayerController spawnPlayer(
		GameObject playerPrefab,
		PlayerInputConfig inputConfig,
		int life,
		int usedWeaponSlot,
		PlayerController.AnimationType animation,
		PlayerController.AnimationType keyAnimation,
		float side,
		Vector3 pos,
		int playerIndex)
	{
		pos.z = 0f;
		GameObject go = (GameObject)Object.Instantiate(playerPrefab, pos, Quaternion.identity);
		PlayerController controller = go.GetComponent<PlayerController>();
		controller.OnPlayerLoggedOut += onPlayerLoggedOut;
		controller.setEnterAnimation(animation, keyAnimation);
		controller.setFacingSide(side);
		controller.setWeapons(ItemsManager.getInstance().getEquipedWeaponPrefabs(playerIndex));
		controller.setUsedWeaponSlot(usedWeaponSlot);
		// Total life is always the token-adjusted initial life, while current life is raised to at
		// least mMinPlayerSpawnLife.
		controller.setTotalLife(getInitialPlayerLife());
		controller.setLife(Mathf.Max(life, mMinPlayerSpawnLife));
		controller.setPlayerIndex(playerIndex);
		controller.setPlayerCharacterType(getPlayerCharacterType(playerIndex));
		return controller;
	}
	private void onPlayerLoggedOut(PlayerController player)
	{
		// The main player keeps its in-use flag when it logs out.
		if (!player.isMainPlayer()) mInUse[player.getPlayerIndex()] = false;
	}

	public void saveCurrentState(string levelName)
	{
		SaveManager saveManager = SaveManager.getInstance();

		saveManager.setString("saved_last_levelname", levelName);
		saveManager.setString("saved_spawnid", mSpawnPointId);
		// Keys are suffixed with the player index. The getSaved methods read the same keys,
		// defaulting to the initial spawn id, the initial life and weapon slot 0.
		for (int i = mPlayerLife.Length - 1; i >= 0; --i)
		{
			saveManager.setInt("saved_player_life_" + i, mPlayerLife[i]);
			saveManager.setInt("saved_player_weapon_" + i, mPlayerUsedWeapon[i]);
		}

		saveManager.save();
	}
	public string getSavedLevel() { return SaveManager.getInstance().getString("saved_last_levelname", string.Empty); }
	public string getSavedSpawnPointId() { return SaveManager.getInstance().getString("saved_spawnid", mInitialSpawnPointId); }
	public int getSavedPlayerLife(int playerIndex) { return SaveManager.getInstance().getInt("saved_player_life_" + playerIndex, getInitialPlayerLife()); }
	public int getSavedPlayerWeapon(int playerIndex) { return SaveManager.getInstance().getInt("saved_player_weapon_" + playerIndex, 0); }

	private void readConfig()
	{
		// The config is read line by line in a fixed order: initial spawn id, player prefab
		// resource path, initial life, one input block per player, then the override, roll,
		// call-key and scream flags, the minimum spawn life and the life per token. Reordering the
		// file breaks parsing.
		TextAsset textAsset = (TextAsset)Resources.Load("config/player_config");
		StringReader reader = new StringReader(textAsset.text);

		mPlayerInput = new PlayerInputConfig[PlayerManager.getMaxPlayerCount()];
		int lPlayerCount = mPlayerInput.Length;
		for (int i = 0; i < lPlayerCount; ++i) { mPlayerInput[i] = new PlayerInputConfig(); }

		mInitialSpawnPointId = reader.ReadLine();
		mPlayerPrefab = (GameObject)Resources.Load(reader.ReadLine());
		mInitialPlayerLife = int.Parse(reader.ReadLine());
		for (int i = 0; i < lPlayerCount; ++i) { mPlayerInput[i].load(reader); }
		mOverrideAbilities = bool.Parse(reader.ReadLine());
		mEnableRoll = bool.Parse(reader.ReadLine());
		mEnableCallKey = bool.Parse(reader.ReadLine());
		mEnableScream = bool.Parse(reader.ReadLine());
		mMinPlayerSpawnLife = int.Parse(reader.ReadLine());
		mLifePerFullToken = int.Parse(reader.ReadLine());

		// Reset to default values
		mPlayerLife = new int[2];
		mPlayerTemporaryLife = new int[2];
		mPlayerUsedWeapon = new int[2];
		// Lives are filled only after every config line is read, because getInitialPlayerLife
		// needs mLifePerFullToken.
		for (int i = mPlayerLife.Length - 1; i >= 0; --i)
		{
			mPlayerLife[i] = getInitialPlayerLife();
			mPlayerUsedWeapon[i] = 0;
		}

		// The saved spawn point replaces the default, falling back to the initial id when nothing
		// is saved.
		mSpawnPointId = getSavedSpawnPointId();
	}

	private SpawnManager()
	{
		int playerCount = PlayerManager.getMaxPlayerCount();
		mInUse = new bool[playerCount];
		for (int i = 0; i < playerCount; ++i) { mInUse[i] = (i == 0); }
		mMainPlayerIndex = 0;

		readConfig();
	}

	private const int PartialsPerFullHealthToken = 4;
	private static SpawnManager mInstance = null;

	private GameObject mPlayerPrefab;
	private PlayerInputConfig[] mPlayerInput;
	private string mInitialSpawnPointId = string.Empty;
	private int mInitialPlayerLife;
	private int mLifePerFullToken;
	private int mMinPlayerSpawnLife;

	// status to save between scenes
	private int[] mPlayerLife;
	private int[] mPlayerTemporaryLife;
	private int[] mPlayerUsedWeapon;
	private bool[] mInUse;
	private string mSpawnPointId = string.Empty;
	private int mMainPlayerIndex;

	private bool mOverrideAbilities;
	private bool mEnableRoll;
	private bool mEnableCallKey;
	private bool mEnableScream;
}
