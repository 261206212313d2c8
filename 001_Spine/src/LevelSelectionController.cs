/*
 * Drives a level picker whose buttons sit in a tk2d scrollable area. Pressing a button selects its
 * index, shows its label and fills a dropdown with the matching names from _exits. The start
 * button then loads the scene named by that label. _exits is read with the same index as the
 * button children, so both must stay in the same order. Two more buttons open a store menu for
 * player 0 or 1.
 */
using UnityEngine;

public class LevelSelectionController : MonoBehaviour
{
	public float _yStart;
	public float _yOffset;
	public GameObject _storeMenu;
	public GameObject _buttonPrefab;
	public tk2dUIScrollableArea _scrollableArea;
	public tk2dTextMesh _levelText;
	public tk2dUIDropDownMenu _dropDown;
	
	
	[HideInInspector]
	[SerializeField]
	public ExitInfo[] _exits;
	
	
	private int mCurrIndex = 0;
	
	#region Unity / Game Loop Functions
	void Start()
	{
		// Measures the scroll length from the container origin (Encapsulate adds it) along the
		// scroll axis, then enlarges it by 2%. Example: content 10 units long gives 10.2.
		Bounds contentBounds = Utils.GetRendererBoundsInChildren(_scrollableArea.contentContainer.transform, _scrollableArea.contentContainer.transform);
		contentBounds.Encapsulate( Vector3.zero );
		float contentLength = _scrollableArea.scrollAxes == tk2dUIScrollableArea.Axes.XAxis ? contentBounds.size.x : contentBounds.size.y;
		
		_scrollableArea.ContentLength = (contentLength) * 1.02f;
		
		refreshLevelInfo();
	}
	#endregion
	
	
	#region Publice API
	private void refreshLevelInfo()
	{
		string buttonText = getButtonText(mCurrIndex);
		_levelText.text = buttonText;
		// maxChars is sized to the label so the mesh can hold every character.
		_levelText.maxChars = buttonText.Length;
		
		_dropDown.ItemList.Clear();
		foreach ( string name in _exits[mCurrIndex].names )
		{
			_dropDown.ItemList.Add(name);
		}
		
		_dropDown.UpdateList();
	}
	
	private int getButtonIndex(tk2dUIItem btn)
	{
		// Returns the child position of the pressed item, or -1 when it isn't a child of the
		// container.
		for ( int i = _scrollableArea.contentContainer.transform.childCount - 1; i >= 0; --i )
		{
			if ( _scrollableArea.contentContainer.transform.GetChild(i).GetComponent<tk2dUIItem>() == btn )
			{
				return i;
			}
		}
		
		return -1;
	}
	
	private string getButtonText( int index )
	{
		Transform child = _scrollableArea.contentContainer.transform.GetChild(index);
		// The label is expected on the first child of the first child of each button.
		return child.GetChild(0).GetChild(0).GetComponent<tk2dTextMesh>().text;
	}
	
	public void onButtonPressed(tk2dUIItem btn)
	{
		mCurrIndex = getButtonIndex(btn);
		
		refreshLevelInfo();
	}
	
	public void onStartLevelButtonPressed()
	{
		string exitScene = getButtonText(mCurrIndex);
		
		// The dropdown's selected text is handed to SpawnManager as the spawn point id before
		// LoadLevel starts the new scene.
		string spawnPointId = _dropDown.selectedTextMesh.text;
		SpawnManager spawnMan = SpawnManager.getInstance();
		spawnMan.setSpawnPointId(spawnPointId);
		Application.LoadLevel(exitScene);
	}
	
	public void onOpenStore1ButtonPressed()
	{
		openStore(0);
	}
	
	public void onOpenStore2ButtonPressed()
	{
		openStore(1);
	}
	
	private void openStore(int playerIndex)
	{
		Utils.setMouseLock(false);
		
		GameObject storeGO = (GameObject)Instantiate(_storeMenu);
		// Parented to the main camera, 5 units in front of it, so the menu moves with the camera.
		storeGO.transform.parent = Camera.main.transform;
		storeGO.transform.localPosition = new Vector3(0.0f, 0.0f, 5.0f);
		StoreMenu storeMenu = storeGO.GetComponent<StoreMenu>();
		storeMenu._playerIndex = playerIndex;
	}
	#endregion
	
	#region Implementation Helper Functions
	#endregion
	
	
	#region Debug
	#endregion
	
	
	#region Nested Classes
	[System.Serializable]
	public class ExitInfo
	{
		public string[] names;
	}
	#endregion
}
