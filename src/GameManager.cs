/*
 * Coordinates the round. On Awake it collects every object tagged Player and listens for each
 * player's boat filling. The first full boat wins, and the others get GameOver. Victory audio then
 * plays with the music lowered, and after four plus two seconds the Intro scene loads.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameManager : MonoBehaviour 
{
	const string NAME = "GameManager";

	private static GameManager instance;
	private List<Player> players;
	private bool isVictoryDone = false;

	public static GameManager Instance
	{
		get
		{
			// The lazy lookup finds an object named GameManager or creates one, then adds a
			// GameManager component to it.
			if(instance == null)
			{
				GameObject gameManagerObject = GameObject.Find(NAME);
				if(gameManagerObject == null)
				{
					gameManagerObject = new GameObject();
					gameManagerObject.name = NAME;
				}
				instance = gameManagerObject.AddComponent<GameManager>();
				
			}
			return instance;
		}
	}


	void Awake()
	{
		AudioController.SetGlobalVolume(1);
		players = new List<Player>();

		GameObject[] playerObjects = GameObject.FindGameObjectsWithTag(ETag.PLAYER);
		foreach (GameObject obj in playerObjects)
		{
			Player player = obj.GetComponent<Player>();
			players.Add(player);
			player.myBoat.onFull += OnPlayerWin;
		}
	}

	private void OnPlayerWin(Player player)
	{
		// This latch means only the first boat to fill counts; later onFull events do nothing.
		if(isVictoryDone) return;
		isVictoryDone = true;

		foreach (var potentialLoser in players)
		{
			if(potentialLoser != player)
			{
				potentialLoser.myBoat.onFull -= OnPlayerWin;
				potentialLoser.GameOver(player);
			}
		}

		AudioController.Play("VictoryYabadabadoo");
		AudioController.SetCategoryVolume("Music", .5f);
		// Invoke calls by method name, so renaming RestoreMusicVolume or Restart breaks the timed
		// chain.
		Invoke("RestoreMusicVolume", 4);
	}

	private void RestoreMusicVolume()
	{
		AudioController.SetCategoryVolume("Music", 1);
		Invoke("Restart", 2);
	}

	private void Restart()
	{
		Application.LoadLevel("Intro");
	}

	void Start()
	{
		AudioController.Play("AmbientFarm");
		AudioController.Play("AmbientMusic");
	}
}
