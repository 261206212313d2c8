/*
 * Routes game input through Rewired: it finds or creates the Rewired manager object, maps each
 * ButtonType and AxisType member to a Rewired action id by name, and restores which player owns
 * the keyboard/mouse and each of the first two gamepads from PlayerPrefs. A lazily created single
 * instance does all this in its constructor and then listens for controller connect and disconnect
 * events to reapply the saved owners. Input queries work either per player or merged across all
 * players, with the system player as the fallback; the system player also receives every joystick.
 */
using UnityEngine;
using Rewired;


public class InputManager {

	/// <summary>
	/// The gamepad key gets the gamepad index appended, e.g. "saved_player_index_gamepad_1". Stored
	/// values are player indices, and a negative value means unassigned.
	/// </summary>
	private const string SavedPlayerIndexKeyboard = "saved_player_index_keyboard";
	private const string SavedPlayerIndexGamepad = "saved_player_index_gamepad_";

	/// <summary>
	/// Defaults used when nothing is saved: the keyboard/mouse and the first gamepad go to player
	/// 0, and any other gamepad goes to player 1.
	/// </summary>
	private const int InitialKeyboardAndMouseIndex = 0;
	private const int InitialFirstGamepadIndex = 0;
	private const int InitialOtherGamepadsIndex = 1;
	
	public System.Action onControllerChanged;

	/// <summary>
	/// init fills these in enum-name order, and callers index them with the enum cast to int, which
	/// assumes the enum values run 0, 1, 2… without gaps.
	/// </summary>
	private int[] mButtonIds;
	private int[] mAxisIds;

	/// <summary>
	/// Because init is virtual and called here, a subclass override runs before the subclass
	/// constructor body.
	/// </summary>
	protected InputManager() {
		init();
	}

	private static InputManager mInstance = null;
	
	public static InputManager getInstance() {
		if(mInstance == null) {
			mInstance = new InputManager();
		}

		return mInstance;
	}

	/// <summary>
	/// Returns null if getInstance has not run yet, and unlike getInstance it never creates the
	/// instance or the Rewired object.
	/// </summary>
	public static InputManager tryGetInstance() {
		return mInstance;
	}

	protected virtual void init() {
		// Create Rewired prefab
		GameObject rewiredManagerGO = GameObject.Find("Rewired Input Manager");
		// If a manager with this name is already in the scene, it is reused. Otherwise the prefab
		// is loaded and renamed so later Find calls match, then kept alive across scene loads.
		// This has to happen before ReInput.mapping is read below.
		if(rewiredManagerGO == null) {
			rewiredManagerGO = Object.Instantiate((GameObject)Resources.Load("config/Rewired Input Manager"));
			rewiredManagerGO.name = "Rewired Input Manager";
			StandardUtils.dontDestroyOnLoad(rewiredManagerGO);
		}

		// get all button ids
		string[] names = System.Enum.GetNames(typeof(ButtonType));
		int buttonCount = names.Length;
		mButtonIds = new int[buttonCount];
		for (int i = 0; i < buttonCount; i++) {
			// The lookup is by name, so each enum member's name must match a Rewired action name.
			mButtonIds[i] = ReInput.mapping.GetActionId (names [i]);
		}
		
		// get all axis ids
		names = System.Enum.GetNames(typeof(AxisType));
		int axisCount = names.Length;
		mAxisIds = new int[axisCount];
		for (int i = 0; i < axisCount; i++) {
			mAxisIds[i] = ReInput.mapping.GetActionId (names [i]);
		}

		// Saved assignments are applied once here. Controllers that connect later are handled by
		// the listeners registered next.
		reassignControllers();

		startListening ();
	}

	public virtual void startListening() {
		ReInput.ControllerConnectedEvent += onControllerConnected;
		ReInput.ControllerDisconnectedEvent += onControllerDisconnected;
	}

	public virtual void stopListening() {
		ReInput.ControllerConnectedEvent -= onControllerConnected;
		ReInput.ControllerDisconnectedEvent -= onControllerDisconnected;
	}

	public virtual void unassignSystemGamepads() {
		// Undoes the joystick additions that reassignControllers and onControllerConnected make to
		// the system player.
		ReInput.players.SystemPlayer.controllers.ClearControllersOfType(ControllerType.Joystick);
	}

	public virtual void reassignControllers() {
		// Assign keyboard and mouse
		int playerIndex = PlayerPrefs.GetInt(SavedPlayerIndexKeyboard, InitialKeyboardAndMouseIndex);
		// A negative value means unassigned. bypassSave is true because the value was just read
		// from PlayerPrefs.
		if(playerIndex >= 0) {
			assignKeyboardAndMouseToPlayer(playerIndex, true);
		} else {
			unassignKeyboardAndMouse(true);
		}

		// Assign gamepads
		for(int i = 0; i < 2; i++) {
			playerIndex = PlayerPrefs.GetInt(SavedPlayerIndexGamepad + i, i == 0 ? InitialFirstGamepadIndex : InitialOtherGamepadsIndex);
			if(playerIndex >= 0) {
				assignGamepadToPlayer(i, playerIndex, true);
			} else {
				unassignGamepad(i, true);
			}
		}

		// Make sure joysticks are assigned to system player too
		foreach(Joystick j in ReInput.controllers.Joysticks) {
			// Passing false keeps each joystick on the player it was just given to, while also
			// making it usable through the system player.
			ReInput.players.SystemPlayer.controllers.AddController(j, false);
		}
	}
	
	private void onControllerConnected(ControllerStatusChangedEventArgs args) {
		if(args.controllerType == ControllerType.Joystick) {
			// check if this is a gamepad from before
			int i = 0;
			// Finds the new joystick's position in the Joysticks list. If it is not found, i ends
			// equal to joystickCount and the restore below is skipped.
			for(int l = ReInput.controllers.joystickCount; i < l; i++) {
				if(ReInput.controllers.Joysticks[i].id == args.controllerId) {
					break;
				}
			}
			
			int playerIndex = getAssignedPlayerForGamepad(i);
			// A missing pref returns the default of 0 or 1, so -1 only occurs after an explicit
			// unassign. Only positions 0 and 1 are restored.
			if(playerIndex != -1 && i < ReInput.controllers.joystickCount && i <= 1) {
				// restore this gamepad
				getInstance().assignGamepadToPlayer (i, playerIndex, true);
			}

			// add to system player too
			ReInput.players.SystemPlayer.controllers.AddController(args.controllerType, args.controllerId, false);
		}
	}
	
	private void onControllerDisconnected(ControllerStatusChangedEventArgs args) {
		// remove disconnected controller from players
		foreach(Player p in ReInput.players.AllPlayers) {
			// The controller is removed from every player in AllPlayers, and listeners are told
			// afterwards.
			p.controllers.RemoveController(args.controllerType, args.controllerId);
		}

		// job finished, get info about new configuration
		if(onControllerChanged != null) {
			onControllerChanged ();
		}
	}

	public virtual bool isGamepadAttached() {
		return ReInput.controllers.joystickCount > 0;
	}
	
	public virtual bool isGamepadAttached(int gamepadIndex) {
		return ReInput.controllers.joystickCount > gamepadIndex;
	}
	
	/// <summary>
	/// Compares the saved owner, not Rewired's live assignment, and checks only gamepads 0 and 1.
	/// </summary>
	public virtual bool hasJoystick(int playerIndex) {
		for (int i = 0; i < 2; i++) {

			if(isGamepadAttached(i) && getAssignedPlayerForGamepad(i) == playerIndex) {
				return true;
			}
		}
		
		return false;
	}
	
	public virtual bool getButtonDown(int playerIndex, ButtonType button) {
		Player p = ReInput.players.GetPlayer (playerIndex);
		return p.GetButtonDown(mButtonIds[(int) button]);
	}
	
	public virtual bool getButton(int playerIndex, ButtonType button) {
		Player p = ReInput.players.GetPlayer (playerIndex);
		return p.GetButton(mButtonIds[(int) button]);
	}
	
	public virtual float getAxis(int playerIndex, AxisType axis) {
		Player p = ReInput.players.GetPlayer (playerIndex);
		return p.GetAxis(mAxisIds[(int) axis]);
	}
	
	/// <summary>
	/// Returns Vector2.zero when the player has no mouse.
	/// </summary>
	public virtual Vector2 getMousePos(int playerIndex) {
		Player p = ReInput.players.GetPlayer (playerIndex);
		if (p.controllers.hasMouse) {
			return p.controllers.Mouse.screenPosition;
		}
		return Vector2.zero;
	}

	public virtual float getAxisRaw(int playerIndex, AxisType axis) {
		Player p = ReInput.players.GetPlayer (playerIndex);
		return p.GetAxisRaw (mAxisIds [(int)axis]);
	}

	/// <summary>
	/// Players are checked from the highest index down, and the system player is checked last.
	/// </summary>
	public virtual bool getButtonDown(ButtonType button) {
		for (int i = ReInput.players.playerCount - 1; i >= 0; i--) {
			if(getButtonDown(i, button)) {
				return true;
			}
		}
		
		return ReInput.players.SystemPlayer.GetButtonDown(mButtonIds[(int) button]);
	}
	
	public virtual bool getButton(ButtonType button) {
		for (int i = ReInput.players.playerCount - 1; i >= 0; i--) {
			if(getButton(i, button)) {
				return true;
			}
		}
		
		return ReInput.players.SystemPlayer.GetButton(mButtonIds[(int) button]);
	}
	
	public virtual float getAxis(AxisType axis) {
		for (int i = ReInput.players.playerCount - 1; i >= 0; i--) {
			float v = getAxis(i, axis);
			// The first player whose value exceeds 0.01 in magnitude wins. For example, with
			// player 1 at 0.005 and player 0 at -0.8, the result is -0.8. If no player passes the
			// threshold, the system player's value is returned unfiltered.
			if(Mathf.Abs(v) > 0.01f) {
				return v;
			}
		}

		return ReInput.players.SystemPlayer.GetAxis(mAxisIds[(int) axis]);
	}

	public virtual float getAxisRaw(AxisType axis) {
		for (int i = ReInput.players.playerCount - 1; i >= 0; i--) {
			float v = getAxisRaw(i, axis);
			if(Mathf.Abs(v) > 0.01f) {
				return v;
			}
		}

		return ReInput.players.SystemPlayer.GetAxisRaw (mAxisIds [(int)axis]);
	}

	/// <summary>
	/// Disables every keyboard and mouse map on all players and persists -1. Unlike the assign
	/// methods, it does not raise onControllerChanged.
	/// </summary>
	public virtual void unassignKeyboardAndMouse(bool bypassSave = false) {
		if(!bypassSave) {
			PlayerPrefs.SetInt(SavedPlayerIndexKeyboard, -1);
			PlayerPrefs.Save ();
		}
		
		for(int i = ReInput.players.playerCount - 1; i >= 0; i--) {
			Player p = ReInput.players.Players[i];
			p.controllers.maps.SetAllMapsEnabled(false, ControllerType.Keyboard);
			p.controllers.maps.SetAllMapsEnabled(false, ControllerType.Mouse);
		}
	}
	
	public virtual void unassignGamepad(int index, bool bypassSave = false) {
		if(!bypassSave) {
			PlayerPrefs.SetInt(SavedPlayerIndexGamepad + index, -1);
			PlayerPrefs.Save ();
		}

		// The -1 is saved even when the gamepad is absent, so onControllerConnected skips
		// restoring it when it reconnects.
		if(index >= ReInput.controllers.joystickCount) {
			return;
		}
		
		ReInput.controllers.RemoveJoystickFromAllPlayers(ReInput.controllers.Joysticks[index], true);
	}

	public virtual int getAssignedPlayerForKeyboardAndMouse() {
		return PlayerPrefs.GetInt(SavedPlayerIndexKeyboard, InitialKeyboardAndMouseIndex);
	}

	public virtual int getAssignedPlayerForGamepad(int index) {
		return PlayerPrefs.GetInt(SavedPlayerIndexGamepad + index, index == 0 ? InitialFirstGamepadIndex : InitialOtherGamepadsIndex);
	}

	/// <summary>
	/// The pref is saved before the range check. Saving player 3 with only 2 players is remembered
	/// and applied by reassignControllers once that player exists, but it is not applied now and no
	/// event fires.
	/// </summary>
	public virtual void assignKeyboardAndMouseToPlayer(int playerIndex, bool bypassSave = false) {
		if(!bypassSave) {
			PlayerPrefs.SetInt(SavedPlayerIndexKeyboard, playerIndex);
			PlayerPrefs.Save ();
		}
		
		if(playerIndex >= ReInput.players.playerCount) {
			return;
		}
		
		for(int i = ReInput.players.playerCount - 1; i >= 0; i--) {
			Player p = ReInput.players.Players[i];
			// Enables the category-0 keyboard and mouse maps only on the chosen player and
			// disables them on all others.
			p.controllers.maps.SetMapsEnabled(i == playerIndex, ControllerType.Keyboard, 0);
			p.controllers.maps.SetMapsEnabled(i == playerIndex, ControllerType.Mouse, 0);
		}

		if(onControllerChanged != null) {
			onControllerChanged ();
		}
	}
	
	public virtual void assignGamepadToPlayer(int gamepadIndex, int playerIndex, bool bypassSave = false) {
		if(!bypassSave) {
			PlayerPrefs.SetInt(SavedPlayerIndexGamepad + gamepadIndex, playerIndex);
			PlayerPrefs.Save ();
		}

		// The pref is already saved, so an absent gamepad picks up its owner when it connects. No
		// event fires in that case.
		if(playerIndex >= ReInput.players.playerCount || gamepadIndex >= ReInput.controllers.joystickCount) {
			return;
		}

		Player p = ReInput.players.Players[playerIndex];
		Joystick j = ReInput.controllers.Joysticks[gamepadIndex];
		if(p != null && j != null) {
			// Passing true removes the joystick from other players, so each gamepad has a single
			// owner.
			p.controllers.AddController(j, true);
		}

		if(onControllerChanged != null) {
			onControllerChanged ();
		}
	}

	public virtual int getActionIdForButton(ButtonType button) {
		return mButtonIds[(int) button];
	}

	public virtual int getActionIdForAxis(AxisType axis) {
		return mAxisIds[(int) axis];
	}

	public virtual void setVibration(int playerIndex, float leftMotor, float rightMotor) {
		if(playerIndex >= ReInput.players.playerCount) {
			return;
		}
		
		Player p = ReInput.players.Players[playerIndex];
		if(p == null) {
			return;
		}
		
		foreach (Joystick j in p.controllers.Joysticks) {
			if(j.supportsVibration) {
				j.SetVibration(leftMotor, rightMotor);
			}
		}
	}
	
	/// <summary>
	/// Reports the left motor value of the first vibration-capable joystick, or 0 when the player
	/// has none or the index is out of range.
	/// </summary>
	public virtual float getLeftMotorVibration(int playerIndex) {
		if(playerIndex >= ReInput.players.playerCount) {
			return 0.0f;
		}
		
		Player p = ReInput.players.Players[playerIndex];
		if(p == null) {
			return 0.0f;
		}
		
		foreach (Joystick j in p.controllers.Joysticks) {
			if(j.supportsVibration) {
				return j.vibrationLeftMotor;
			}
		}
		
		return 0.0f;
	}
	
	public virtual float getRightMotorVibration(int playerIndex) {
		if(playerIndex >= ReInput.players.playerCount) {
			return 0.0f;
		}
		
		Player p = ReInput.players.Players[playerIndex];
		if(p == null) {
			return 0.0f;
		}
		
		foreach (Joystick j in p.controllers.Joysticks) {
			if(j.supportsVibration) {
				return j.vibrationRightMotor;
			}
		}
		
		return 0.0f;
	}
	
	public virtual void stopVibration(int playerIndex) {
		if(playerIndex >= ReInput.players.playerCount) {
			return;
		}
		
		Player p = ReInput.players.Players[playerIndex];
		if(p == null) {
			return;
		}
		
		foreach (Joystick j in p.controllers.Joysticks) {
			if(j.supportsVibration) {
				j.StopVibration();
			}
		}
	}
	
	/// <summary>
	/// Moves only the mouse maps, without saving and without raising onControllerChanged.
	/// assignKeyboardAndMouseToPlayer or reassignControllers reapplies the saved owner.
	/// </summary>
	public virtual void temporarilyAssignMouseToPlayer (int playerIndex) {
		if(playerIndex >= ReInput.players.playerCount) {
			return;
		}
		
		for(int i = ReInput.players.playerCount - 1; i >= 0; i--) {
			Player p = ReInput.players.Players[i];
			p.controllers.maps.SetMapsEnabled(i == playerIndex, ControllerType.Mouse, 0);
		}
	}

	public virtual void temporarilyUnassignMouse() {
		for(int i = ReInput.players.playerCount - 1; i >= 0; i--) {
			Player p = ReInput.players.Players[i];
			p.controllers.maps.SetAllMapsEnabled(false, ControllerType.Mouse);
		}
	}
}
