/*
 * Keeps the first gem unloaded into it, hidden and no longer collectible; any later gem is
 * destroyed.
 */
using UnityEngine;

public class ColoredChest : MonoBehaviour {

	public float maxUnloadDistance;

	private Gem myGem;
	
	// Use this for initialization
	void Start () {
		
	}

	public void Unload(Gem gem) {
		if( myGem != null ) {
            Destroy(gem.gameObject);
            return;
		}

		gem.isCollectible = false;
		myGem = gem;
        gem.spriteRenderer.enabled = false;
	}

	public bool hasGem {
		get { return myGem != null; }
	}
}
