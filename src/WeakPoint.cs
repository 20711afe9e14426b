/*
 * Raises onHit with any Player whose collider enters this trigger; nothing happens without
 * subscribers.
 */
using System;
using UnityEngine;

public class WeakPoint : MonoBehaviour 
{
	public Action<Player> onHit;

	private void OnTriggerEnter(Collider other)
	{
		if(onHit == null) return;
		Player player = other.GetComponent<Player>();
		if(player == null) return;
		onHit(player);
	}
}
