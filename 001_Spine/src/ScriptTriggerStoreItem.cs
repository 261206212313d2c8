/*
 * Unlocks the weapons in _weaponsToAdd and locks those in _weaponsToRemove through ItemsManager,
 * looking each one up by prefab name.
 */
using UnityEngine;

public class ScriptTriggerStoreItem : ScriptTrigger {
	
	public Weapon[] _weaponsToAdd;
	public Weapon[] _weaponsToRemove;
	
	public override void trigger()
	{
		foreach(Weapon itemToAdd in _weaponsToAdd)
		{
			setWeaponLocked(itemToAdd, false);
		}
		
		// Locking runs after unlocking, so a weapon listed in both arrays ends up locked.
		foreach(Weapon itemToRemove in _weaponsToRemove)
		{
			setWeaponLocked(itemToRemove, true);
		}
	}
	
	private void setWeaponLocked(Weapon weapon, bool locked)
	{
		ItemsManager itemsManager = ItemsManager.getInstance();
		ConfigManager configManager = ConfigManager.getInstance();
		SpreadsheetWeaponsData weaponData = configManager.getWeaponDataByPrefabName(weapon.name);
		itemsManager.setWeaponLocked(weaponData, locked);
	}
}
