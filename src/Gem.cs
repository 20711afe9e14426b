/*
 * While collectible, offers itself to any overlapping Player each physics step and fires
 * onCollected only when Collect returns true.
 */
using System;
using UnityEngine;

public class Gem : MonoBehaviour {

	public GemColor color;
	public bool isCollectible;
	public SpriteRenderer spriteRenderer;
	
	public Action onCollected;

	void OnTriggerStay(Collider other) {
		if( !isCollectible ) {
			return;
		}

		Player player = other.GetComponent<Player>();

		if( player == null ) {
			return;
		}

		if( player.Collect( this ) && onCollected != null ) {
			onCollected();
		}
	}
	
}
