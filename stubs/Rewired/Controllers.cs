// Stand-in for Rewired: controllers (keyboard, mouse, joysticks with vibration motors) and their connect event args.
using UnityEngine;

namespace Rewired {
	public enum ControllerType { Keyboard, Mouse, Joystick }

	public abstract class Controller {
		public readonly int id;
		public readonly string name;
		public readonly ControllerType type;
		internal Controller(int id, string name, ControllerType type) { this.id = id; this.name = name; this.type = type; }
	}

	public sealed class Keyboard : Controller {
		internal Keyboard() : base(0, "Keyboard", ControllerType.Keyboard) { }
	}

	public sealed class Mouse : Controller {
		internal Mouse() : base(0, "Mouse", ControllerType.Mouse) { }
		// The one system mouse: reads Unity's Input; the setter is a host/test hook.
		public Vector2 screenPosition {
			get { return Input.mousePosition; }
			set { Input.SetMousePosition(value); }
		}
	}

	public sealed class Joystick : Controller {
		public readonly bool supportsVibration;
		public float vibrationLeftMotor { get; set; }
		public float vibrationRightMotor { get; set; }

		internal Joystick(int id, string name, bool supportsVibration) : base(id, name, ControllerType.Joystick) {
			this.supportsVibration = supportsVibration;
		}

		/// <summary>
		/// The stub only stores the clamped levels and drives no real motor, and it ignores the
		/// call on a joystick without vibration support.
		/// </summary>
		public void SetVibration(float leftMotorLevel, float rightMotorLevel) {
			if (!supportsVibration) return;
			vibrationLeftMotor = Mathf.Clamp01(leftMotorLevel);
			vibrationRightMotor = Mathf.Clamp01(rightMotorLevel);
		}

		public void StopVibration() { vibrationLeftMotor = vibrationRightMotor = 0f; }
	}

	public sealed class ControllerStatusChangedEventArgs : System.EventArgs {
		public readonly string name;
		public readonly int controllerId;
		public readonly ControllerType controllerType;
		public ControllerStatusChangedEventArgs(string name, int controllerId, ControllerType controllerType) {
			this.name = name; this.controllerId = controllerId; this.controllerType = controllerType;
		}
	}
}
