// Stand-in for Rewired: Player (action state pressed by the host or a test, its controllers and maps).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired {
	public class Player {
		internal const int SystemPlayerId = 9999999;

		class ButtonState { public bool held; public int downFrame = -1; }

		readonly Dictionary<int, ButtonState> buttons = new Dictionary<int, ButtonState>();
		readonly Dictionary<int, float> axes = new Dictionary<int, float>();

		public readonly int id;
		public readonly string name;
		public readonly ControllerHelper controllers;

		internal Player(int id, string name) {
			this.id = id;
			this.name = name;
			controllers = new ControllerHelper(this);
		}

		public bool GetButton(int actionId) { ButtonState b; return buttons.TryGetValue(actionId, out b) && b.held; }
		public bool GetButtonDown(int actionId) { ButtonState b; return buttons.TryGetValue(actionId, out b) && b.downFrame == Time.frameCount; }
		public float GetAxis(int actionId) { float v; return axes.TryGetValue(actionId, out v) ? v : 0f; }
		/// <summary>
		/// Here the raw value equals GetAxis, while Rewired's raw value skips axis processing.
		/// </summary>
		public float GetAxisRaw(int actionId) { return GetAxis(actionId); }

		// Host/test hook: press or release a ButtonType action; Down holds for the next engine step.
		public void SetButton(string action, bool down) {
			int actionId = (int)Enum.Parse(typeof(ButtonType), action);
			ButtonState b;
			if (!buttons.TryGetValue(actionId, out b)) buttons[actionId] = b = new ButtonState();
			if (b.held == down) return;
			b.held = down;
			// Unlike Rewired, which reads presses from devices, GetButtonDown here is true only on
			// the frame after the call.
			if (down) b.downFrame = Time.frameCount + 1;
		}

		// Host/test hook: set an AxisType action's value (-1..1); it stays until set again.
		public void SetAxis(string action, float value) {
			axes[(int)Enum.Parse(typeof(AxisType), action)] = value;
		}

		public sealed class ControllerHelper {
			readonly Player player;
			readonly List<Controller> list = new List<Controller>();
			public readonly MapHelper maps = new MapHelper();

			internal ControllerHelper(Player player) {
				this.player = player;
				list.Add(ReInput.controllers.Keyboard);
				list.Add(ReInput.controllers.Mouse);
			}

			public bool hasMouse { get { return list.Contains(ReInput.controllers.Mouse); } }
			public Mouse Mouse { get { return hasMouse ? ReInput.controllers.Mouse : null; } }
			public IList<Joystick> Joysticks { get { return list.OfType<Joystick>().ToList().AsReadOnly(); } }
			public int joystickCount { get { return list.OfType<Joystick>().Count(); } }

			public void AddController(Controller controller, bool removeFromOtherPlayers) {
				if (controller == null) return;
				if (removeFromOtherPlayers)
					foreach (Player p in ReInput.players.Players)
						if (p != player) p.controllers.RemoveController(controller);
				if (!list.Contains(controller)) list.Add(controller);
			}

			public void AddController(ControllerType controllerType, int controllerId, bool removeFromOtherPlayers) {
				AddController(ReInput.controllers.Find(controllerType, controllerId), removeFromOtherPlayers);
			}

			public void RemoveController(Controller controller) { list.Remove(controller); }

			public void RemoveController(ControllerType controllerType, int controllerId) {
				list.RemoveAll(c => c.type == controllerType && c.id == controllerId);
			}

			public void ClearControllersOfType(ControllerType controllerType) {
				list.RemoveAll(c => c.type == controllerType);
			}

			// The configuration has one map category (0, "Default") per controller type; all start enabled.
			public sealed class MapHelper {
				readonly Dictionary<ControllerType, bool> enabled = new Dictionary<ControllerType, bool>();

				public void SetAllMapsEnabled(bool state, ControllerType controllerType) { enabled[controllerType] = state; }

				/// <summary>
				/// Category ids other than 0 are ignored here, where Rewired would switch that
				/// category's maps.
				/// </summary>
				public void SetMapsEnabled(bool state, ControllerType controllerType, int categoryId) {
					if (categoryId == 0) enabled[controllerType] = state;
				}

				// Test hook: whether this player's maps for that controller type are on.
				public bool AreMapsEnabled(ControllerType controllerType) {
					bool v; return !enabled.TryGetValue(controllerType, out v) || v;
				}
			}
		}
	}
}
