/*
 * A cart that one player can claim and pull while it collects gems. A player first claims it with
 * LookAt, which also makes it turn to face that player, and AttachTo then makes it follow; Detach
 * or StopLookingAt release it. Each FixedUpdate rotates before moving. Load places gems at random
 * inside gemBox and keeps them as children until Unload hands over the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Chariot : MonoBehaviour 
{
	public GameObject gemBox;
	private List<Gem> gems;
	[HideInInspector]
	public Player playerLookingAt;
	private Player playerAttachedTo;

	public float distanceFromPlayer = 1.5f;
	public float speed = 0.5f;

	public bool isAttached
	{
		get
		{
			return playerAttachedTo != null;
		}
	}

	// Use this for initialization
	void Start () 
	{
		gems = new List<Gem>();
	}
	
	void FixedUpdate () 
	{
		Rotate();
		Move();
	}

	private void Move()
	{
		if(! isAttached) return;

		// The target lies distanceFromPlayer short of the player on the line from cart to player,
		// and MoveTowards covers at most speed units per step. Example: cart at (0,0), player at
		// (5,0) and a distance of 1.5 give a target of (3.5,0), so the cart moves to (0.5,0).
		Vector3 direction = (playerAttachedTo.transform.position - transform.position).normalized;
		Vector3 targetPosition = playerAttachedTo.transform.position - (direction * distanceFromPlayer); 
		transform.position = Vector3.MoveTowards(transform.position, targetPosition, speed);
	}

	private void Rotate()
	{
		if(playerLookingAt == null) return;

		Vector3 direction = playerLookingAt.transform.position - transform.position;
		transform.rotation = Quaternion.Euler(new Vector3(0, 0, Mathf.Atan2(direction.y,direction.x) * Mathf.Rad2Deg));
	}

	public bool Load(Gem gem)
	{
		// A gem already loaded returns false, so Player.Collect skips its sound and slowdown.
		if(gems.Contains(gem)) return false;

		float x = UnityEngine.Random.Range(gemBox.collider.bounds.min.x, gemBox.collider.bounds.max.x);
		float y = UnityEngine.Random.Range(gemBox.collider.bounds.min.y, gemBox.collider.bounds.max.y);
		Vector3 positionInGemBox = new Vector3(x, y, 0);
		gem.transform.position = positionInGemBox;
		gem.transform.parent = transform;
		gem.spriteRenderer.sortingLayerName = "Gem";
		gem.isCollectible = false;
		gems.Add(gem);
		return true;
	}

	public void LookAt(Player player)
	{
		// The first player to look keeps the claim until it is released.
		if(! isAvailable) return;
		playerLookingAt = player;
	}

	public void StopLookingAt(Player player)
	{	
		if(player == playerLookingAt) playerLookingAt = null;
	}

	public void AttachTo(Player player)
	{
		playerAttachedTo = player;
		playerLookingAt = player;
	}

	public void Detach()
	{
		playerAttachedTo = null;
		playerLookingAt = null;
	}

	public List<Gem> Unload()
	{
		List<Gem> unloadedGems = new List<Gem>(gems);
		gems.Clear();
		return unloadedGems;
	}

	public int gemsCount
	{
		get
		{
			return gems.Count;
		}
	}

	public bool isAvailable
	{
		get
		{
			return playerLookingAt == null;
		}
	}
}
