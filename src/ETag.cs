using UnityEngine;

/// <summary>
/// Tag names as strings; PLAYER must match the Player tag GameManager looks for.
/// </summary>
public class ETag
{
	public const string ALTAR = "Altar";
	public const string PLAYER = "Player";
}
