/*
 * Stores named boolean conditions in the save data under the prefix "condition_", as 1 or 0.
 * Reading treats any nonzero value as set, and setCondition writes and saves at once, so each
 * change persists immediately.
 */
using UnityEngine;

public class ConditionManager {
	
	#region conditions
	
	public static bool isConditionSet(string condition)
	{
		bool isSet = SaveManager.getInstance().getInt("condition_" + condition, 0) != 0;
		return isSet;
	}

	public static void setCondition(string condition, bool done)
	{
		int value = done ? 1 : 0;
		SaveManager saveManager = SaveManager.getInstance();
		saveManager.setInt("condition_" + condition, value);
		saveManager.save();
	}
	
	#endregion // conditions
}
