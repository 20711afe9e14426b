/*
 * Lazily created singleton that sets up InControl in Awake and polls it in FixedUpdate, handing
 * out Device wrappers by index.
 */
using InControl;
using UnityEngine;

public class InControlManager : MonoBehaviour
{
	private static InControlManager instance;
	
	public static InControlManager Instance {
		get {
			if( instance == null ) {
				instance = new GameObject( "InControlManager" ).AddComponent<InControlManager>();				
			}
			return instance;
		}
	}
		
	void Awake() {
		InputManager.Setup();
	}


	void FixedUpdate() {
		InputManager.Update();
	}
	
	public Device GetDevice(int index) {
		// With 2 devices, an index of 2 or above returns null; each valid call builds a new
		// Device.
		if(index > InputManager.Devices.Count - 1) {
			return null;
		}
		return new Device(InputManager.Devices[index]);
	}
	
}
