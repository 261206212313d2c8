/*
 * Keeps each of two players' two equipped weapon ids in memory and mirrors every change to
 * SaveManager keys of the form "equiped_weapon_{player}_{slot}". It also stores per-item bought
 * flags and weapon lock overrides in the same save. When the save is reset, the slots are rebuilt
 * from saved values or from the spawn manager's default weapon prefabs.
 */
using UnityEngine;

public class ItemsManager {

	/// <summary>
	/// The struct lives in an array, so assigning mPlayers[i].equipedWeapons[j] changes the stored
	/// element in place.
	/// </summary>
	private struct PlayerInfo {
		public string[] equipedWeapons;
	}

	private PlayerInfo[] mPlayers;
	
	protected ItemsManager() {
		reload ();

		// Subscribing reload means a save reset also resets the in-memory slots.
		SaveManager.getInstance ().onSaveReset += reload;
	}
	
	private static ItemsManager mInstance = null;
	
	public static ItemsManager getInstance() {
		if(mInstance == null) {
			mInstance = new ItemsManager ();
		}
		
		return mInstance;
	}

	private void reload() {
		SaveManager save = SaveManager.getInstance ();
		SpawnManager spawn = SpawnManager.getInstance ();
		ConfigManager cfg = ConfigManager.getInstance ();

		mPlayers = new PlayerInfo[2];
		for(int i = 0; i < 2; i++) {
			mPlayers[i].equipedWeapons = new string[2];
			for(int j = 0; j < 2; j++) {
				// load default weapon
				GameObject[] weaponPrefabs = spawn.getWeaponPrefabs(i);
				string saveKey = "equiped_weapon_" + i + "_" + j;
				// A spreadsheet default is used only when the key was never saved and a default
				// prefab exists. A saved empty string keeps the slot empty. With neither a key nor
				// a prefab, getString's empty default applies.
				if(!save.hasKey(saveKey) && weaponPrefabs[j] != null) {
					mPlayers[i].equipedWeapons[j] = cfg.getWeaponDataByPrefabName(weaponPrefabs[j].name).Itemid;
				}
				// load possibly modified weapon
				else {
					mPlayers[i].equipedWeapons[j] = save.getString(saveKey, string.Empty);
				}
			}
		}
	}

	/// <summary>
	/// The type check is exact, so only SpreadsheetWeaponsData items are looked up. Every other
	/// item reports locked.
	/// </summary>
	public bool isItemLocked(ItemData item) {
		if(item.GetType() == typeof(SpreadsheetWeaponsData)) {
			return isWeaponLocked((SpreadsheetWeaponsData) item);
		}
		
		return true;
	}
	
	public void setItemLocked(ItemData item, bool locked) {
		if(item.GetType() == typeof(SpreadsheetWeaponsData)) {
			setWeaponLocked((SpreadsheetWeaponsData) item, locked);
		}
	}

	/// <summary>
	/// An item counts as bought if its flag is set, if its cost is zero or less, or if either
	/// player has it equipped. In the last two cases the flag is persisted as a side effect of this
	/// query.
	/// </summary>
	public bool isItemBought(ItemData item) {
		SaveManager save = SaveManager.getInstance ();
		bool isBought = save.getInt (item.Itemid + "_bought", 0) != 0;
		
		if(!isBought) {
			if(item.Cost <= 0 || isItemEquiped(item, 0) || isItemEquiped(item, 1)) {
				// This item is free, buy it right away
				buyItem(item);
				isBought = true;
			}
		}
		
		return isBought;
	}
	
	public void buyItem(ItemData item) {
		SaveManager save = SaveManager.getInstance ();
		save.setInt (item.Itemid + "_bought", 1);
		save.save ();
	}
	
	public bool isItemEquiped(ItemData item, int playerIndex) {
		if(item.GetType() == typeof(SpreadsheetWeaponsData)) {
			return isWeaponEquiped((SpreadsheetWeaponsData) item, playerIndex);
		} else if(item.GetType() == typeof(SpreadsheetGearData)) {
			return isGearEquiped((SpreadsheetGearData) item, playerIndex);
		}
		
		return false;
	}

	public bool isItemEquipable(ItemData item, int playerIndex) {
		if(item.GetType() == typeof(SpreadsheetWeaponsData) || item.GetType() == typeof(SpreadsheetGearData)) {
			return true;
		}
		
		return false;
	}

	public void equipItem(ItemData item, int playerIndex) {
		if(item.GetType() == typeof(SpreadsheetWeaponsData)) {
			equipWeapon((SpreadsheetWeaponsData) item, playerIndex);
		}
		if(item.GetType() == typeof(SpreadsheetGearData)) {
			equipGear((SpreadsheetGearData) item, playerIndex);
		}
	}

	public bool isWeaponLocked(SpreadsheetWeaponsData weapon) {
		SaveManager save = SaveManager.getInstance ();
		// -1 means no override. Otherwise 0 means unlocked and any other value means locked,
		// taking precedence over the spreadsheet's Locked value.
		int lockedOverride = save.getInt ("weapon_locked_" + weapon.Itemid, -1);
		if(lockedOverride != -1) {
			return lockedOverride != 0;
		}
		
		return weapon.Locked;
	}
	
	public void setWeaponLocked(SpreadsheetWeaponsData weapon, bool locked) {
		SaveManager save = SaveManager.getInstance ();
		save.setInt ("weapon_locked_" + weapon.Itemid, locked ? 1 : 0);
		save.save ();
	}
	
	public bool isWeaponEquiped(SpreadsheetWeaponsData weapon, int playerIndex) {
		foreach(string w in mPlayers[playerIndex].equipedWeapons) {
			if(weapon.Itemid.CompareTo (w) == 0) {
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Places the weapon in the first slot holding an empty string. If both slots are filled, or
	/// the weapon is already equipped, nothing changes.
	/// </summary>
	public void equipWeapon(SpreadsheetWeaponsData item, int playerIndex) {
		if(isWeaponEquiped (item, playerIndex)) {
			return;
		}
		
		int weaponSlots = mPlayers[playerIndex].equipedWeapons.Length;
		for (int i = 0; i < weaponSlots; i++) {
			if(mPlayers[playerIndex].equipedWeapons[i].Length <= 0) {
				mPlayers[playerIndex].equipedWeapons[i] = item.Itemid;
				SaveManager save = SaveManager.getInstance ();
				save.setString("equiped_weapon_" + playerIndex + "_" + i, item.Itemid);
				save.save();
				break;
			}
		}
	}

	/// <summary>
	/// Moves the weapon to the given slot and clears any other slot holding the same id. For
	/// example, slots ["a","b"] with "a" equipped to slot 1 become ["","a"].
	/// </summary>
	public void equipWeapon(SpreadsheetWeaponsData item, int slot, int playerIndex) {
		SaveManager save = SaveManager.getInstance ();
		int weaponSlots = mPlayers[playerIndex].equipedWeapons.Length;
		for (int i = weaponSlots - 1; i >= 0; i--) {
			if(i == slot) {
				// set item on this slot
				mPlayers[playerIndex].equipedWeapons[i] = item.Itemid;
				save.setString("equiped_weapon_" + playerIndex + "_" + i, item.Itemid);
			} else if(mPlayers[playerIndex].equipedWeapons[i].CompareTo (item.Itemid) == 0) {
				// remove item from old location
				mPlayers[playerIndex].equipedWeapons[i] = string.Empty;
				save.setString("equiped_weapon_" + playerIndex + "_" + i, string.Empty);
			}
		}
		
		save.save ();
	}

	public void removeWeapon(int slot, int playerIndex) {
		SaveManager save = SaveManager.getInstance ();
		mPlayers[playerIndex].equipedWeapons[slot] = string.Empty;
		save.setString("equiped_weapon_" + playerIndex + "_" + slot, string.Empty);
		save.save ();
	}

	public string getWeaponIdForSlot(int slot, int playerIndex) {
		return mPlayers[playerIndex].equipedWeapons[slot];
	}

	/// <summary>
	/// Empty slots give null entries. Filled slots load the prefab under player/weapons/ named by
	/// the weapon data.
	/// </summary>
	public GameObject[] getEquipedWeaponPrefabs(int playerIndex) {
		GameObject[] ret = new GameObject[2];
		for (int i = 0; i < 2; i++) {
			string weapId = getWeaponIdForSlot(i, playerIndex);
			if(weapId.Length > 0) {
				SpreadsheetWeaponsData w = ConfigManager.getInstance().getWeaponDataById(weapId);
				ret[i] = (GameObject) Resources.Load("player/weapons/" + w.Prefabname);
			} else {
				ret[i] = null;
			}
		}
		
		return ret;
	}

	/// <summary>
	/// Reports every gear item as equipped, so isItemBought marks any gear item bought on first
	/// query.
	/// </summary>
	public bool isGearEquiped(SpreadsheetGearData gear, int playerIndex) {
		return true;
	}

	public void equipGear(SpreadsheetGearData item, int playerIndex) {
	}
}
