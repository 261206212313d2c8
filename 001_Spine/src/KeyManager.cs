/*
 * Tracks, per configured key id, whether each orb key is Idle, Carried, Dropped or Used and which
 * player holds it, and persists that in a save string. The save string is a flat ';'-separated
 * list of triples id;state;playerIndex, such as "a;1;0;b;3;-1". Carried and Used keys are written
 * at checkpoints and level exits, while using a key saves at once. The singleton is built lazily
 * from a Resources prefab and reads the stored triples on creation.
 */
using UnityEngine;
using System;

public class KeyManager : MonoBehaviour {
    [Serializable]
    public class KeyInfo {
        public string keyId;
        public GameObject prefab;

        /// <summary>
        /// Runtime-only state, restored from the save string rather than serialised with the
        /// prefab; it defaults to Idle.
        /// </summary>
        [NonSerialized, HideInInspector]
        public KeyState state;

        [NonSerialized, HideInInspector]
        public int playerIndex = -1;
    }

    public enum KeyState { Idle, Carried, Dropped, Used };

    public KeyInfo[] _keyInfo;
    private static KeyManager mInstance = null;

    /// <summary>
    /// On first access, or after the instance was destroyed, creates a new manager from the
    /// "KeyManager" prefab and loads saved states.
    /// </summary>
    public static KeyManager getInstance() {
        if (mInstance == null) {
            GameObject obj = GameObject.Instantiate(Resources.Load<GameObject>("KeyManager")) as GameObject;
            mInstance = obj.GetComponent<KeyManager>();
            mInstance.initialize();
        }

        return mInstance;
    }

    void OnDestroy() {
        mInstance = null;
    }

    private void initialize() {
        SaveManager saveManager = SaveManager.getInstance();

        string data = saveManager.getString("keymanager_keys_info", string.Empty);
        if (data == null || data.Length <= 0) return;

        string[] states = data.Split(';');

        // Stepping by 3 while i < total - 2 reads only complete triples and ignores a trailing
        // partial one.
        for (int i = 0, total = states != null ? states.Length : 0; i < total - 2; i += 3) {
            string keyId = states[i];
            KeyState keyState = (KeyState) int.Parse(states[i+1]);
            int playerIndex = int.Parse(states[i+2]);

            setState(keyId, keyState, playerIndex);
        }
    }

    /// <summary>
    /// Searches from last to first and returns -1 when no entry has that id.
    /// </summary>
    private int getIndex(string keyId) {
        for (int i = _keyInfo.Length - 1; i >= 0; --i) {
            if (_keyInfo[i].keyId.Equals(keyId)) {
                return i;
            }
        }
        return -1;
    }

    private void setState(string keyId, KeyState state, int playerIndex) {
        int index = getIndex(keyId);
        _keyInfo[index].state = state;
        _keyInfo[index].playerIndex = playerIndex;
    }

    /// <summary>
    /// Idle and Dropped keys are not written, so a dropped key is not restored as dropped on the
    /// next load. The whole stored string is replaced.
    /// </summary>
    private void saveKeysState() {
        string data = string.Empty;
        foreach (KeyInfo keyInfo in _keyInfo) {
            if (keyInfo.state == KeyState.Dropped || keyInfo.state == KeyState.Idle) continue;
            if (data.Length > 0) data += ";";

            data += keyInfo.keyId + ";" + (int) keyInfo.state + ";" + keyInfo.playerIndex;
        }

        SaveManager saveManager = SaveManager.getInstance();
        saveManager.setString("keymanager_keys_info", data);
        saveManager.save();
    }

    /// <summary>
    /// Writes every Used key with player -1, then appends the previously saved triples for ids that
    /// are not now used. This keeps the others' saved carried state without duplicating ids.
    /// Example: stored "a;1;0" with b just used gives "b;3;-1;a;1;0".
    /// </summary>
    private void saveUsedKeys() {
        SaveManager saveManager = SaveManager.getInstance();
        
        string data = string.Empty;
        System.Collections.Generic.HashSet<string> usedIds = new System.Collections.Generic.HashSet<string>();

        foreach (KeyInfo keyInfo in _keyInfo) {
            if (keyInfo.state == KeyState.Used) {
                if (data.Length > 0) data += ";";

                data += keyInfo.keyId + ";" + (int)KeyState.Used + ";" + -1;
                usedIds.Add(keyInfo.keyId);
            }
        }

        string prevStates = saveManager.getString("keymanager_keys_info", string.Empty);

        if (prevStates == null || prevStates.Length <= 0) {
            prevStates = data;
        }
        else {
            string[] states = prevStates.Split(new char[] { ';' });
            
            for (int i = 0, total = states != null ? states.Length : 0; i < total - 2; i += 3) {
                string keyId = states[i];
                int keyState = int.Parse(states[i + 1]);
                int playerIndex = int.Parse(states[i + 2]);

                if (!usedIds.Contains(keyId)) {
                    if (data.Length > 0) data += ";";
                    
                    data = data + keyId + ";" + keyState + ";" + playerIndex;
                }
            }
        }
        
        saveManager.setString("keymanager_keys_info", data);
        saveManager.save();
    }

    /// <summary>
    /// When more than one key is carried, returns the highest index.
    /// </summary>
    public int getCarriedKeyIndex() {
        for (int i = _keyInfo.Length - 1; i >= 0; --i) {
            if (_keyInfo[i].state == KeyState.Carried) {
                return i;
            }
        }
        return -1;
    }

    public int getPlayerIndexForKey(int keyIndex) {
        return _keyInfo[keyIndex].playerIndex;
    }

    /// <summary>
    /// Sets _skipStateCheck on the new key and ties it to its door through _doorId.
    /// </summary>
    public OrbKey instantiateKey(int index) {
        GameObject obj = (GameObject)GameObject.Instantiate(_keyInfo[index].prefab);
        OrbKey key = obj.GetComponent<OrbKey>();
        key._doorId = _keyInfo[index].keyId;
        key._skipStateCheck = true;
        return key;
    }

    /// <summary>
    /// Saves on level exit and respawn-area activation, which act as checkpoints for carried keys.
    /// </summary>
    public void onExitingLevel(string nextLevelId, string spawnPointId) {
        saveKeysState();
    }

    public void onRespawnAreaActivated(RespawnArea area) {
        saveKeysState();
    }

    /// <summary>
    /// Catch and drop change memory only; nothing is written until the next checkpoint.
    /// </summary>
    public void onKeyCaught(OrbKey key, int playerIndex) {
        setState(key._doorId, KeyState.Carried, playerIndex);
    }

    public void onKeyDropped(OrbKey key, int playerIndex) {
        setState(key._doorId, KeyState.Dropped, playerIndex);
    }

    /// <summary>
    /// A used key is saved immediately so it cannot be reused after reloading.
    /// </summary>
    public void onKeyUsed(OrbKey key, int playerIndex) {
        setState(key._doorId, KeyState.Used, playerIndex);
        saveUsedKeys();
    }

    /// <summary>
    /// Forwards to GameController only if one exists.
    /// </summary>
    public void onKeyDestroyed(OrbKey key) {
        GameController game = GameController.getInstance();
        if (game != null) {
            game.onKeyDestroyed();
        }
    }

    public KeyState getKeyState(OrbKey key) {
        int index = getIndex(key._doorId);
        return _keyInfo[index].state;
    }

    public bool isKeyDropped() {
        foreach (KeyInfo keyInfo in _keyInfo) {
            if (keyInfo.state == KeyState.Dropped) {
                return true;
            }
        }
        return false;
    }
}
