/*
 * Wraps an InControl input device, exposing its direction stick, four action buttons and two
 * triggers under shorter names.
 */
using InControl;
using UnityEngine;

public class Device
{
	private InputDevice input;
	private Vector3 currentDirection = Vector3.zero;
	
	public Device(InputDevice inputDevice) {
		input = inputDevice;
	}
	
	public Vector3 directionV3 {
		get {
		// Reuses one field instead of allocating; since Vector3 is a struct, callers get a copy
		// holding the stick's X and Y with z set to 0.
		currentDirection.Set( input.Direction.X, input.Direction.Y, 0f );
			return currentDirection;
		}
	}
	
	public TwoAxisInputControl direction {
		get {
			return input.Direction;
		}
	}
	
	public InputControl action1 {
		get {
			return input.Action1;
		}
	}
	public InputControl action2 {
		get {
			return input.Action2;
		}
	}
	public InputControl action3 {
		get {
			return input.Action3;
		}
	}
	public InputControl action4 {
		get {
			return input.Action4;
		}
	}
	
	public InputControl rightTrigger {
		get {
			return input.RightTrigger;
		}
	}
	
	public InputControl leftTrigger {
		get {
			return input.LeftTrigger;
		}
	}
}
