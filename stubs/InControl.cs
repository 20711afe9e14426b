// Stand-in for the InControl input library: the gamepads that the host plugs in, with the controls
// that the game reads. The gamepad's stand-in sets a control's State; InputManager.Update makes the
// edges from it, so WasPressed holds for the one update after a press.
using System.Collections.Generic;

namespace InControl
{
	public class InputControl
	{
		public bool State;
		bool wasPressed, isPressed;

		public bool IsPressed { get { return isPressed; } }
		public bool WasPressed { get { return isPressed && !wasPressed; } }
		public bool WasReleased { get { return wasPressed && !isPressed; } }

		internal void Update() {
			wasPressed = isPressed;
			isPressed = State;
		}
	}

	public class TwoAxisInputControl
	{
		public float X, Y;
	}

	public class InputDevice
	{
		public TwoAxisInputControl Direction = new TwoAxisInputControl();
		public InputControl Action1 = new InputControl(), Action2 = new InputControl(), Action3 = new InputControl(), Action4 = new InputControl();
		public InputControl LeftTrigger = new InputControl(), RightTrigger = new InputControl();

		internal void Update() {
			foreach (InputControl control in new[] { Action1, Action2, Action3, Action4, LeftTrigger, RightTrigger }) control.Update();
		}
	}

	public static class InputManager
	{
		static bool isSetup;
		public static List<InputDevice> Devices = new List<InputDevice>();

		// May run again after a scene load; the gamepads plugged in stay.
		public static void Setup() { isSetup = true; }

		public static void Update() {
			if (isSetup) Devices.ForEach(device => device.Update());
		}

		public static void AttachDevice(InputDevice inputDevice) { Devices.Add(inputDevice); }
	}
}
