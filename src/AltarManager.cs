/*
 * Scene-wide spawner that, on its own random timer, puts a randomly chosen gem prefab on a random
 * altar that has no gem, as long as the number of occupied altars stays below maxGemsAtSameTime.
 * Altars are gathered once in Awake by tag, and the timer is rescheduled whether or not a spawn
 * happened.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AltarManager : MonoBehaviour {

	private const string NAME = "AltarManager";
	
	private static AltarManager instance;
	private List<Altar> altars;

	public int maxGemsAtSameTime;
	public float minSpawnTime;
	public float maxSpawnTime;
	public GameObject[] gemPrefabs;
	private float nextSpawnTime;

	public static AltarManager Instance {
		get {
			// Looks up an object named AltarManager, creating one if absent, and adds a new
			// AltarManager component to it.
			if( instance == null ) {
				var go = GameObject.Find( NAME );
				if( go == null ) {
					go = new GameObject();
					go.name = NAME;
				}
				instance = go.AddComponent<AltarManager>();
			}
			return instance;
		}
	}

	void Awake() {
		this.altars = new List<Altar>();
		var altarGameObjects = GameObject.FindGameObjectsWithTag( ETag.ALTAR );
		foreach( var go in altarGameObjects ) {
			altars.Add( go.GetComponent<Altar>() );
		}
	}
	
	// Update is called once per frame
	void Update () {
		SpawnGem();
	}

	private void SpawnGem() {
		if( isTimeForSpawn ) {
			Altar altar = PickRandomEmptyAltar();

			// Nothing to do this round, so wait another random delay before trying again.
			if( reachedMaxGems || altar == null) {
			nextSpawnTime = Time.time + UnityEngine.Random.Range(minSpawnTime, maxSpawnTime);
				return;
			}

			altar.SpawnGem(PickRandomGemPrefab());

			nextSpawnTime = Time.time + UnityEngine.Random.Range(minSpawnTime, maxSpawnTime);
		}
	}

	private Altar PickRandomEmptyAltar() {
		var emptyAltars = GetEmptyAltars();
		if( emptyAltars.Count == 0 ) {
			return null;
		}
		int randomIndex = UnityEngine.Random.Range(0, emptyAltars.Count);
		return emptyAltars[randomIndex];
	}

	private List<Altar> GetEmptyAltars() {
		List<Altar> emptyAltars = new List<Altar>();
		foreach( var altar in altars ) {
			if( !altar.hasGem ) {
				emptyAltars.Add( altar );
			}
		}
		return emptyAltars;
	}

	private GameObject PickRandomGemPrefab() {
		int index = UnityEngine.Random.Range(0, gemPrefabs.Length);
		return gemPrefabs[ index ];
	}

	private bool reachedMaxGems {
		get {
			// A value of -1 turns the cap off. Otherwise, for example, 5 altars with 2 empty gives
			// 3 full, which reaches a cap of 3.
			if( maxGemsAtSameTime == -1 ) {
				return false;
			}

			int fullAltars = this.altars.Count - GetEmptyAltars().Count;
			return fullAltars >= maxGemsAtSameTime;
		}
	}

	private bool isTimeForSpawn {
		get { return Time.time > nextSpawnTime; }
	}
}
