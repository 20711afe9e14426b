/*
 * Holds at most one gem at a spawn point: the gem's onCollected callback clears the slot and
 * restarts a random delay, after which Update spawns gemPrefab again. Particles run only while a
 * gem is present, and spawns after the first also add camera shake, thunder and sound.
 */
using System;
using System.Collections;
using ThinksquirrelSoftware.Utilities;
using UnityEngine;

public class Altar : MonoBehaviour {

	public float minSpawnTime;
	public float maxSpawnTime;

	public GameObject gemPrefab;
	public Transform gemSpawnPoint;

	public GameObject thunderPrefab;

	public ParticleSystem[] particules;

	private Gem currentGem;
	private float nextSpawnTime;

	/// <summary>
	/// Counts spawns; the first one skips the thunder effects below.
	/// </summary>
	private int spawnGemCount = 0;
	
	// Update is called once per frame
	void Update () {
		CheckSpawnGem();
		CheckFX();
	}

	private void CheckFX() {
		foreach( ParticleSystem particule in particules ) {
			if( particule.isPlaying && currentGem == null ) {
				particule.Stop();
			} else if( particule.isStopped && currentGem != null ) {
				particule.Play();
			}
		}
		
	}

	private void CheckSpawnGem() {		
		if( isTimeForSpawn ) {
			if( currentGem != null ) {
				// A gem is still waiting here, so push the timer forward instead of spawning over
				// it.
				nextSpawnTime = Time.time + UnityEngine.Random.Range(minSpawnTime, maxSpawnTime);
				return;
			}
			SpawnGem(gemPrefab);
		}
	}

	public void SpawnGem(GameObject gemPrefab) {	
		GameObject gem = Instantiate(gemPrefab, gemSpawnPoint.position, Quaternion.identity) as GameObject;
		gem.transform.parent = gemSpawnPoint;
		currentGem = gem.GetComponent<Gem>();
		currentGem.isCollectible = true;
		currentGem.onCollected += OnGemCollected;
		spawnGemCount++;

		// A count of 1 means this is the first spawn, which returns before the effects.
		if( spawnGemCount <= 1 ) {
			return;
		}

		CameraShake.Shake();
		GameObject thunder = Instantiate(thunderPrefab) as GameObject;
		thunder.transform.position = gemSpawnPoint.position + Vector3.down * 2.5f;
		StartCoroutine( KillThunder(thunder) );

		AudioController.Play("ThunderStrike");
	}

	private IEnumerator KillThunder(GameObject thunder) {
		yield return new WaitForSeconds( 0.5f );
		Destroy( thunder );
	}

	private void OnGemCollected () {
		nextSpawnTime = Time.time + UnityEngine.Random.Range(minSpawnTime, maxSpawnTime);
		// Unsubscribe before dropping the reference, while currentGem still points at the
		// collected gem.
		currentGem.onCollected -= OnGemCollected;
		currentGem = null;
	}

	public bool hasGem {
		get { return currentGem != null; }
	}

	private bool isTimeForSpawn {
		get { return Time.time > nextSpawnTime; }
	}
}
