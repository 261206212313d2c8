using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

/// <summary>
/// The game's save: typed values by key, kept in memory and written by save() as JSON to
/// save.json under Application.persistentDataPath, which a new instance reads back.
/// </summary>
public class SaveManager {

	private const string SaveFileName = "save.json";

	// A key holds one value of one type; setting it with another type moves it.
	private class SaveData {
		public Dictionary<string, int> ints = new Dictionary<string, int>();
		public Dictionary<string, float> floats = new Dictionary<string, float>();
		public Dictionary<string, string> strings = new Dictionary<string, string>();
	}

	public Action onSaveReset;

	private SaveData mData;

	private static SaveManager mInstance = null;

	public static SaveManager getInstance() {
		if(mInstance == null) {
			mInstance = new SaveManager();
		}

		return mInstance;
	}

	private SaveManager() {
		load();
	}

	private string getFilePath() {
		return Path.Combine(Application.persistentDataPath, SaveFileName);
	}

	/// <summary>
	/// A missing or unreadable file gives an empty save.
	/// </summary>
	private void load() {
		mData = null;
		string path = getFilePath();
		if(File.Exists(path)) {
			try {
				mData = JsonConvert.DeserializeObject<SaveData>(File.ReadAllText(path));
			} catch(Exception e) {
				Debug.LogError("Could not read the save " + path + ": " + e.Message);
			}
		}

		if(mData == null) {
			mData = new SaveData();
		}
	}

	public void save() {
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllText(getFilePath(), JsonConvert.SerializeObject(mData, Formatting.Indented));
	}

	/// <summary>
	/// Clears every value, writes the empty save and then tells the listeners.
	/// </summary>
	public void reset() {
		mData = new SaveData();
		save();

		if(onSaveReset != null) {
			onSaveReset();
		}
	}

	public bool hasKey(string key) {
		return mData.ints.ContainsKey(key) || mData.floats.ContainsKey(key) || mData.strings.ContainsKey(key);
	}

	private void removeKey(string key) {
		mData.ints.Remove(key);
		mData.floats.Remove(key);
		mData.strings.Remove(key);
	}

	public int getInt(string key, int defaultValue) {
		int value;
		return mData.ints.TryGetValue(key, out value) ? value : defaultValue;
	}

	public void setInt(string key, int value) {
		removeKey(key);
		mData.ints[key] = value;
	}

	public float getFloat(string key, float defaultValue) {
		float value;
		return mData.floats.TryGetValue(key, out value) ? value : defaultValue;
	}

	public void setFloat(string key, float value) {
		removeKey(key);
		mData.floats[key] = value;
	}

	public string getString(string key, string defaultValue) {
		string value;
		return mData.strings.TryGetValue(key, out value) ? value : defaultValue;
	}

	public void setString(string key, string value) {
		removeKey(key);
		mData.strings[key] = value;
	}
}
