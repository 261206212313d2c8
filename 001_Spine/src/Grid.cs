/*
 * Keeps a grid of integer cell codes in a flat array indexed as line * _cols + col, plus links
 * between cells and optional rectangles per cell, and turns them into areas and drawn sprites.
 * Every public change (resizeGrid, setCell, clear, setConnection) ends in updateGridTotal. That
 * call first rebuilds areas by flood-filling across Fill links, then may rebuild the child sprites
 * under _content. An area keeps its map name across rebuilds by taking it from the old area it
 * shares the most cells with. During play, only cells and links of visited maps are drawn, and the
 * player marker and per-area icons are placed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class Grid : MonoBehaviour {
	/// <summary>
	/// Raised at the end of each full redraw in updateGrid, after all sprites have been created.
	/// </summary>
	public Action OnGridUpdated;

	public enum ConnectionMode {
		Fill = 0,
		Door = 1
	}

	[Serializable]
	public class Connection {
		public ConnectionMode mode = ConnectionMode.Fill;
		public int fromLine = 0;
		public int fromCol = 0;
		public int toLine = 0;
		public int toCol = 0;

		public Connection() {}

		public bool isSameConnection(Connection other) {
			return (other.fromLine == fromLine && other.fromCol == fromCol && other.toLine == toLine && other.toCol == toCol);
		}
	}

	[Serializable]
	public class AreaInfo {
		public string mapName;
		public Vector2[] cells;
		public Rect[] rects;

		public AreaInfo() {}
	}

	[Serializable]
	public class CellAreaDictionary : Dictionary<int, Rect> {
		public CellAreaDictionary() {}
	}

	public string _sheetFilename;
	public string _worksheetName;
	public tk2dTiledSprite _tileSprite;
	public GameObject _fillSprite;
	public GameObject _connectionSprite;
	public GameObject _content;
	public GameObject _playerMarker;
	public GameObject[] _markers;

	[HideInInspector]
	public int _cols = 0;
	[HideInInspector]
	public int _lines = 0;

	[SerializeField, HideInInspector]
	private int[] mGrid;
	[HideInInspector, SerializeField]
	private Connection[] mConnections;
	[SerializeField, HideInInspector]
	private AreaInfo[] mAreas;
	/// <summary>
	/// Rectangle per cell, keyed by line * _cols + col; updateAreas copies these into each area's
	/// rects.
	/// </summary>
	[SerializeField, HideInInspector]
	private CellAreaDictionary mCellsArea = new CellAreaDictionary();

	void Start() {
		_fillSprite.SetActive(false);
		_connectionSprite.SetActive(false);

		foreach (GameObject obj in _markers) {
			obj.SetActive(false);
		}
		
		// Area names depend on mAreas already holding serialized data, so areas are recomputed
		// before drawing.
		updateGridTotal(true);
	}

	/// <summary>
	/// Cells inside both the old and new sizes keep their codes; new cells start at 0. mConnections
	/// must already be non-null here.
	/// </summary>
	public void resizeGrid(int cols, int lines, bool shouldUpdateGrid = true) {
		int[] newGrid = new int[cols * lines];
		if (mGrid != null) {
			int minCols = Mathf.Min(_cols, cols), minLines = Mathf.Min(_lines, lines);
			for (int l = 0; l < minLines; l++) {
				for (int c = 0; c < minCols; c++) {
					newGrid[l * cols + c] = mGrid[l * _cols + c];
				}
			}
		}

		List<Connection> minConnections = new List<Connection>();
		// Links are kept only if both endpoints still fit the new size.
		for (int k = mConnections.Length - 1; k >= 0; k--) {
			if (mConnections[k].fromCol < cols && mConnections[k].fromLine < lines && 
			    mConnections[k].toCol < cols && mConnections[k].toLine < lines) {
				minConnections.Add(mConnections[k]);
			}
		}
		mConnections = minConnections.ToArray();

		CellAreaDictionary minCellsArea = new CellAreaDictionary();
		foreach (KeyValuePair<int, Rect> p in mCellsArea) {
			int c = p.Key % _cols, l = p.Key / _cols;
			if (c >= 0 && c < cols && l >= 0 && l < lines) {
				minCellsArea.Add(l * cols + c, p.Value);
			}
		}
		mCellsArea = minCellsArea;

		// The grid and sizes are swapped only after the remapping above, which still needs the old
		// _cols.
		mGrid = newGrid;
		_cols = cols;
		_lines = lines;

        updateGridTotal(shouldUpdateGrid);
    }

    /// <summary>
    /// Areas are always recomputed; the costlier sprite rebuild can be skipped with false, e.g.
    /// while batching edits.
    /// </summary>
    public void updateGridTotal(bool shouldUpdateGrid = true)
    {
        updateAreas();
        if (shouldUpdateGrid)
        {
            updateGrid();
        }
    }

	void updateGrid() {
		if (_tileSprite == null) {
			return;
		}

		Bounds spriteSize = _tileSprite.GetCurrentSpriteDef().GetBounds();
		Vector2 cellSize = spriteSize.size;
		Vector2 cellHalfSize = cellSize * 0.5f;
		float spriteScale = _tileSprite.Collection.halfTargetHeight * 2;
		// markSize.x reduces to spriteSize.y * spriteScale, so for bounds 0.32 by 0.16 both sides
		// are 0.16 * spriteScale; the backing sprite then spans cols by lines of these.
		Vector2 markSize = new Vector2(spriteSize.size.y / spriteSize.size.x * cellSize.x * spriteScale, cellSize.y * spriteScale);
		_tileSprite.dimensions = new Vector2(markSize.x * _cols, markSize.y * _lines);

		// DestroyImmediate removes the child at once and shifts indices, so child 0 is destroyed
		// once per original child.
		for (int i = _content.transform.childCount; i > 0; --i) {
			DestroyImmediate(_content.transform.GetChild(0).gameObject, true);
		}

		MapManager mmInst = MapManager.getInstance();
		for (int l = 0; l < _lines; l++) {
			for (int c = 0; c < _cols; c++) {
				// Codes of zero or below count as empty and are neither drawn nor flooded.
				if (mGrid[l * _cols + c] <= 0) {
					continue;
				}

				if (Application.isPlaying) {
					AreaInfo ai = getAreaInfo(c, l);
					if (ai == null || !mmInst.isSectionVisited(ai.mapName)) {
						continue;
					}
				}

				// Cell centre in local space: cell (2,1) with size (1,1) lands at (2.5,1.5).
				Vector2 pos = new Vector2(cellSize.x * c, cellSize.y * l) + cellHalfSize;
				GameObject fill = (GameObject)Instantiate(_fillSprite, Vector3.zero, Quaternion.identity);
				fill.transform.parent = _content.transform;
				fill.transform.localScale = Vector3.one;
				fill.transform.localPosition = pos;
				if (!Application.isPlaying) {
					// Editor previews are hidden and left out of the saved scene, since they are
					// rebuilt on each update anyway.
					fill.hideFlags = HideFlags.HideAndDontSave;
				}
				fill.SetActive(true);
			}
		}

		foreach (Connection connection in mConnections) {
			Vector2 fromPos = new Vector2(cellSize.x * connection.fromCol, cellSize.y * connection.fromLine) + cellHalfSize;
			Vector2 toPos = new Vector2(cellSize.x * connection.toCol, cellSize.y * connection.toLine) + cellHalfSize;
			// The link sprite sits halfway between the two cell centres, e.g. (0.5,0.5) and
			// (1.5,0.5) give (1,0.5).
			Vector2 midPos = (fromPos + toPos) * 0.5f;
			GameObject sprite = null;
			switch (connection.mode) {
			case ConnectionMode.Fill:
				sprite = _fillSprite;
				break;
			case ConnectionMode.Door:
				sprite = _connectionSprite;
				break;
			};

			if (Application.isPlaying) {
				AreaInfo fromAi = getAreaInfo(connection.fromCol, connection.fromLine);
				AreaInfo toAi = getAreaInfo(connection.toCol, connection.toLine);
				if (fromAi == null || toAi == null) {
					sprite = null;
				} else {
					switch (connection.mode) {
					case ConnectionMode.Fill:
						// A Fill link shows only when both sides are visited; a Door shows when
						// either side is.
						if (!mmInst.isSectionVisited(fromAi.mapName) || !mmInst.isSectionVisited(toAi.mapName)) {
							sprite = null;
						}
						break;
					case ConnectionMode.Door:
						if (!mmInst.isSectionVisited(fromAi.mapName) && !mmInst.isSectionVisited(toAi.mapName)) {
							sprite = null;
						}
						break;
					}
				}
			}

			if (sprite != null) {
				Quaternion dir = Quaternion.identity;
				// Links between cells in the same column are vertical, so the sprite is turned a
				// quarter turn.
				if (connection.fromCol == connection.toCol) {
					dir = Quaternion.Euler(0, 0, 90);
				}
				GameObject instance = (GameObject)Instantiate(sprite, Vector3.zero, dir);
				instance.transform.parent = _content.transform;
				instance.transform.localScale = Vector3.one;
				instance.transform.localPosition = midPos;
				if (!Application.isPlaying) {
					instance.hideFlags = HideFlags.HideAndDontSave;
				}
				instance.SetActive(true);
			}
		}

		if (Application.isPlaying) {
			showPlayerInfo();
		}

        if (OnGridUpdated != null)
        {
            OnGridUpdated();
        }
	}

	/// <summary>
	/// Averages the centres of all cells in the area; areas from updateAreas always hold at least
	/// one cell.
	/// </summary>
	Vector2 getAreaMidPos(AreaInfo area) {
		Vector2 pos = Vector2.zero;
		Array.ForEach(area.cells, (v) => {
			pos += getCellPos(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y));
		});
		pos /= area.cells.Length;
		return pos;
	}
	
	/// <summary>
	/// Searches rects from last to first and returns the centre of the cell at the same index in
	/// cells; if no rect holds (c, l) or there are none, falls back to the area centre.
	/// </summary>
	Vector2 getCellPosForTiles(AreaInfo ai, int c, int l) {
		if (ai.rects != null) {
			Vector2 v = new Vector2(c, l);
			for (int i = ai.rects.Length - 1; i >= 0; i--) {
				if (ai.rects[i].Contains(v)) {
					return getCellPos(Mathf.RoundToInt(ai.cells[i].x), Mathf.RoundToInt(ai.cells[i].y));
				}
			}
		}
		return getAreaMidPos(ai);
	}

	/// <summary>
	/// Places the player marker in the current level's area, at tile-cell precision when the player
	/// is over a tile map, and adds one icon per cell type reported for each area.
	/// </summary>
	void showPlayerInfo() {
		MapManager mmInst = MapManager.getInstance();
		//Current map
		AreaInfo ai = getAreaInfo(LevelManager.getInstance().getCurrentLevelName());
		if (ai != null) {
			PlayerController pc = PlayerManager.getInstance().getMainPlayer();
			int currentCol = 0, currentLine = 0;
			tk2dTileMap tileMap = pc == null ? null : TileMapManager.getInstance().getTileMapAt(pc.getCenterPos(), out currentCol, out currentLine);
			Vector3 pos;
			if (tileMap != null) {
				pos = getCellPosForTiles(ai, currentCol, currentLine);
			} else {
				pos = getAreaMidPos(ai);
			}
			// Keeps the marker's own depth so only x and y follow the map.
			pos.z = _playerMarker.transform.localPosition.z;
			_playerMarker.transform.localPosition = pos;
			_playerMarker.SetActive(true);
		} else {
			_playerMarker.SetActive(false);
		}

		foreach (AreaInfo area in mAreas) {
			List<MapManager.CellType> types = mmInst.getSectionCellTypes(area.mapName);
			if (types == null) {
				continue;
			}

			Vector3 localPos = getAreaMidPos(area);
			localPos.z = -0.15f;
			foreach (MapManager.CellType type in types) {
				// _markers is indexed by the cell type's integer value, so it needs an entry for
				// every value getSectionCellTypes can return.
				GameObject icon = (GameObject)Instantiate(_markers[(int)type]);
				icon.transform.parent = _content.transform;
				icon.transform.localScale = Vector3.one;
				icon.transform.localPosition = localPos;
				icon.SetActive(true);
			}
		}
	}

	public Vector2 getCellPos(int c, int l) {
		Vector2 spriteSize = _tileSprite.GetCurrentSpriteDef().GetBounds().size;
		return new Vector2(spriteSize.x * c, spriteSize.y * l) + spriteSize * 0.5f;
	}

	public void updateAreas() {
        // done marks cells already given to an area, so each positive cell ends up in exactly one
        // area.
        bool[] done = new bool[this._lines * this._cols];
		List<AreaInfo> areas = new List<AreaInfo>();
		for (int l = 0; l < _lines; l++) {
			for (int c = 0; c < _cols; c++) {
				List<Vector2> cells = new List<Vector2>();
				flood(ref cells, ref done, c, l);
				if (cells.Count <= 0) {
					continue;
				}

				AreaInfo info = new AreaInfo();
				info.cells = cells.ToArray();
				List<Rect> rects = new List<Rect>();
				foreach (Vector2 v in cells) {
					Rect rect;
					if (mCellsArea.TryGetValue(Mathf.RoundToInt(v.y) * _cols + Mathf.RoundToInt(v.x), out rect)) {
						rects.Add(rect);
					}
				}
				info.rects = rects.Count > 0 ? rects.ToArray() : null;

				// This reads the previous mAreas, which is why mAreas is replaced only after the
				// loop; a fresh area with no overlap keeps a null mapName.
				AreaInfo closestInfo = getClosestArea(info);
				if (closestInfo != null) {
					info.mapName = closestInfo.mapName;
				}
				areas.Add(info);
			}
		}
		mAreas = areas.ToArray();
	}

	/// <summary>
	/// Counts cells each old area shares with fromArea and keeps the strict best; ties go to the
	/// earlier area, and zero overlap returns null.
	/// </summary>
	AreaInfo getClosestArea(AreaInfo fromArea) {
		if (mAreas == null) {
			return null;
		}

		AreaInfo result = null;
		int value = 0;
		foreach (AreaInfo info in mAreas) {
			int sharedCells = 0;
			foreach (Vector2 vec in info.cells) {
				if (Array.FindIndex(fromArea.cells, (v) => {  return Utils.approximately(v.x, vec.x) && Utils.approximately(v.y, vec.y); }) >= 0) {
					sharedCells++;
				}
			}
			if (sharedCells > value) {
				value = sharedCells;
				result = info;
			}
		}
		return result;
	}

	/// <summary>
	/// Depth-first fill over the four orthogonal neighbours, crossing only where a Fill link
	/// exists; Door links and plain adjacency do not join areas.
	/// </summary>
	void flood(ref List<Vector2> cells, ref bool[] done, int c, int l) {
		if (c  < 0 || l < 0 
		    || c >= _cols || l >= _lines) {
			return;
		}
		
		int pos = l * _cols + c;
		if (mGrid[pos] <= 0 || done[pos]) {
			return;
		}
		
		cells.Add(new Vector2(c, l));
		done[pos] = true;
		
		for (int i = -1; i <= 1; i++) {
			for (int j = -1; j <= 1; j++) {
				// Skips the centre and the four diagonals, leaving the offsets (-1,0), (1,0),
				// (0,-1) and (0,1).
				if (i == j || (i != 0 && j != 0)) {
					continue;
				}

				ConnectionMode mode;
				if (getConnection(c, l, c + i, l + j, out mode)) {
					switch (mode) {
					case ConnectionMode.Fill:
						flood(ref cells, ref done, c + i, l + j);
						break;
					}
				}
			}
		}
	}
	
	public int getCell(int c, int l) {
		return mGrid[l * _cols + c];
	}

	public void setCell(int c, int l, int val, bool shouldUpdateGrid = true) {
		mGrid[l * _cols + c] = val;
		// Clearing a cell to 0 also drops every link touching it; other values keep their links.
		if (val == 0) {
			clearConnections(c, l);
		}
		updateGridTotal(shouldUpdateGrid);
	}

	public void clear(bool shouldUpdateGrid = true) {
		// Cell rectangles in mCellsArea are kept.
		Array.Clear(mGrid, 0, mGrid.Length);
		mConnections = new Connection[0];
		updateGridTotal(shouldUpdateGrid);
	}

	public bool getConnection(int fromC, int fromL, int toC, int toL, out ConnectionMode mode) {
		Connection c = new Connection();
		int from = fromL * _cols + fromC;
		int to = toL * _cols + toC;
		// Puts the pair in the same order as setConnection so lookups match however the caller
		// orders the cells.
		if (from < to) {
			c.fromCol = fromC;
			c.fromLine = fromL;
			c.toCol = toC;
			c.toLine = toL;
		} else {
			c.fromCol = toC;
			c.fromLine = toL;
			c.toCol = fromC;
			c.toLine = fromL;
		}

		foreach (Connection item in mConnections) {
			if (item.isSameConnection(c)) {
				mode = item.mode;
				return true;
			}
		}

		// When no link exists, mode is set to Fill and false is returned, so callers must check
		// the result.
		mode = ConnectionMode.Fill;
		return false;
	}

	public void setConnection(int fromC, int fromL, int toC, int toL, ConnectionMode mode, bool shouldUpdateGrid = true) {
		int fromCellCode = getCell(fromC, fromL);
		int toCellCode = getCell(toC, toL);

		bool shouldSet = true;
		switch (mode) {
		case ConnectionMode.Fill:
			// Fill needs both cells filled and Door needs at least one; otherwise the call does
			// nothing.
			shouldSet = (fromCellCode > 0 && toCellCode > 0);
			break;
		case ConnectionMode.Door:
			shouldSet = (fromCellCode > 0 || toCellCode > 0);
			break;
		}

		if (shouldSet) {
			Connection c = new Connection();
			c.mode = mode;
			int from = fromL * _cols + fromC;
			int to = toL * _cols + toC;
			if (from < to) {
				c.fromCol = fromC;
				c.fromLine = fromL;
				c.toCol = toC;
				c.toLine = toL;
			} else {
				c.fromCol = toC;
				c.fromLine = toL;
				c.toCol = fromC;
				c.toLine = fromL;
			}

			if (mConnections == null) {
				mConnections = new Connection[1];
				mConnections[0] = c;
                updateGridTotal(shouldUpdateGrid);
			} else {
				bool hasConnection = false;
				for (int i = mConnections.Length - 1; i >= 0; i--) {
					if (mConnections[i].isSameConnection(c)) {
						// An existing link only changes mode, and the grid is refreshed only when
						// something actually changed.
						if (mConnections[i].mode != mode) {
							mConnections[i].mode = mode;
							updateGridTotal(shouldUpdateGrid);
						}
						hasConnection = true;
						break;
					}
				}
				
				if (!hasConnection) {
					Array.Resize(ref mConnections, mConnections.Length + 1);
					mConnections[mConnections.Length - 1] = c;
                    updateGridTotal(shouldUpdateGrid);
				}
			}
		}
	}
	
	void clearConnections(int c, int l) {
		List<Connection> minConnections = new List<Connection>();
		for (int i = mConnections.Length - 1; i >= 0; i--) {
			// Keeps a link only if neither endpoint is (c, l).
			if (mConnections[i].fromCol != c || mConnections[i].fromLine != l) {
				if (mConnections[i].toCol != c || mConnections[i].toLine != l) {
					minConnections.Add(mConnections[i]);
				}
			}
		}
		mConnections = minConnections.ToArray();
	}

	public string getMapForCell(int c, int l) {
		AreaInfo ai = getAreaInfo(c, l);
		if (ai != null) {
			return ai.mapName;
		}
		return string.Empty;
	}

	/// <summary>
	/// Renames only the in-memory area; updateAreas carries the name forward through the overlap
	/// match in getClosestArea.
	/// </summary>
	public void setMapForCell(int c, int l, string mapName) {
		for (int i = mAreas.Length - 1; i >= 0; i--) {
			foreach (Vector2 v in mAreas[i].cells) {
				if (Utils.approximately(v.x, c) && Utils.approximately(v.y, l)) {
					mAreas[i].mapName = mapName;
					return;
				}
			}
		}
	}

	public AreaInfo getAreaInfo(int c, int l) {
		foreach (AreaInfo ai in mAreas) {
			foreach (Vector2 v in ai.cells) {
				if (Utils.approximately(v.x, c) && Utils.approximately(v.y, l)) {
					return ai;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first area with that name, or null.
	/// </summary>
	public AreaInfo getAreaInfo(string mapName) {
		foreach (AreaInfo ai in mAreas) {
			if(ai.mapName == mapName) {
				return ai;
			}
		}
		return null;
	}

	public AreaInfo[] getAreasInfo() {
		return mAreas;
	}

	public void clearCellAreas() {
		mCellsArea.Clear();
	}

	/// <summary>
	/// Does not recompute areas; the rect reaches area rects on the next updateAreas.
	/// </summary>
	public void setCellArea(int c, int l, Rect area) {
		int code = l * _cols + c;
		if (mCellsArea.ContainsKey(code)) {
			mCellsArea[code] = area;
		} else {
			mCellsArea.Add(code, area);
		}
	}

	public Rect[] getCellAreas(int c, int l) {
		AreaInfo ai = getAreaInfo(c, l);
		if (ai != null) {
			return ai.rects;
		}
		return null;
	}

	/// <summary>
	/// Changes only the area's copy; the next updateAreas rebuilds rects from mCellsArea and drops
	/// this edit.
	/// </summary>
	public void updateArea(int c, int l, Rect oldArea, Rect newArea) {
		AreaInfo ai = getAreaInfo(c, l);
		if (ai == null || ai.rects == null) {
			return;
		}

		for (int i = ai.rects.Length - 1; i >= 0; i--) {
			if (ai.rects[i].Equals(oldArea)) {
				ai.rects[i] = newArea;
				break;
			}
		}
	}
}
