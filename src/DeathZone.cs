/*
 * Kills any Player whose collider enters this trigger.
 */
using UnityEngine;

public class DeathZone : MonoBehaviour 
{
	private void OnTriggerEnter(Collider other)
	{
		Player player = other.GetComponent<Player>();
		if(player == null) return;
		player.Kill();
	}	
}
