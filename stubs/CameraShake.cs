// Stand-in for the CameraShake plug-in, a camera effect: it says that it shook.
namespace ThinksquirrelSoftware.Utilities
{
	public class CameraShake
	{
		public static void Shake() { UnityEngine.Debug.Log("CameraShake: shake"); }
	}
}
