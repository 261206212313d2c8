/*
 * Sets or clears the first and second weapon slots for every player index, refreshes the weapons
 * of players that exist, then removes itself.
 */
using UnityEngine;

public class ScriptTriggerSetPlayerWeapons : ScriptTrigger {

	public bool _useFirstWeapon;
	public Weapon _firstWeapon;
	public bool _useSecondWeapon;
	public Weapon _secondWeapon;
	
	public override void trigger()
	{
		ConfigManager configManager = ConfigManager.getInstance();
		ItemsManager itemsManager = ItemsManager.getInstance();
		PlayerManager playerManager = PlayerManager.getInstance();

		// Weapon data is looked up by prefab name; an unassigned weapon yields null, which clears
		// that slot.
		SpreadsheetWeaponsData firstWeaponData = (_firstWeapon == null) ? null : configManager.getWeaponDataByPrefabName(_firstWeapon.name);
		SpreadsheetWeaponsData secondWeaponData = (_secondWeapon == null) ? null : configManager.getWeaponDataByPrefabName(_secondWeapon.name);
		// Runs over all indices below getMaxPlayerCount, so equipment is stored even for players
		// that are not present.
		for(int i = PlayerManager.getMaxPlayerCount() - 1; i >= 0 ; i--)
		{
			// Slot 0 takes the first weapon and slot 1 the second; a slot whose _use flag is off
			// is left as it is.
			if(_useFirstWeapon) setWeapon(firstWeaponData, 0, i);
			if(_useSecondWeapon) setWeapon(secondWeaponData, 1, i);
			
			// Update player weapons
			PlayerController player = playerManager.getPlayerAtIndex(i);
			// An absent player comes back as null and is only skipped for the refresh.
			if(player != null) player.updateWeapons(itemsManager.getEquipedWeaponPrefabs(i));
		}
		
		// Remove trigger
		Destroy(gameObject);
	}
	
	private void setWeapon(SpreadsheetWeaponsData weapon, int slot, int playerIndex)
	{
		ItemsManager itemsManager = ItemsManager.getInstance();
		if(weapon == null)
		{
			itemsManager.removeWeapon(slot, playerIndex);
		}
		else
		{
			itemsManager.equipWeapon(weapon, slot, playerIndex);
		}
	}
}
