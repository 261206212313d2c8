/*
 * Detects cheat words typed on the keyboard and runs the action registered for each one. Awake
 * fills two parallel lists with word/action pairs. Each frame, Update appends the typed text to
 * the current word and drops candidate indexes whose cheat no longer starts with that word. Once
 * half a second passes with no typing, checkForCheats runs an action only if exactly one candidate
 * is left and it equals the whole word. reset then makes every cheat a candidate again.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CheatManager : MonoBehaviour
{
    const float TimeoutValue = 0.5f;

    /// <summary>
    /// mCheatStrings and mCheatActions are parallel, so the cheat at index i runs the action at the
    /// same index; add must keep them in step.
    /// </summary>
    List<string> mCheatStrings;
    List<Action> mCheatActions;

    List<int> mCurrIndexes;
    string mCurrWord;
    float mTimeLeft;

    void Awake() {
        mCheatStrings = new List<string>();
        mCheatActions = new List<Action>();
        mCurrIndexes = new List<int>();

        mTimeLeft = 0f;

        add("greed",  cheatAddCoins);
        add("health", cheatRestoreFullHealth);
        add("token",  cheatCompleteToken);
        add("kill",   cheatKillVisibleEnemies);
        add("maim",   cheatObtainAllWeapons);
        add("reset",  cheatReset);
        add("twitch", connectToTwitch);
        add("cursor", switchCursorVisibility);

        // Needed before the first Update, which reads mCurrWord and the candidate list.
        reset();
    }

    private void add(string cheat, Action action) {
        mCheatStrings.Add(cheat);
        mCheatActions.Add(action);
    }

    private void reset() {
        mCurrWord = string.Empty;
        mCurrIndexes.Clear();
        // Add all cheat positions.
        for (int i = mCheatStrings.Count - 1; i >= 0; --i) {
            mCurrIndexes.Add(i);
        }
    }
	
	void Update () {
		// Update the time we have left to input a complete word.
        mTimeLeft -= Time.deltaTime;
		// If the timer has run out, check the entered word and reset the manager.
        if (mTimeLeft <= 0 && mCurrWord.Length > 0) {
            // The check runs before this frame's input is appended. A key pressed on the timeout
            // frame therefore starts a fresh word after reset instead of extending the old one.
            checkForCheats();
            reset();
        }

		// Append the typed characters and discard the cheats that no longer match.
        if (Input.inputString.Length > 0) {
            mTimeLeft = TimeoutValue;
            mCurrWord += Input.inputString.ToLower();
            removeWrongWords();
        }
	}

    private void checkForCheats() {
        // Exactly one survivor is required. If one cheat were a prefix of another, such as "kil"
        // beside "kill", typing "kil" would leave both and neither would run.
        if (mCurrIndexes.Count != 1) {
            return;
        }
        // The survivor can still be unfinished: typing "gre" leaves only "greed", but this full
        // comparison fails and nothing runs.
        if (mCheatStrings[mCurrIndexes[0]].CompareTo(mCurrWord) == 0) {
            mCheatActions[mCurrIndexes[0]]();
        }
    }

    private void removeWrongWords() {
        // Go over the current valid words backwards, because we will be removing 
        // some along the way.
        for (int i = mCurrIndexes.Count - 1; i >= 0; --i) {
            bool remove = false;
            string cheat = mCheatStrings[mCurrIndexes[i]];
            // If the current word is longer, definitely not a match.
            if (mCurrWord.Length > cheat.Length) {
                remove = true;
            }
            else {
                // Compare the characters of the cheat to the current word.
                for (int j = mCurrWord.Length - 1; j >= 0; --j) {
                    if (cheat[j] != mCurrWord[j]) {
                        remove = true;
                        break;
                    }
                }
            }

            if (remove) {
                mCurrIndexes.RemoveAt(i);
            }
        }
    }

    #region Actions
    void cheatAddCoins() {
        BankManager.getInstance().addCoins(1000000);
    }

    void cheatRestoreFullHealth() {
        foreach (PlayerController it in PlayerManager.getInstance().getPlayerList()) {
            if (!it.isDead()) {
                it.onHealthGiven(it.getTotalLife());
            }
        }
    }

    void cheatCompleteToken() {
        SpawnManager sm = SpawnManager.getInstance();
        int partialTokens = sm.getPartialHealthTokensCount();
        // Adds exactly the partials still missing for a full token. For example, with 3 per token
        // and 1 held it adds 2, and players' total life is then recomputed.
        sm.addPartialHealthToken(sm.getPartialsPerFullHealthToken() - partialTokens);
        PlayerManager.getInstance().updatePlayersTotalLife();
    }

    void cheatKillVisibleEnemies() {
        Enemy[] enemies = FindObjectsOfType<Enemy>();
        foreach (Enemy it in enemies) {
            // Enemies without a render object are skipped; of the rest, only those whose Renderer
            // Unity reports as visible are killed.
            if (it._renderObject == null) {
                continue;
            }
            Renderer renderer = it._renderObject.GetComponent<Renderer>();
            if (renderer != null && renderer.isVisible) {
                it.kill(DamageReceiver.KillReason.Spikes);
            }
        }
    }

    void cheatObtainAllWeapons() {
        ItemsManager im = ItemsManager.getInstance();
        foreach (SpreadsheetWeaponsData it in ConfigManager.getInstance().WeaponsSpreadSheet.dataArray) {
            if (!im.isItemBought(it)) {
                im.buyItem(it);
            }
        }
    }

    void cheatReset() {
        CoinManager.release();
        BulletManager.release();
        PlayerManager.release();
        SwarmManager.release();
        TileMapManager.release();
        SimpleAnimationFactory.release();
        UpdateManager.release();

        SaveManager.getInstance().reset();
        // The spawn point id is read before SpawnManager is released and PlayerPrefs are wiped,
        // then set on the instance fetched afterwards, so the reload keeps the current spawn
        // point.
        string currSpawnPoint = SpawnManager.getInstance().getSpawnPointId();
        SpawnManager.release();

        PlayerPrefs.DeleteAll();

        // Populate based on the save file.
        SpawnManager sm = SpawnManager.getInstance();
        sm.setSpawnPointId(currSpawnPoint);
        sm.resetPlayersLives();

        SceneFadeTransition.transitionTo(LevelManager.getInstance().getCurrentLevelName(), false);
    }

    void connectToTwitch() {
        GameObject twitchConnectionObj = new GameObject("Twitch Connection");
        twitchConnectionObj.AddComponent<TwitchConnection>();
    }

    void switchCursorVisibility() {
        Crosshair.switchVisiblity();
    }
    #endregion
}
