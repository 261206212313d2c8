/*
 * Runs the main menu. At wake it focuses New Game or Resume depending on whether SpawnManager
 * reports a saved level, and it hides the character picker. Each button handler first blocks
 * input, may ask for confirmation through a GenericDialog, and then does one of four things: fades
 * into character selection, rebuilds SpawnManager state and loads a level, opens the options
 * popup, or quits. Input blocking covers every active tk2dUIItem in the scene and both selection
 * controllers. It is lifted again only by dialog dismissal, options exit, or the picker's own
 * fade-done step.
 */
using System;
using UnityEngine;
using Selbevio.Core;

public class MainMenuController : MonoBehaviour {
	public AudioClip _music;
	public string InitialLevelName;
	public string GoogleAnalyticsId;
	public string KickstarterLink;
	public tk2dTextMesh _buildVersionLabel;
	public SelectionController _selectionController;
	public SelectableMenuItem _itemNewGame;
	public SelectableMenuItem _itemResume;
	public GameObject _optionsMenuPrefab;
	public SelectionController _characterSelectionController;
	public SelectableMenuItem _bobItem;
	public SelectableMenuItem _kateItem;
	public GameObject[] _characterSelectionDisappearUpObjects;
	public GameObject[] _characterSelectionDisappearDownObjects;
	public tk2dSprite _logo;
	public tk2dSprite _selectText;
	public float _characterSelectionAppearTime;
	public float _characterSelectionDisappearUpOffset;
	public float _characterSelectionDisappearDownOffset;
	public float _selectTextScaleSpeed;
	public float _selectTextMinScale;
	public float _selectTextMaxScale;

	private void Awake() {
		SpawnManager spawnManager = SpawnManager.getInstance();
		string savedLevel = spawnManager.getSavedLevel();
		// A null or empty saved level name counts as having no save, both here and in the two
		// button handlers below.
		if (savedLevel == null || savedLevel.Length <= 0) {
			// New Game
			_selectionController._startMenuItem = _itemNewGame;
		}
		else {
			// Resume
			_selectionController._startMenuItem = _itemResume;
		}
		// The picker items start with both their click and selection components off, so they
		// cannot react before the fade reveals them. onCharacterSelectionFadeDone turns them back
		// on.
		_bobItem.GetComponent<tk2dUIItem>().enabled = false;
		_kateItem.GetComponent<tk2dUIItem>().enabled = false;
		_bobItem.GetComponent<SelectableMenuItem>().enabled = false;
		_kateItem.GetComponent<SelectableMenuItem>().enabled = false;
		_characterSelectionController.gameObject.SetActive(false);
		_selectText.gameObject.SetActive(false);
	}

	private void Start() {
		MusicManager.getInstance().playMusic(_music, true, false, 0);
		AnalyticsManager.getInstance().setup(GoogleAnalyticsId);
		_buildVersionLabel.text = LogManager.AppVersion;
	}
	/// <summary>
	/// Toggles every tk2dUIItem that FindObjectsOfType returns, which covers only active objects,
	/// then forwards the flag to both selection controllers. The picker items' components are then
	/// set to whether the picker object is active, overriding the loop for those two items whatever
	/// the value of block.
	/// </summary>
	private void setInputBlocked(bool block) {
		tk2dUIItem[] items = UnityEngine.Object.FindObjectsOfType(typeof(tk2dUIItem)) as tk2dUIItem[];
		foreach (tk2dUIItem item in items) {
			item.enabled = !block;
		}
		_selectionController.setInputBlocked(block);
		_characterSelectionController.setInputBlocked(block);
		_bobItem.GetComponent<tk2dUIItem>().enabled = _characterSelectionController.gameObject.activeSelf;
		_kateItem.GetComponent<tk2dUIItem>().enabled = _characterSelectionController.gameObject.activeSelf;
		_bobItem.GetComponent<SelectableMenuItem>().enabled = _characterSelectionController.gameObject.activeSelf;
		_kateItem.GetComponent<SelectableMenuItem>().enabled = _characterSelectionController.gameObject.activeSelf;
	}
	
	private void loadLevel(string levelName) {
		SceneFadeTransition.transitionTo(levelName, false);
	}
	
	/// <summary>
	/// With no save, goes straight to character selection. Otherwise it asks first, because
	/// startNewGame resets SaveManager. Input stays blocked until the dialog is dismissed or the
	/// picker finishes fading in.
	/// </summary>
	public void onNewGamePressed() {
		setInputBlocked(true);
		SpawnManager spawnManager = SpawnManager.getInstance();
		string savedLevel = spawnManager.getSavedLevel();
		if (savedLevel == null || savedLevel.Length <= 0) {
			showCharacterSelection();
		}
		else {
			GenericDialog dialog = GenericDialog.createGenericDialog("warning", "new_game_confirmation");
			// The green button leads into the picker. Dismissal unblocks input through
			// onDialogDismissed.
			dialog.onGreenButtonClick += onNewGameConfirmed;
			dialog.onDialogDismissed += onDialogDismissed;
			dialog.setGreenButton("ok");
			dialog.setRedButton("cancel");
			dialog.show();
		}
	}

	private void onNewGameConfirmed(GenericDialog obj) {
		showCharacterSelection();
	}

	/// <summary>
	/// Disables items directly rather than through setInputBlocked, so the picker items stay off
	/// for the whole fade instead of being forced to match the picker's active state.
	/// </summary>
	private void showCharacterSelection() {
		// Disable inputs
		tk2dUIItem[] items = UnityEngine.Object.FindObjectsOfType(typeof(tk2dUIItem)) as tk2dUIItem[];
		foreach (tk2dUIItem item in items) {
			item.enabled = false;
		}
		_selectionController.gameObject.SetActive(false);

		// Animate stuff
		foreach (GameObject obj in _characterSelectionDisappearUpObjects) {
			// ignoretimescale keeps these moves running even if the game's timescale is zero.
			iTween.MoveBy(obj, iTween.Hash("amount", new Vector3(0.0f, _characterSelectionDisappearUpOffset, 0.0f), "time", _characterSelectionAppearTime, "easetype", iTween.EaseType.easeInSine, "ignoretimescale", true));
		}
		foreach (GameObject obj in _characterSelectionDisappearDownObjects) {
			iTween.MoveBy(obj, iTween.Hash("amount", new Vector3(0.0f, _characterSelectionDisappearDownOffset, 0.0f), "time", _characterSelectionAppearTime, "easetype", iTween.EaseType.easeInSine, "ignoretimescale", true));
		}
		// Drives a value from 0 to 1 over _characterSelectionAppearTime, calling
		// setCharacterSelectionAlpha on each update and onCharacterSelectionFadeDone at the end.
		// iTween looks up both methods by name on this object, so renaming either one breaks the
		// tween without any compile error.
		iTween.ValueTo(base.gameObject, iTween.Hash("time", _characterSelectionAppearTime, "from", 0.0f, "to", 1.0f, "easetype", iTween.EaseType.easeInOutSine, "onupdate", "setCharacterSelectionAlpha", "oncomplete", "onCharacterSelectionFadeDone", "ignoretimescale", true));
		_selectText.gameObject.SetActive(true);
		// Sets alpha to zero right away so the newly activated select text does not show at full
		// opacity before the first tween update.
		setCharacterSelectionAlpha(0.0f);
	}

	/// <summary>
	/// Cross-fades the two sprites. The select text takes the given alpha and the logo takes its
	/// complement, so 0.25 gives text 0.25 and logo 0.75.
	/// </summary>
	private void setCharacterSelectionAlpha(float alpha) {
		Color color = _selectText.color;
		color.a = alpha;
		_selectText.color = color;
		color = _logo.color;
		color.a = 1.0f - alpha;
		_logo.color = color;
	}

	/// <summary>
	/// Activates the picker, unblocks only its controller, and selects _bobItem by default. Calling
	/// onSelectionChanged directly makes the highlight appear without waiting for a selection
	/// event.
	/// </summary>
	private void onCharacterSelectionFadeDone() {
		_characterSelectionController.gameObject.SetActive(true);
		_characterSelectionController.setInputBlocked(false);
		_bobItem.GetComponent<tk2dUIItem>().enabled = true;
		_kateItem.GetComponent<tk2dUIItem>().enabled = true;
		_kateItem.GetComponent<SelectableMenuItem>().enabled = true;
		SelectableMenuItem item = _bobItem.GetComponent<SelectableMenuItem>();
		item.enabled = true;
		_characterSelectionController.setSelection(_bobItem);
		_bobItem.GetComponentInChildren<SelectableMenuItemObject>().onSelectionChanged(item);
	}

	/// <summary>
	/// scaleUpSelectText and scaleDownSelectText call each other through oncomplete, so once one
	/// starts the text pulses between the min and max scale forever. Because the tween is
	/// speed-based, each leg's duration depends on the scale distance covered.
	/// </summary>
	private void scaleUpSelectText() {
		iTween.ScaleTo(_selectText.gameObject, iTween.Hash("scale", new Vector3(_selectTextMaxScale, _selectTextMaxScale, 1.0f), "speed", _selectTextScaleSpeed, "easetype", iTween.EaseType.easeInOutSine, "oncomplete", "scaleDownSelectText", "oncompletetarget", base.gameObject, "ignoretimescale", true));
	}
	private void scaleDownSelectText() {
		iTween.ScaleTo(_selectText.gameObject, iTween.Hash("scale", new Vector3(_selectTextMinScale, _selectTextMinScale, 1.0f), "speed", _selectTextScaleSpeed, "easetype", iTween.EaseType.easeInOutSine, "oncomplete", "scaleUpSelectText", "oncompletetarget", base.gameObject, "ignoretimescale", true));
	}

	public void onBobSelected() {
		startNewGame(PlayerManager.PlayerCharacterType.Bob);
	}

	public void onKateSelected() {
		startNewGame(PlayerManager.PlayerCharacterType.Kate);
	}

	/// <summary>
	/// Player 0 gets the chosen character and player 1 gets the other one. (value + 1) % 2 maps 0
	/// to 1 and 1 to 0. SpawnManager is released before getInstance, so the spawn point and lives
	/// are written to the instance obtained after the release.
	/// </summary>
	private void startNewGame(PlayerManager.PlayerCharacterType firstCharacter) {
		// Start new game
		setInputBlocked(true);
		// Wipes the existing save before the first level loads.
		SaveManager.getInstance().reset();
		SpawnManager.setOverridePlayerCharacterType(0, firstCharacter);
		SpawnManager.setOverridePlayerCharacterType(1, (PlayerManager.PlayerCharacterType)(((int)(firstCharacter) + 1) % 2));
		SpawnManager.release();
		SpawnManager spawnManager = SpawnManager.getInstance();
		spawnManager.setSpawnPointId(spawnManager.getInitialSpawnPointId());
		spawnManager.resetPlayersLives();
		
		LogManager.getInstance().onNewGame();
		loadLevel(InitialLevelName);
	}

	/// <summary>
	/// Same sequence without character overrides. Resume uses it when no save exists.
	/// </summary>
	private void startNewGame() {
		SaveManager.getInstance().reset();
		SpawnManager.release();
		SpawnManager spawnManager = SpawnManager.getInstance();
		spawnManager.setSpawnPointId(spawnManager.getInitialSpawnPointId());
		spawnManager.resetPlayersLives();
		
		LogManager.getInstance().onNewGame();
		loadLevel(InitialLevelName);
	}


	/// <summary>
	/// When a save exists, the spawn point, life and weapon are read before release() so they can
	/// be written to the instance obtained afterwards. Only player 0's life and weapon are carried
	/// over.
	/// </summary>
	public void onResumePressed() {
		setInputBlocked(true);
		SpawnManager spawnManager = SpawnManager.getInstance();
		string savedLevel = spawnManager.getSavedLevel();
		if (savedLevel == null || savedLevel.Length <= 0) {
			startNewGame();
		}
		else {
			
			string savedLevelSpawnPointId = spawnManager.getSavedSpawnPointId();
			int savedPlayerLife = spawnManager.getSavedPlayerLife(0);
			int savedPlayerUsedWeapon = spawnManager.getSavedPlayerWeapon(0);
			SpawnManager.release();
			
			spawnManager = SpawnManager.getInstance();
			spawnManager.setSpawnPointId(savedLevelSpawnPointId);
			spawnManager.setPlayerLife(0, savedPlayerLife);
			spawnManager.setPlayerUsedWeapon(0, savedPlayerUsedWeapon);
			
			LogManager.getInstance().onContinueGame();
			loadLevel(savedLevel);
		}
	}
	
	public void onOptionsPressed() {
		setInputBlocked(true);
		// The popup is placed 10 units lower on z than this menu. _isPopupWindow is set after
		// Instantiate but before the popup's Start runs, so OptionsMenu.Start already sees it as a
		// popup.
		GameObject optionsMenuObj = GameObject.Instantiate(_optionsMenuPrefab) as GameObject;
		Vector3 pos = transform.position;
		pos.z -= 10.0f;
		optionsMenuObj.transform.position = pos;

		OptionsMenu optionsMenu = optionsMenuObj.GetComponent<OptionsMenu>();
		// Subscribing here lets menu input unblock when the popup finishes its exit animation.
		optionsMenu.onOptionsExit += onOptionsExit;
		optionsMenu._isPopupWindow = true;
	}

	private void onOptionsExit() {
		setInputBlocked(false);
	}
	
	public void onExitPressed() {
		setInputBlocked(true);
		GenericDialog dialog = GenericDialog.createGenericDialog("warning", "quit_confirmation");
		dialog.onGreenButtonClick += onExitConfirmed;
		dialog.onDialogDismissed += onDialogDismissed;
		dialog.setGreenButton("yes");
		dialog.setRedButton("no");
		dialog.show();
	}

	/// <summary>
	/// Shared by the new-game and quit dialogs. Either one, when dismissed, restores menu input.
	/// </summary>
	private void onDialogDismissed(GenericDialog dialog) {
		setInputBlocked(false);
	}

	private void onExitConfirmed(GenericDialog dialog) {
		Application.Quit();
	}

	public void onKickstarterButtonClicked() {
		Application.OpenURL(KickstarterLink);
	}
}
