/*
 * Keeps a per-session play log. onNewGame or onContinueGame opens a text file in append mode and
 * resets the counters. The game's event hooks write timestamped lines and send analytics events.
 * onGameLeft, or quitting the application, sends a summary and closes the file.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class LogManager : MonoBehaviour {

	public static string AppVersion = "0.9.9";

	private const string LogFile = "gglog.txt";

	private static LogManager mInstance;
	
	private StreamWriter mOutputStream;

	private float mTotalGameTime;
	private float mStartRealTime;
	private List<string> mLevelFlow = new List<string>();
	private bool mPlaying;
	private bool mNewGame;
	private bool mTwoPlayerGame;
	private int mDieCount;
	private int mReviveCount;
	private float mLastLevelTime;
	private string mLastLevelName = string.Empty;

	public LogManager() {
	}

	/// <summary>
	/// On first call it creates a GameObject that survives scene loads and hosts the single
	/// component.
	/// </summary>
	public static LogManager getInstance() {
		if(mInstance == null) {
			GameObject go = new GameObject("LogManager");
			StandardUtils.dontDestroyOnLoad(go);
			mInstance = go.AddComponent<LogManager>();
		}
		
		return mInstance;
	}

	private void OnApplicationQuit() {
		endLog ();
	}

	/// <summary>
	/// Play time grows only while at least one player is not idle, and nothing is counted until
	/// PlayerManager exists.
	/// </summary>
	private void Update() {
		if(!PlayerManager.hasInstance()) {
			return;
		}

		bool allIdle = true;
		foreach(PlayerController p in PlayerManager.getInstance().getPlayerList()) {
			if(!p.isIdle()) {
				allIdle = false;
				break;
			}
		}

		if(!allIdle) {
			mTotalGameTime += Time.deltaTime;
		}
	}

	private void startLog() {
		// Closes any still-open session first, so starting twice never leaves two streams open.
		endLog ();

		mPlaying = true;
		mTwoPlayerGame = false;
		mLevelFlow.Clear ();
		mLastLevelName = string.Empty;
		mDieCount = 0;
		mReviveCount = 0;
		mStartRealTime = Time.realtimeSinceStartup;

		// The second argument appends to an existing file, so sessions accumulate in one log.
		mOutputStream = new StreamWriter(LogFile, true);
		string os = SystemInfo.operatingSystem;
		AnalyticsManager.getInstance ().logEvent ("System", "Started", os, int.MinValue);
		log ("***************************************");
		log ("Version: " + AppVersion);
		log ("OS: " + os);
	}

	private void endLog() {
		// mPlaying makes repeated calls do nothing after the first.
		if(!mPlaying) {
			return;
		}
		mPlaying = false;

		if(mOutputStream != null) {
			log ("***************************************");
			mOutputStream.Close ();
			mOutputStream = null;
		}
	}

	private void log(string message) {
		if(mOutputStream != null) {
			// Each line is prefixed with whole seconds since startup.
			mOutputStream.WriteLine (Mathf.FloorToInt(Time.realtimeSinceStartup) + ": " + message);
		}
	}
	
	public void onNewGame() {
		startLog ();
		mNewGame = true;
		log ("New game");
	}

	public void onContinueGame() {
		startLog ();
		mNewGame = false;
		log ("Continue game");
	}

	public void onGameLeft() {
		AnalyticsManager am = AnalyticsManager.getInstance ();
		int gameTime = Mathf.FloorToInt (mTotalGameTime);
		int realTime = Mathf.FloorToInt (Time.realtimeSinceStartup - mStartRealTime);
		int playerMoney = BankManager.getInstance ().getAvailableCoins ();
		// Rounds up to the next multiple of 30 seconds. For example, 45 gives 45/30+1=2, then
		// ×30=60. A value of 0 gives 30, and an exact 60 gives 90.
		int gameTimeGroup = gameTime / 30 + 1;
		gameTimeGroup *= 30;

		string sGameType = mNewGame ? "NewGame" : "ContinueGame";		

		am.logEvent (sGameType, "Left", LevelManager.getInstance ().getCurrentLevelName (), int.MinValue);
		am.logEvent (sGameType, "Left", "Money", playerMoney);
		am.logEvent (sGameType, "Left", mTwoPlayerGame ? "TwoPlayers" : "SinglePlayer", int.MinValue);
		am.logEvent (sGameType, "Left", "GameTime", gameTimeGroup);
		am.logEvent (sGameType, "Left", "RealTime", realTime);
		am.logEvent (sGameType, "Left", "DeathCount", mDieCount);
		am.logEvent (sGameType, "Left", "ReviveCount", mReviveCount);
		log ("Game Left");
		log ("Total Money: " + playerMoney);
		log ("Game Time: " + gameTime);

		endLog ();
	}
	
	public void onLevelEntered() {
		mLevelFlow.Add (LevelManager.getInstance ().getCurrentLevelName ());
		
		log ("Entered level: " + LevelManager.getInstance ().getCurrentLevelName ());
		// A time is reported only when moving to a different level. It uses the same 30-second
		// bucketing as onGameLeft, measured from the previous entry.
		if(mLastLevelName.Length > 0 && mLastLevelName != LevelManager.getInstance().getCurrentLevelName()) {
			int time = Mathf.FloorToInt (mTotalGameTime - mLastLevelTime) / 30 + 1;
			time *= 30;
			AnalyticsManager.getInstance ().logEvent ("GameFlow", "LeftLevel", mLastLevelName, time);
		}
		mLastLevelName = LevelManager.getInstance().getCurrentLevelName ();
		mLastLevelTime = mTotalGameTime;
	}

	public void onPlayerJoined() {
		// Stays true for the rest of the session even after onPlayerLeft. Only startLog clears it.
		mTwoPlayerGame = true;
		log ("Player Joined");
	}
	
	public void onPlayerLeft() {
		log ("Player Left");
	}
	
	public void onPlayerRevived() {
		mReviveCount++;
		log ("Player Revived");
	}
	
	public void onPlayerDied() {
		mDieCount++;
		AnalyticsManager.getInstance ().logEvent ("GameFlow", "Death", LevelManager.getInstance().getCurrentLevelName(), int.MinValue);
		log ("Player Died");
	}

	public void onRareObjectDestroyed(RareObject obj) {
		AnalyticsManager.getInstance ().logEvent ("GameFlow", "RareFruitDestroyed", string.Empty, int.MinValue);
		log ("Rare Object Destroyed: " + obj.name);
	}

	public void onStoreOpened() {
		log ("Opened Store");
	}

	public void onWeaponBought(string itemId) {
		AnalyticsManager.getInstance ().logEvent ("GameFlow", "BoughtWeapon", itemId, int.MinValue);
		log ("Bought Weapon: " + itemId);
	}

	public void onStoreClosed() {
		log ("Closed Store");
	}
	
	public void onPaused() {
		log ("Paused");
	}

	public void onResumed() {
		log ("Resumed");
	}

	public void onBossKilled(Enemy enemy) {
		AnalyticsManager.getInstance ().logEvent ("GameFlow", "KilledBoss", enemy.EnemyId, int.MinValue);
		log ("Killed Boss: " + enemy.EnemyId);
	}
}
