/*
 * Runs the options screen: two volume scrollbars, plus a controllers page where the keyboard and
 * two gamepads are moved between the player-1 column, the player-2 column and an unassigned
 * centre. A ScreenMode state machine gates input. setScreen enters Fading and keeps input blocked
 * until the options node reports its fade is done, while leave enters Leaving until the object is
 * destroyed. As a popup it scales in over a darkening back cover and reports closing through
 * onOptionsExit. Otherwise it fades its background in and offers a home button that loads the main
 * menu scene.
 */
using System;
using Rewired;
using UnityEngine;

public class OptionsMenu : MonoBehaviour {
	public Action onOptionsExit;
	public float EnterTime = 0.5f;
	public float LeaveTime = 0.25f;
	public float BackgroundCoverMaxAlpha = 0.5f;

	public GameObject _parentNode;
	public ColorMesh _backCover;
	public tk2dSprite _background;
	public FadeNode _optionsNode;
	public FadeNode _controllersNode;
	public tk2dUIItem _backButton;
	public tk2dUIItem _homeButton;
	public tk2dUIItem _controllersButton;

	public GameObject _controllerKeyboard;
	public GameObject _controllerGamepad_1;
	public GameObject _controllerGamepad_2;

	public Transform _player1Column;
	public Transform _player2Column;

	public tk2dUIScrollbar _scrollbarSFX;
	public tk2dUIScrollbar _scrollbarMusic;

	public bool _isPopupWindow;

	/// <summary>
	/// The minimum real-time gap, in seconds, between column moves of one device, so a held stick
	/// moves at most one column every 0.2 s.
	/// </summary>
	private const float MinTimeBetweenSwitches = 0.2f;

	/// <summary>
	/// Options and Controllers accept input. Fading and Leaving are transitional states in which
	/// Update and the button handlers do nothing.
	/// </summary>
	private enum ScreenMode {
		Options,
		Controllers,
		
		Fading,
		Leaving
	}
	
	private ScreenMode mScreenMode;
	/// <summary>
	/// The mode adopted when the current fade reports done.
	/// </summary>
	private ScreenMode mNextScreenMode;
	
	/// <summary>
	/// A value of 0 means the player-1 column, 1 the player-2 column, and -1 unassigned, which
	/// places the icon at x 0.
	/// </summary>
	private int mKeyboardIndex;
	private int mGamepad1Index;
	private int mGamepad2Index;
	
	private Player mPlayerKeyboard;
	private Player mPlayerGamepad1;
	private Player mPlayerGamepad2;
	private float mLastKeyboardSwitch;
	private float mLastGamepad1Switch;
	private float mLastGamepad2Switch;

	private bool mInputBlocked;

	/// <summary>
	/// Only the options node's onFadeDone is subscribed, so every screen switch completes when that
	/// node's fade ends, in either direction.
	/// </summary>
	private void Start() {
		_optionsNode.onFadeDone += onNodeFadeDone;
		_optionsNode.onFadingAlpha += onOptionsFadeAlpha;
		_controllersNode.onFadingAlpha += onControllersFadeAlpha;
		_backButton.OnClick += onBackPressed;
		_controllersButton.OnClick += onControllersPressed;
		tk2dUIAudioManager audioManager = tk2dUIAudioManager.Instance;
		_scrollbarSFX.Value = audioManager.MasterSFXVolume;
		_scrollbarMusic.Value = audioManager.MasterMusicVolume;
		_scrollbarSFX.OnScroll += onSFXValue;
		_scrollbarMusic.OnScroll += onMusicValue;
		// For a popup the home button is hidden. Update checks activeSelf, so the PauseExit button
		// is ignored as well.
		if (_isPopupWindow) {
			_homeButton.enabled = false;
			_homeButton.gameObject.SetActive(false);
		}
		else {
			_homeButton.OnClick += onHomePressed;
		}
		show();
	}

	private void onSFXValue(tk2dUIScrollbar scrollbar) {
		tk2dUIAudioManager.Instance.MasterSFXVolume = scrollbar.Value;
	}
	
	private void onMusicValue(tk2dUIScrollbar scrollbar) {
		tk2dUIAudioManager.Instance.MasterMusicVolume = scrollbar.Value;
	}
	
	/// <summary>
	/// Stops the tweens on both objects so none of them calls back by name into a destroyed object.
	/// </summary>
	private void OnDestroy() {
		iTween.Stop(gameObject);
		iTween.Stop(_parentNode);
	}
	
	private void Update() {
		if (mInputBlocked) {
			return;
		}
		
		InputManager inputManager = InputManager.getInstance();
		switch (mScreenMode) {
			case ScreenMode.Options:
				if (inputManager.getButtonDown(ButtonType.PauseBack)) {
					onBackPressed();
				}
				else if (_homeButton.gameObject.activeSelf && inputManager.getButtonDown(ButtonType.PauseExit)) {
					onHomePressed();
				}
				break;
				
			case ScreenMode.Controllers:
				// Device moves are applied before the back check, so checkControllers sees this
				// frame's column choices.
				updateControllers();
				if (inputManager.getButtonDown(ButtonType.PauseBack)) {
					onBackPressed();
				}
				else if (_homeButton.gameObject.activeSelf && inputManager.getButtonDown(ButtonType.PauseExit)) {
					onHomePressed();
				}
				break;
				
			case ScreenMode.Fading:
				// Nothing
				break;
			case ScreenMode.Leaving:
				// Nothing
				break;
		}
	}

	private void onOptionsFadeAlpha(float alpha) {
	}
	
	private void onControllersFadeAlpha(float alpha) {
	}

	/// <summary>
	/// Affects only the three buttons and Update's early return. The volume scrollbars stay usable.
	/// </summary>
	private void setInputBlock(bool block) {
		_backButton.enabled = !block;
		_homeButton.enabled = !block;
		_controllersButton.enabled = !block;
		mInputBlocked = block;
	}

	private void setBackCoverAlpha(float alpha) {
		_backCover.setAlpha(alpha);
	}

	private void setBackgroundAlpha(float alpha) {
		Color color = _background.color;
		color.a = alpha;
		_background.color = color;
	}
	
	private void setScreen(ScreenMode screen) {
		setInputBlock(true);
		mScreenMode = ScreenMode.Fading;
		mNextScreenMode = screen;
		switch (screen) {
			case ScreenMode.Options:
				_optionsNode.fadeIn();
				_controllersNode.fadeOut();
				break;
			case ScreenMode.Controllers:
				// Reads the real current assignments first, then fakeControllers reroutes the
				// devices, so the page opens showing what was in effect.
				refreshControllers();
				fakeControllers();
				_optionsNode.fadeOut();
				_controllersNode.fadeIn();
				break;
		}
	}
	
	/// <summary>
	/// Acts only in Fading. After leave has set Leaving, the fade-out completing does not unblock
	/// input.
	/// </summary>
	private void onNodeFadeDone() {
		switch (mScreenMode) {
			case ScreenMode.Options:
			case ScreenMode.Controllers:
			case ScreenMode.Leaving:
				// Ignore
				break;
			case ScreenMode.Fading:
				mScreenMode = mNextScreenMode;
				setInputBlock(false);
				break;
		}
	}
	
	private void onControllersPressed() {
		if (mScreenMode == ScreenMode.Fading) {
			return;
		}
		setScreen(ScreenMode.Controllers);
	}

	/// <summary>
	/// From Options, Back closes the menu. From Controllers, it returns to Options only if
	/// checkControllers accepts the assignment.
	/// </summary>
	private void onBackPressed() {
		switch (mScreenMode) {
			case ScreenMode.Options:
				leave();
				break;
			case ScreenMode.Controllers:
				if (checkControllers()) {
					setScreen(ScreenMode.Options);
				}
				break;
			case ScreenMode.Fading:
				// Nothing
				break;
			case ScreenMode.Leaving:
				// Nothing
				break;
		}
	}
	
	/// <summary>
	/// Closing from the controllers page requires a valid assignment, just as Back does. Paused
	/// sounds are cleared before the transition to the mainmenu scene.
	/// </summary>
	private void onHomePressed() {
		bool isClosing = false;
		switch (mScreenMode) {
			case ScreenMode.Options:
				isClosing = true;
				break;
			case ScreenMode.Controllers:
				isClosing = checkControllers();
				break;
			case ScreenMode.Fading:
				// Nothing
				break;
			case ScreenMode.Leaving:
				// Nothing
				break;
		}
		
		if (isClosing) {
			setInputBlock(true);
			tk2dUIAudioManager.Instance.ClearPausedSounds();
			LogManager.getInstance().onGameLeft();
			SceneFadeTransition.transitionTo("mainmenu", false);
		}
	}

	private void show() {
		_controllersNode.setEnabled(false);

		if (_isPopupWindow) {
			// A popup shows its options node at once and starts in Options mode, but input remains
			// blocked until the enter animation completes. The full-screen version fades the node
			// in from the Fading state.
			_optionsNode.setEnabled(true);
			mScreenMode = ScreenMode.Options;
		}
		else {
			_optionsNode.setEnabled(false);
			_optionsNode.fadeIn();
			mScreenMode = ScreenMode.Fading;
			mNextScreenMode = ScreenMode.Options;
		}
		
		_optionsNode.setButtonsEnabled(false);
		setInputBlock(true);

		iTween.Stop(gameObject);
		iTween.Stop(_parentNode);
		
		Rect screenExtents = tk2dCamera.CameraForLayer(gameObject.layer).ScreenExtents;
		
		// Stretches the back cover to the camera's screen extents so it covers the whole view.
		_backCover.transform.localScale = new Vector3(screenExtents.width, screenExtents.height, 1.0f);
		setBackCoverAlpha(0.0f);

		if (_isPopupWindow) {
			_parentNode.transform.localScale = new Vector3(0.0f, 0.0f, 1.0f);
			// The cover fades up to BackgroundCoverMaxAlpha while the panel grows from zero scale
			// with an elastic ease. Both last EnterTime.
			iTween.ValueTo(gameObject, iTween.Hash("time", EnterTime, "from", 0.0f, "to", BackgroundCoverMaxAlpha, "onupdate", "setBackCoverAlpha", "easetype", iTween.EaseType.easeOutSine, "ignoretimescale", true));
			iTween.ScaleTo(_parentNode, iTween.Hash("scale", Vector3.one, "time", EnterTime, "easetype", iTween.EaseType.easeOutElastic, "ignoretimescale", true, "oncomplete", "onEnterAnimationComplete", "oncompletetarget", gameObject));
		}
		else {
			setBackgroundAlpha(0.0f);
			// Uses 1 / FadeSpeed as its duration so the background fade matches the node's fade.
			// For example, a FadeSpeed of 4 gives 0.25 s.
			iTween.ValueTo(gameObject, iTween.Hash("time", 1.0f / _optionsNode.FadeSpeed, "from", 0.0f, "to", 1.0f, "onupdate", "setBackgroundAlpha", "easetype", iTween.EaseType.easeInOutSine, "ignoretimescale", true, "oncomplete", "onEnterAnimationComplete", "oncompletetarget", gameObject));
		}
	}

	/// <summary>
	/// In full-screen mode, onNodeFadeDone also unblocks input and sets the mode. Whichever of the
	/// two finishes last leaves the buttons enabled.
	/// </summary>
	private void onEnterAnimationComplete() {
		setInputBlock(false);
		_optionsNode.setButtonsEnabled(true);
	}

	private void leave() {
		setInputBlock(true);
		mScreenMode = ScreenMode.Leaving;
		// Stops any enter tweens still running, and starts each fade from the current alpha, so
		// leaving during the entrance does not jump or fight the entrance.
		iTween.Stop(gameObject);
		iTween.Stop(_parentNode);
		if (_isPopupWindow) {
			iTween.ValueTo(gameObject, iTween.Hash("time", LeaveTime, "from", _backCover._color.a, "to", 0.0f, "onupdate", "setBackCoverAlpha", "easetype", iTween.EaseType.easeInExpo, "ignoretimescale", true));
			iTween.ScaleTo(_parentNode, iTween.Hash("scale", new Vector3(0.0f, 0.0f, 1.0f), "time", LeaveTime, "easetype", iTween.EaseType.easeInSine, "oncompletetarget", gameObject, "oncomplete", "onExit", "ignoretimescale", true));
		}
		else {
			_optionsNode.fadeOut();
			_controllersNode.fadeOut();
			iTween.ValueTo(gameObject, iTween.Hash("time", 1.0f / _optionsNode.FadeSpeed, "from", _background.color.a, "to", 0.0f, "onupdate", "setBackgroundAlpha", "easetype", iTween.EaseType.easeInSine, "oncompletetarget", gameObject, "oncomplete", "onExit", "ignoretimescale", true));
		}
	}

	/// <summary>
	/// Notifies the listener before destroying itself. Both tween paths in leave end here.
	/// </summary>
	private void onExit() {
		if (onOptionsExit != null) {
			onOptionsExit();
		}
		Destroy(gameObject);
	}

	private void updateControllers() {
		int newIndex;
		float[] xPositions = { _player1Column.localPosition.x, _player2Column.localPosition.x, 0.0f };
		
		// Each device gets its own cooldown timestamp. An icon is animated only when its column
		// actually changes.
		newIndex = updateController(mPlayerKeyboard, mKeyboardIndex, ref mLastKeyboardSwitch);
		if (newIndex != mKeyboardIndex) {
			mKeyboardIndex = newIndex;
			setLocalXPosition(_controllerKeyboard, mKeyboardIndex < 0 ? 0.0f : xPositions[mKeyboardIndex]);
		}
		newIndex = updateController(mPlayerGamepad1, mGamepad1Index, ref mLastGamepad1Switch);
		if (newIndex != mGamepad1Index) {
			mGamepad1Index = newIndex;
			setLocalXPosition(_controllerGamepad_1, mGamepad1Index < 0 ? 0.0f : xPositions[mGamepad1Index]);
		}
		newIndex = updateController(mPlayerGamepad2, mGamepad2Index, ref mLastGamepad2Switch);
		if (newIndex != mGamepad2Index) {
			mGamepad2Index = newIndex;
			setLocalXPosition(_controllerGamepad_2, mGamepad2Index < 0 ? 0.0f : xPositions[mGamepad2Index]);
		}
	}
	
	/// <summary>
	/// Outside the cooldown, any horizontal axis value of 0.3 or more in magnitude moves the device
	/// one step. Right from column 0 goes to -1, and any other right move goes to 1. Left from
	/// column 1 goes to -1, and any other left move goes to 0. So from the centre, right picks
	/// player 2 and left picks player 1. The cooldown restarts only when a move is made.
	/// </summary>
	private int updateController(Player player, int currIndex, ref float lastSwitch) {
		if (Time.realtimeSinceStartup - lastSwitch < MinTimeBetweenSwitches) {
			return currIndex;
		}
		int actionId = InputManager.getInstance().getActionIdForAxis(AxisType.Move_Horizontal);
		float actionValue = player.GetAxisRaw(actionId);
		int newIndex = currIndex;
		if (Mathf.Abs(actionValue) >= 0.3f) {
			if (actionValue > 0.0f) {
				newIndex = (currIndex == 0 ? -1 : 1);
			}
			else {
				newIndex = (currIndex == 1 ? -1 : 0);
			}
			lastSwitch = Time.realtimeSinceStartup;
		}
		return newIndex;
	}

	private void refreshControllers() {
		InputManager inputManager = InputManager.getInstance();
		mKeyboardIndex = inputManager.getAssignedPlayerForKeyboardAndMouse();
		mGamepad1Index = inputManager.getAssignedPlayerForGamepad(0);
		mGamepad2Index = inputManager.getAssignedPlayerForGamepad(1);
		updateInitialControllersPosition();
	}

	private void updateInitialControllersPosition() {
		float[] xPositions = { _player1Column.localPosition.x, _player2Column.localPosition.x, 0.0f };
		setLocalXPosition(_controllerKeyboard, mKeyboardIndex < 0 ? 0.0f : xPositions[mKeyboardIndex], true);
		setLocalXPosition(_controllerGamepad_1, mGamepad1Index < 0 ? 0.0f : xPositions[mGamepad1Index], true);
		setLocalXPosition(_controllerGamepad_2, mGamepad2Index < 0 ? 0.0f : xPositions[mGamepad2Index], true);
	}
	
	/// <summary>
	/// The keyboard is read through the system player and the pads through players 0 and 1.
	/// InputManager stops listening, and the keyboard and system gamepads are unassigned, so pad N
	/// is bound to player N and its axes are read there. A pad that had a column but has no
	/// joystick after this step is shown as unassigned.
	/// </summary>
	private void fakeControllers() {
		mPlayerKeyboard = ReInput.players.SystemPlayer;
		mPlayerGamepad1 = ReInput.players.Players[0];
		mPlayerGamepad2 = ReInput.players.Players[1];
		
		InputManager inputManager = InputManager.getInstance();
		inputManager.stopListening();
		ReInput.ControllerConnectedEvent += onControllerConnected;
		inputManager.unassignKeyboardAndMouse(true);
		inputManager.unassignSystemGamepads();
		inputManager.assignGamepadToPlayer(0, 0, true);
		inputManager.assignGamepadToPlayer(1, 1, true);

		bool refresh = false;
		if (mGamepad1Index != -1 && mPlayerGamepad1.controllers.joystickCount <= 0) {
			mGamepad1Index = -1;
			refresh = true;
		}
		if (mGamepad2Index != -1 && mPlayerGamepad2.controllers.joystickCount <= 0) {
			mGamepad2Index = -1;
			refresh = true;
		}
		if (refresh) {
			updateInitialControllersPosition();
		}
	}
	
	/// <summary>
	/// Finds the connected joystick's position in ReInput's joystick list. Only positions 0 and 1
	/// are rebound, each to the player with the same number. If the id is not found, the loop ends
	/// at joystickCount and nothing happens.
	/// </summary>
	private void onControllerConnected(ControllerStatusChangedEventArgs args) {
		if (args.controllerType == ControllerType.Joystick) {
			int indexSkipped;
			int joystickCount = ReInput.controllers.joystickCount;
			for (indexSkipped = 0; indexSkipped < joystickCount; indexSkipped++) {
				if (ReInput.controllers.Joysticks[indexSkipped].id == args.controllerId) {
					break;
				}
			}
			if (indexSkipped < joystickCount && indexSkipped <= 1) {
				InputManager.getInstance().assignGamepadToPlayer(indexSkipped, indexSkipped, true);
			}
		}
	}
	
	/// <summary>
	/// With immediate set, the icon snaps to its place. Otherwise any running move on the object is
	/// stopped first so quick switches do not stack, and the 0.198 s move ends just inside the 0.2
	/// s cooldown.
	/// </summary>
	private void setLocalXPosition(GameObject obj, float x, bool immediate = false) {
		Vector3	pos = obj.transform.localPosition;
		pos.x = x;
		if (immediate) {
			obj.transform.localPosition = pos;
		}
		else {
			iTween.Stop(obj);
			iTween.MoveTo(obj, iTween.Hash("position", pos, "time", 0.198f, "easetype", iTween.EaseType.easeInOutSine, "islocal", true, "ignoretimescale", true));
		}
	}

	/// <summary>
	/// Rejects the layout when no device sits in the player-1 column. It shakes the panel, shows a
	/// dialog and blocks input until that dialog is dismissed. On success it drops the connection
	/// handler added in fakeControllers, writes each device's column back to InputManager,
	/// reassigns controllers, resumes listening and refreshes PlayerManager's input type.
	/// </summary>
	private bool checkControllers() {
		if (mKeyboardIndex != 0 && mGamepad1Index != 0 && mGamepad2Index != 0) {
			iTween.Stop(_parentNode);
			iTween.ShakePosition(_parentNode, iTween.Hash("amount", new Vector3(0.1f, 0.1f, 0.0f), "time", 0.3f, "ignoretimescale", true, "oncompletetarget", gameObject, "oncomplete", "onShakeComplete"));

			GenericDialog dialog = GenericDialog.createGenericDialog("warning", "no_controller_assigned_player1");
			dialog.onDialogDismissed += onDialogDismissed;

			dialog.setGreenButton("ok");
			dialog.show();
			
			setInputBlock(true);
			return false;
		}

		ReInput.ControllerConnectedEvent -= onControllerConnected;
		InputManager inputManager = InputManager.getInstance();
		if (mKeyboardIndex >= 0) {
			inputManager.assignKeyboardAndMouseToPlayer(mKeyboardIndex, false);
		}
		else {
			inputManager.unassignKeyboardAndMouse(false);
		}
		if (mGamepad1Index >= 0) {
			inputManager.assignGamepadToPlayer(0, mGamepad1Index, false);
		}
		else {
			inputManager.unassignGamepad(0, false);
		}
		if (mGamepad2Index >= 0) {
			inputManager.assignGamepadToPlayer(1, mGamepad2Index, false);
		}
		else {
			inputManager.unassignGamepad(1, false);
		}
		inputManager.reassignControllers();
		inputManager.startListening();
		
		PlayerManager.getInstance().refreshInputType();
		return true;
	}

	private void onDialogDismissed(GenericDialog dialog) {
		setInputBlock(false);
	}

	private void onShakeComplete() {
		// The shake may leave the panel offset, so it is reset to its local origin.
		_parentNode.transform.localPosition = Vector3.zero;
	}
}
