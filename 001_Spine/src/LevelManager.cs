/*
 * Tracks the name of the last level requested through this class and loads it with Unity's scene
 * API. If no level has been requested yet, it reports the currently loaded level's name.
 */
using UnityEngine;

public class LevelManager {
	private static LevelManager mInstance;

	private string mCurrentLevelName;
	
	private LevelManager () {
	}
	
	public static LevelManager getInstance() {
		if(mInstance == null) {
			mInstance = new LevelManager();
		}
		
		return mInstance;
	}
	
	public string getCurrentLevelName() {
		if(mCurrentLevelName == null || mCurrentLevelName.Length <= 0) {
			mCurrentLevelName = Application.loadedLevelName;
		}
		
		return mCurrentLevelName;
	}

	public void loadLevel(string levelName) {
		mCurrentLevelName = levelName;
		Application.LoadLevel (levelName);
	}
	
	/// <summary>
	/// An additive load also replaces the stored name.
	/// </summary>
	public void loadLevelAdditive(string levelName) {
		mCurrentLevelName = levelName;
		Application.LoadLevelAdditive (levelName);
	}
}
