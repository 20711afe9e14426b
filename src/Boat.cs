/*
 * Drop-off point for one player: while the player whose playerIndex matches this boat stands in
 * its trigger with a chariot, every frame it empties the chariot, lights the matching slots on
 * gemHolder and stores each gem in the chest of its color. When all three colored chests hold a
 * gem, onFull is raised with that player.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Boat : MonoBehaviour
{

    public ColoredChest blueChest;
    public ColoredChest redChest;
    public ColoredChest yellowChest;
    public Transform spawnPoint;
    public GemHolder gemHolder;

    [HideInInspector] public Action<Player> onFull;
    [HideInInspector] public int playerIndex;

    private Player currentPlayer;

    private List<Gem> gems;

    void Start()
    {
        // The index is the last character of the object's name, so "Boat2" gives 2; a name not
        // ending in a digit makes int.Parse throw.
        playerIndex = int.Parse(name[name.Length - 1].ToString());

    }

    // Update is called once per frame
    void Update()
    {
        if (currentPlayer == null)
        {
            return;
        }

        if (currentPlayer.myChariot == null)
        {
            return;
        }

        if (currentPlayer.playerIndex != playerIndex)
        {
            return;
        }

        UnloadGems(currentPlayer);
    }

    private void UnloadGems( Player player )
    {
        // The cash sound plays once per unload that returns at least one gem.
        bool cashSoundPlayed = false;

        List<Gem> chariotGems = player.myChariot.Unload();
        foreach (var gem in chariotGems )
            {
                if (!cashSoundPlayed)
                {
                    AudioController.Play("TurninCash");
                    cashSoundPlayed = true;
                }
		        gemHolder.Unload(gem);
                switch( gem.color )
                {
                    case GemColor.Blue:
                        blueChest.Unload(gem);
                        break;
                    case GemColor.Red:
                        redChest.Unload(gem);
                        break;
                    case GemColor.Yellow:
                        yellowChest.Unload(gem);
                        break;
                }
            }
        CheckFull(player);
    }

    private void CheckFull(Player player)
    {
        if (blueChest.hasGem && redChest.hasGem && yellowChest.hasGem)
        {
            onFull(player);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        Player player = other.GetComponent<Player>();
        if (player != null)
        {
            currentPlayer = player;
        }
    }

    void OnTriggerExit(Collider other)
    {
        Player player = other.GetComponent<Player>();
        // Any player leaving clears the tracked player, whichever one entered last.
        if (player != null)
        {
            currentPlayer = null;
        }
    }

}
