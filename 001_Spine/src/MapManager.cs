using System.Collections.Generic;

/// <summary>
/// The map of visited sections (a section is a level name, as Grid's areas name them) and the marks
/// shown on them. Every change goes into the save at once; save() writes the save to disk.
/// </summary>
public class MapManager {

	// Values index Grid._markers.
	public enum CellType { Objective, Ship };

	private const string VisitedSaveKey = "map_visited_sections";
	private const string TypesSaveKey = "map_section_types";

	private List<string> mVisitedSections;
	private Dictionary<string, List<CellType>> mSectionTypes;

	private static MapManager mInstance = null;

	public static MapManager getInstance() {
		if(mInstance == null) {
			mInstance = new MapManager();
		}

		return mInstance;
	}

	public static void release() {
		if(mInstance != null) {
			SaveManager.getInstance().onSaveReset -= mInstance.onSaveReset;
		}

		mInstance = null;
	}

	/// <summary>
	/// Saved as "name;name;..." and "name;type;name;type;..." with the type as a number.
	/// </summary>
	private MapManager() {
		SaveManager save = SaveManager.getInstance();

		mVisitedSections = new List<string>();
		string visited = save.getString(VisitedSaveKey, string.Empty);
		if(visited.Length > 0) {
			mVisitedSections.AddRange(visited.Split(';'));
		}

		mSectionTypes = new Dictionary<string, List<CellType>>();
		string[] types = save.getString(TypesSaveKey, string.Empty).Split(';');
		for(int i = 0; i < types.Length - 1; i += 2) {
			addType(types[i], (CellType)int.Parse(types[i + 1]));
		}

		// A reset save drops this instance, so the next getInstance reads the empty map.
		save.onSaveReset += onSaveReset;
	}

	private void onSaveReset() {
		release();
	}

	public void setSectionVisible(string section, bool visible) {
		if(visible == isSectionVisited(section)) {
			return;
		}

		if(visible) {
			mVisitedSections.Add(section);
		} else {
			mVisitedSections.Remove(section);
		}
		store();
	}

	public bool isSectionVisited(string section) {
		return mVisitedSections.Contains(section);
	}

	/// <summary>
	/// Null when the section has no marks.
	/// </summary>
	public List<CellType> getSectionCellTypes(string section) {
		List<CellType> types;
		return mSectionTypes.TryGetValue(section, out types) ? types : null;
	}

	public void addSectionType(string section, CellType type) {
		if(addType(section, type)) {
			store();
		}
	}

	public void clearAllCellsOfType(CellType type) {
		List<string> emptySections = new List<string>();
		foreach(KeyValuePair<string, List<CellType>> pair in mSectionTypes) {
			pair.Value.Remove(type);
			if(pair.Value.Count <= 0) {
				emptySections.Add(pair.Key);
			}
		}

		foreach(string section in emptySections) {
			mSectionTypes.Remove(section);
		}
		store();
	}

	public void save() {
		store();
		SaveManager.getInstance().save();
	}

	private bool addType(string section, CellType type) {
		List<CellType> types;
		if(!mSectionTypes.TryGetValue(section, out types)) {
			types = new List<CellType>();
			mSectionTypes.Add(section, types);
		}

		if(types.Contains(type)) {
			return false;
		}
		types.Add(type);
		return true;
	}

	private void store() {
		SaveManager save = SaveManager.getInstance();
		save.setString(VisitedSaveKey, string.Join(";", mVisitedSections.ToArray()));

		List<string> types = new List<string>();
		foreach(KeyValuePair<string, List<CellType>> pair in mSectionTypes) {
			foreach(CellType type in pair.Value) {
				types.Add(pair.Key);
				types.Add(((int)type).ToString());
			}
		}
		save.setString(TypesSaveKey, string.Join(";", types.ToArray()));
	}
}
