using UnityEngine;

/// <summary>
/// Tag names as strings, as set on the scene objects that AltarManager and GameManager look for.
/// </summary>
public class ETag
{
	public const string ALTAR = "Altar";
	public const string PLAYER = "Player";
}
