/*
 * Shows which gem colors have been delivered: Start shows all three empty markers, and each
 * unloaded gem swaps its color's empty marker for the full one.
 */
using UnityEngine;

public class GemHolder : MonoBehaviour {
	public GameObject blueEmpty;
	public GameObject blueFull;
	public GameObject yellowEmpty;
	public GameObject yellowFull;
	public GameObject redEmpty;
	public GameObject redFull;
	
	// Use this for initialization
	void Start () {
		blueFull.SetActive(false);
		redFull.SetActive(false);
		yellowFull.SetActive(false);

		blueEmpty.SetActive(true);
		redEmpty.SetActive(true);
		yellowEmpty.SetActive(true);
	}

	public void Unload(Gem gem) {
		// Colors other than Blue, Yellow and Red change nothing.
		switch(gem.color) {
			case GemColor.Blue:
				blueEmpty.SetActive(false);
				blueFull.SetActive(true);
				break;
			case GemColor.Yellow:
				yellowEmpty.SetActive(false);
				yellowFull.SetActive(true);
			break;
			case GemColor.Red:
				redEmpty.SetActive(false);
				redFull.SetActive(true);
			break;
		}
	}
}
