// Stand-in for Rewired: ReInput, the static entry (players, controllers, action ids, connect events).
using System;
using System.Collections.Generic;

namespace Rewired {
	public static class ReInput {
		public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
		public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

		public static readonly PlayerHelper players = new PlayerHelper();
		public static readonly ControllerHelper controllers = new ControllerHelper();
		public static readonly MappingHelper mapping = new MappingHelper();

		static ReInput() { Reset(); }

		// Host/test hook: a gamepad plugged in; raises ControllerConnectedEvent.
		public static Joystick ConnectJoystick(string name = "Gamepad", bool supportsVibration = true) {
			var j = new Joystick(controllers.nextJoystickId++, name, supportsVibration);
			controllers.joysticks.Add(j);
			ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(j.name, j.id, ControllerType.Joystick));
			return j;
		}

		// Host/test hook: a gamepad unplugged; it leaves every player, then ControllerDisconnectedEvent.
		public static void DisconnectJoystick(Joystick j) {
			if (!controllers.joysticks.Remove(j)) return;
			controllers.RemoveJoystickFromAllPlayers(j, true);
			ControllerDisconnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(j.name, j.id, ControllerType.Joystick));
		}

		// Test hook: back to start (players 0 and 1 plus the system player, keyboard and mouse, no gamepads, no listeners).
		public static void Reset() {
			ControllerConnectedEvent = null;
			ControllerDisconnectedEvent = null;
			controllers.joysticks.Clear();
			controllers.nextJoystickId = 0;
			players.all.Clear();
			players.SystemPlayer = new Player(Player.SystemPlayerId, "System");
			players.all.Add(players.SystemPlayer);
			// Rewired takes its players from the Input Manager's settings, but this stub always
			// makes exactly two plus the system player.
			for (int i = 0; i < 2; i++) players.all.Add(new Player(i, "Player" + i));
		}

		public sealed class PlayerHelper {
			internal readonly List<Player> all = new List<Player>();
			public Player SystemPlayer { get; internal set; }
			public IList<Player> AllPlayers { get { return all.AsReadOnly(); } }
			public IList<Player> Players { get { return all.GetRange(1, all.Count - 1).AsReadOnly(); } }
			public int playerCount { get { return all.Count - 1; } }
			public Player GetPlayer(int playerId) { return all.Find(p => p.id == playerId); }
		}

		public sealed class ControllerHelper {
			internal readonly List<Joystick> joysticks = new List<Joystick>();
			internal int nextJoystickId;
			public readonly Keyboard Keyboard = new Keyboard();
			public readonly Mouse Mouse = new Mouse();
			public IList<Joystick> Joysticks { get { return joysticks.AsReadOnly(); } }
			public int joystickCount { get { return joysticks.Count; } }

			public void RemoveJoystickFromAllPlayers(Joystick joystick, bool includeSystemPlayer) {
				foreach (Player p in players.all)
					if (includeSystemPlayer || p != players.SystemPlayer) p.controllers.RemoveController(joystick);
			}

			internal Controller Find(ControllerType type, int id) {
				if (type == ControllerType.Keyboard) return Keyboard;
				if (type == ControllerType.Mouse) return Mouse;
				return joysticks.Find(j => j.id == id);
			}
		}

		// The action list is the project's RewiredConsts.cs: ButtonType and AxisType names with their ids.
		public sealed class MappingHelper {
			public int GetActionId(string actionName) {
				if (Enum.IsDefined(typeof(ButtonType), actionName)) return (int)Enum.Parse(typeof(ButtonType), actionName);
				if (Enum.IsDefined(typeof(AxisType), actionName)) return (int)Enum.Parse(typeof(AxisType), actionName);
				return -1;
			}
		}
	}
}
