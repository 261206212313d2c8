/*
 * Runs the prelude rail-ride scene. Awake gives every player the two weapons in _equipedWeapons
 * and enables Scream, Start loops the rail sound, and each frameUpdate scrolls the background and
 * rail textures. endLevel undoes the prelude loadout, resets spawn, lives and coins, and fades to
 * the level linked by the current level's "exit", saving state for that level.
 */
using UnityEngine;

public class PreludeController : UpdatableObject
{
	public float _travelVelocity = 10f;
	public float _railMeshVelocityMultiplier = 1f;
	public float BlackFadeTime = 0.5f;
	public float TextShowTime = 1.25f;
	public AudioClip _railSound;
	public TexturedMesh _backgroundMesh;
	public TexturedMesh _railMesh;
	public GameObject[] _equipedWeapons;
	public GameObject _titleObjectPrefab;

	private float mVelocity;
	private AudioSource mRailLoopSource;

	protected override void Awake()
	{
		base.Awake();
		ItemsManager itemsManager = ItemsManager.getInstance();
		ConfigManager configManager = ConfigManager.getInstance();
		PlayerManager playerManager = PlayerManager.getInstance();
		for (int p = PlayerManager.getMaxPlayerCount() - 1; p >= 0; --p)
		{
			for (int w = 0; w < 2; ++w)
			{
				// Weapons are looked up by prefab name, so _equipedWeapons needs at least two
				// entries whose names match weapon data.
				SpreadsheetWeaponsData weaponData = configManager.getWeaponDataByPrefabName(_equipedWeapons[w].name);
				itemsManager.equipWeapon(weaponData, w, p);
			}
		}
		playerManager.setAbility(PlayerManager.AbilityType.Scream, true);
	}

	protected override void Start()
	{
		base.Start();
		mVelocity = _travelVelocity;
		mRailLoopSource = AudioManager.createLoopedSource(_railSound);
		mRailLoopSource.Play();
	}
	protected override void OnDestroy()
	{
		if (mRailLoopSource != null)
		{
			mRailLoopSource.Stop();
			AudioManager.destroyLoopedSource(mRailLoopSource);
			mRailLoopSource = null;
		}
		GameController.releaseSceneObjects();
		base.OnDestroy();
	}

	public override void fixedUpdate()
	{
	}

	public override void frameUpdate()
	{
		updateMesh(_backgroundMesh, mVelocity);
		updateMesh(_railMesh, mVelocity * _railMeshVelocityMultiplier);
	}
	private void updateMesh(TexturedMesh mesh, float velocity)
	{
		float cameraScale = Utils.getCameraScale(mesh.gameObject);
		// The per-frame offset is velocity × deltaTime × camera scale × 15, kept within 0–1:
		// velocity 10, deltaTime 0.02 and scale 0.5 give 1.5, which after wrapping moves the
		// texture by 0.5.
		float offsetX = (velocity * Time.deltaTime * cameraScale) * 15f;
		mesh._textureOffsetX = (mesh._textureOffsetX + offsetX) % 1f;
		mesh.updateMesh();
	}

	public override bool shouldDestroy()
	{
		return false;
	}

	public void endLevel()
	{
		ItemsManager itemsManager = ItemsManager.getInstance();
		ConfigManager configManager = ConfigManager.getInstance();
		SpawnManager spawnManager = SpawnManager.getInstance();
		// Each player's weapon slots are emptied and refilled from the SpawnManager's configured
		// prefabs; a slot with no prefab or no matching data stays empty.
		for (int p = PlayerManager.getMaxPlayerCount() - 1; p >= 0; --p)
		{
			GameObject[] weaponPrefabs = spawnManager.getWeaponPrefabs(p);
			for (int w = 0; w < 2; ++w)
			{
				itemsManager.removeWeapon(w, p);
				if (weaponPrefabs[w] != null)
				{
					SpreadsheetWeaponsData weaponData = configManager.getWeaponDataByPrefabName(weaponPrefabs[w].name);
					if (weaponData != null)
					{
						itemsManager.equipWeapon(weaponData, w, p);
					}
				}
			}
		}
		spawnManager.setSpawnPointId(spawnManager.getInitialSpawnPointId());
		spawnManager.resetPlayersLives();
		BankManager bankManager = BankManager.getInstance();
		// Spending the whole available balance leaves the player with no coins.
		bankManager.spendCoins(bankManager.getAvailableCoins());
		string currLevel = LevelManager.getInstance().getCurrentLevelName();
		ExitsManager.ExitInfo exitInfo = ExitsManager.getInstance().getExitInfoFor(currLevel, "exit");
		KeyManager.getInstance().onExitingLevel(exitInfo.levelName, exitInfo.spawnId);
		SceneFadeTransition transition = SceneFadeTransition.transitionTo(exitInfo.levelName, false);
		if (transition != null)
		{
			transition.FadeInTime = BlackFadeTime;
			transition.DelayAfterLoad = TextShowTime;
			transition._prefabToShow = _titleObjectPrefab;
		}
		// Saving comes last so the reset spawn point and lives are what gets stored under the
		// destination level.
		spawnManager.saveCurrentState(exitInfo.levelName);
	}
}
