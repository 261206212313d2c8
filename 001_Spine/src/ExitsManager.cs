/*
 * Builds a two-way table of level passages from ConfigManager's connections spreadsheet and
 * answers where an exit leads. Keys join a level name and a spawn id with NameSeparator. When no
 * key matches, the lookups return a destination supplied by the caller. The instance is created
 * lazily, and after release the next access reads the spreadsheet again.
 */
using UnityEngine;
using System.Collections.Generic;

public class ExitsManager {

    private static ExitsManager mInstance;
    /// <summary>
    /// Keyed by "level;spawnId" of the exit taken; the value is the level and spawn id to arrive
    /// at.
    /// </summary>
    private Dictionary<string, ExitInfo> mExits;
    public static char NameSeparator = ';';

    public struct ExitInfo {
        public string levelName;
        public string spawnId; 
    }

    private ExitsManager() {
        mExits = new Dictionary<string, ExitInfo>();
        SpreadsheetConnections connectionsData = ConfigManager.getInstance().ConnectionsSpreadSheet;

        foreach (SpreadsheetConnectionsData connectionData in connectionsData.dataArray) {
            addPassage(connectionData.Fromlevelname, connectionData.Fromspawnid, connectionData.Tolevelname, connectionData.Tospawnid);
        }
    }

    private void addPassage(string sLevelName, string sId, string eLevelName, string eId) {
        ExitInfo exitInfo;
        exitInfo = new ExitInfo();
        exitInfo.levelName = eLevelName;
        exitInfo.spawnId = eId;

        // Forward links overwrite, so a later row for the same exit replaces an earlier row or an
        // implied reverse link.
        if(mExits.ContainsKey(sLevelName + NameSeparator + sId)) {
            mExits[sLevelName + NameSeparator + sId] = exitInfo;
        } else {
            mExits.Add(sLevelName + NameSeparator + sId, exitInfo);
        }

        // The reverse link is added only when its key is free, so it never overrides an explicit
        // row. Example: row A,1 → B,2 also yields B;2 → A;1.
        if(!mExits.TryGetValue(eLevelName + NameSeparator + eId, out exitInfo)) {
            exitInfo.levelName = sLevelName;
            exitInfo.spawnId = sId;
            mExits.Add(eLevelName + NameSeparator + eId, exitInfo);
        }
    }

    public static ExitsManager getInstance() {
        if(mInstance == null) {
            mInstance = new ExitsManager();
        }

        return mInstance;
    }

    public static void release() {
        mInstance = null;
    }

    public ExitInfo getExitInfoFor(ExitArea exitArea) {
        ExitInfo exitInfo;
        // The key is the current level plus the name of the exit area's parent. With no parent or
        // no entry, the area's own serialized destination is used.
        if(exitArea.transform.parent == null || !mExits.TryGetValue(LevelManager.getInstance().getCurrentLevelName() + NameSeparator + exitArea.transform.parent.name, out exitInfo)) {
            exitInfo = new ExitInfo();
            exitInfo.levelName = exitArea._levelToLoad;
            exitInfo.spawnId = exitArea._levelSpawnId;
        }

        return exitInfo;
    }

    public ExitInfo getExitInfoFor(string levelName, string spawnId) {
        ExitInfo exitInfo;
        // With no entry, the caller's own level and spawn id come back unchanged.
        if(!mExits.TryGetValue(levelName + NameSeparator + spawnId, out exitInfo)) {
            exitInfo = new ExitInfo();
            exitInfo.levelName = levelName;
            exitInfo.spawnId = spawnId;
        }

        return exitInfo;
    }
}
