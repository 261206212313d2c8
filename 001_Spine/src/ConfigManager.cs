/*
 * Gives access to spreadsheet data assets through a lazily loaded singleton and looks up weapon
 * rows by id or by prefab name.
 */
using UnityEngine;

public class ConfigManager : MonoBehaviour
{
	public SpreadsheetWeapons WeaponsSpreadSheet;
	public SpreadsheetDialogues DialoguesSpreadSheet;
	public SpreadsheetConnections ConnectionsSpreadSheet;
	public SpreadsheetUpgrades UpgradesSpreadSheet;
	public SpreadsheetGear GearSpreadSheet;
	public SpreadsheetEnemies EnemiesSpreadSheet;
	
	private static ConfigManager mInstance = null;
	public static ConfigManager getInstance()
	{
		if (mInstance == null) {
			// The component is read straight from the loaded prefab asset, without instantiating
			// it.
			GameObject configManagerPrefab = Resources.Load<GameObject>("ConfigManager");
			mInstance = configManagerPrefab.GetComponent<ConfigManager>();
		}
		
		return mInstance;
	}
	
	public SpreadsheetWeaponsData getWeaponDataById(string itemId)
	{		
		// Array.Find returns the first matching row, or null when none match.
		return System.Array.Find(WeaponsSpreadSheet.dataArray, element => element.Itemid.Equals(itemId));
	}
	
	public SpreadsheetWeaponsData getWeaponDataByPrefabName(string prefabName)
	{		
		return System.Array.Find(WeaponsSpreadSheet.dataArray, element => element.Prefabname.Equals(prefabName));
	}
}
