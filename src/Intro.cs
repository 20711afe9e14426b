using UnityEngine;

/// <summary>
/// Loads the game scene 3 seconds after the intro starts.
/// </summary>
public class Intro : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
		Invoke("StartGame", 3);
	}

	private void StartGame()
	{
		Application.LoadLevel("Prog");	
	}
}
