/*
 * Drives one player from its input device. Each physics step applies steering force, faces the
 * velocity, handles dashes, caps speed and manages chariot grabbing, then recomputes acceleration
 * and top speed from the attached chariot's gem count. Chariots are tracked through trigger enter
 * and exit; a press of the right trigger attaches the closest free one and release detaches it.
 * Dashing, dying, leaving the chariot's trigger or a weak point hit from a recent dasher also end
 * the attachment. Kill hides the sprites and respawns the player at its boat two seconds later,
 * while GameOver is the permanent loss raised by the game manager.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ThinksquirrelSoftware.Utilities;

public class Player : MonoBehaviour 
{
	public float acceleration = 5;
	public float accelerationDecreasePerGem;
	public float minAcceleration;

	public float maxSpeed = 5;
	public float maxSpeedDecreasePerGem;
	public float minMaxSpeed;

	public float dashVelocity = 15;
	public int dashDurationFrames = 5;
	public float dashDelay = 0.25f;
	public WeakPoint weakPoint;

	public Boat myBoat;

	public GameObject gemPrefab;
	public Transform gemSpawnPosition;

	public GameObject thunderPrefab;
	public ParticleSystem spawnFX;

	[HideInInspector]
	public Device device;
	[HideInInspector]
	public Chariot myChariot;
	[HideInInspector]
	public int playerIndex;
	[HideInInspector]
	public int dashRemainingFrames;

	/// <summary>
	/// isDead is set only by GameOver and never cleared, while isAlive is toggled by Kill and
	/// Respawn.
	/// </summary>
	private bool isDead = false;
	private float defaultAcceleration;
	private float defaultMaxSpeed;
	private Gem gemOnMyBack;
	private float dashStartTime;
	private bool isAlive;
	private List<Chariot> chariotsNearMe;

	// Use this for initialization
	void Start () 
	{
		chariotsNearMe = new List<Chariot>();
		defaultAcceleration = acceleration;
		defaultMaxSpeed = maxSpeed;
		SpawnGem();

		weakPoint.onHit += OnWeakpointHit;

		// Pushing the start time into the past makes canDash true from the first step; with
		// dashDurationFrames at 5 and dashDelay at 0.25, Time.time + 5 already exceeds the delay.
		dashStartTime = -dashDurationFrames;
		// The seventh character of the object name must be a digit; for example, a name of
		// "Player1" gives index 1, and any other character makes int.Parse throw.
		playerIndex = int.Parse(name[6].ToString());
		device = InControlManager.Instance.GetDevice(playerIndex);

		isAlive = true;
		
		// Without a device the player object is deactivated and marked not alive, after the gem
		// and the weak point subscription above are already set up.
		if(device == null)
		{
			gameObject.SetActive(false);
			isAlive = false;
		}
	}

	private void OnWeakpointHit(Player other)
	{
		// dashRemainingFrames keeps falling below zero after a dash. A hit therefore detaches only
		// during the other player's dash and for up to five steps after it ends, down to -5.
		if(other.dashRemainingFrames < -5) return;
		Detach();
	}
	
	void FixedUpdate () 
	{
		// Order matters: MoveSettings runs last, so the acceleration and maxSpeed it sets apply
		// from the next step's Move and CapSpeed.
		Move();
		Rotate();
		Dash();
		CapSpeed();
		ChariotUpdate();
		MoveSettings();
	}

	private void Move()
	{
		Vector3 direction = device.directionV3;
		Vector3 force = direction * acceleration;
		rigidbody.AddForce(force, ForceMode.Acceleration);
	}

	private void Rotate()
	{
		// Facing follows the velocity angle, which is what transform.right points along when Dash
		// uses it; a zero velocity keeps the last facing.
		if(rigidbody.velocity == Vector3.zero) return;

		float angle = Mathf.Atan2(rigidbody.velocity.y, rigidbody.velocity.x);
		transform.rotation = Quaternion.Euler(new Vector3(0, 0, angle * Mathf.Rad2Deg));
	}

	private void Dash()
	{
		// This counts down every step, even when not dashing, so the value is usually negative.
		dashRemainingFrames--;
		if(canDash)
		{
			if(device.action1.WasPressed)
			{
				// Setting dashStartTime makes canDash false until dashDelay seconds pass, so the
				// press cannot repeat and no further dash force is added in that window.
				dashStartTime = Time.time;
				dashRemainingFrames = dashDurationFrames;
				Detach();
			}
			if(isDashing)
			{
				// Subtracting the current velocity before a VelocityChange leaves the body moving
				// at exactly dashVelocity along its facing.
				Vector3 force = (transform.right * dashVelocity) - rigidbody.velocity;
				rigidbody.AddForce(force, ForceMode.VelocityChange);
			}
		}
	}

	private bool canDash
	{
		get
		{
			return (Time.time - dashStartTime) > dashDelay;
		}
	}

	public bool isDashing
	{
		get
		{
			return dashRemainingFrames > 0;
		}
	}


	private void CapSpeed()
	{
		// Speed is not capped while dashRemainingFrames is positive, so the dash burst keeps its
		// speed for those steps.
		if(isDashing) return;

		if(rigidbody.velocity.magnitude > maxSpeed)
		{
			Vector3 extraSpeedDirection = rigidbody.velocity.normalized;
			// Worked example: velocity (8, 6) has magnitude 10; with maxSpeed 5 the excess is (8,
			// 6) - (4, 3) = (4, 3), and removing it leaves (4, 3) at magnitude 5.
			Vector3 extraSpeed = rigidbody.velocity - (extraSpeedDirection * maxSpeed);
			rigidbody.AddForce(-extraSpeed, ForceMode.VelocityChange);
		}
	}

	private void MoveSettings()
	{
		if(myChariot == null)
		{
			acceleration = defaultAcceleration;
			maxSpeed = defaultMaxSpeed;
		}
		else
		{
			// Each gem in the chariot lowers the base values linearly, clamped at the minimums.
			// For example, a base of 5, 0.5 per gem and 3 gems give 3.5, unless minAcceleration is
			// higher.
			acceleration = defaultAcceleration - (accelerationDecreasePerGem * myChariot.gemsCount);
			acceleration = acceleration < minAcceleration ? minAcceleration : acceleration;

			maxSpeed = defaultMaxSpeed - (maxSpeedDecreasePerGem * myChariot.gemsCount);
			maxSpeed = maxSpeed < minMaxSpeed ? minMaxSpeed : maxSpeed;
		}
	}

	public void Kill()
	{
		// The isAlive check ignores repeat kills while the player waits to respawn.
		if(! isAlive) return;

		// Disabling the component stops FixedUpdate, so the player neither moves nor reads input
		// until Respawn turns it back on.
		enabled = false;
		isAlive = false;
		Invoke("Respawn", 2);
		Detach();
		rigidbody.AddForce(-rigidbody.velocity, ForceMode.VelocityChange);

		CameraShake.Shake();

		GameObject thunder = Instantiate(thunderPrefab) as GameObject;
		thunder.transform.position = transform.position + (Vector3.down * 2.5f);
		StartCoroutine(KillThunder(thunder));

		AudioController.Play("ThunderStrike");

		foreach(Transform child in GetComponent<PlayerAnimation>().animator.transform)
		{
			child.GetComponent<SpriteRenderer>().enabled = false;
		}
	}

	private IEnumerator KillThunder(GameObject thunder)
	{
		yield return new WaitForSeconds(0.5f);
		Destroy(thunder);
	}

	private void Respawn()
	{
		rigidbody.AddForce(-rigidbody.velocity, ForceMode.VelocityChange);
		enabled = true;
		isAlive = true;
		transform.position = myBoat.spawnPoint.position;
		// A new gem is made only if none is held, so respawning does not stack gems.
		if(gemOnMyBack == null) SpawnGem();

		foreach(Transform child in GetComponent<PlayerAnimation>().animator.transform)
		{
			child.GetComponent<SpriteRenderer>().enabled = true;
		}
		spawnFX.Play();
		
	}

	private void SpawnGem()
	{
		GameObject gem = Instantiate(gemPrefab, gemSpawnPosition.position, Quaternion.identity) as GameObject;
		gem.transform.parent = gemSpawnPosition;
		gemOnMyBack = gem.GetComponent<Gem>();
	}

	private void ChariotUpdate()
	{
		Chariot closestChariot = FindClosestUnattachedChariot();
		if(closestChariot != null) closestChariot.LookAt(this);

		// Attaching needs a fresh trigger press and no current chariot; LookAt above only claims
		// the chariot if no other player is looking at it.
		if(closestChariot != null && myChariot == null && device.rightTrigger.WasPressed) Attach(closestChariot);
		// Releasing the trigger always drops the chariot.
		if(device.rightTrigger.WasReleased) Detach();
	}

	private Chariot FindClosestUnattachedChariot()
	{
		Chariot closestChariot = null;
		float closestDistance = float.PositiveInfinity;

		foreach (Chariot chariot in chariotsNearMe)
		{
			if(chariot.isAttached) continue;
			float distance = Vector3.Distance(transform.position, chariot.transform.position);
			// The strict comparison keeps the first chariot found when distances tie. Null comes
			// back if every nearby chariot is attached or none is near.
			if(distance < closestDistance)
			{
				closestDistance = distance;
				closestChariot = chariot;
			}
		}

		return closestChariot;
	}

	private void OnTriggerEnter(Collider other)
	{
		Chariot chariot = other.GetComponent<Chariot>();
		if(chariot == null) return;

		// The Contains check keeps each chariot in the list only once.
		if(! chariotsNearMe.Contains(chariot))
		{
			chariotsNearMe.Add(chariot);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		Chariot chariot = other.GetComponent<Chariot>();
		if(chariot == null) return;

		if(chariotsNearMe.Contains(chariot))
		{
			chariotsNearMe.Remove(chariot);
			// Only the player the cart is looking at drops it here.
			if(chariot.playerLookingAt != this) return;
			chariot.StopLookingAt(this);
			chariot.Detach();
		}
	}

	public void Attach(Chariot chariot)
	{
		myChariot = chariot;
		myChariot.AttachTo(this);
	}

	public void Detach()
	{
		if(myChariot == null) return;
		myChariot.Detach();
		myChariot = null;
	}

	public bool Collect(Gem gem)
	{
		if(myChariot != null)
		{
			// Load rejects a gem already in the chariot; on success the player loses half its
			// velocity.
			bool wasCollected = myChariot.Load(gem);
			if(wasCollected)
			{
				AudioController.Play("CollectSnap");
				rigidbody.AddForce(-rigidbody.velocity * 0.5f, ForceMode.VelocityChange);
			}
			return wasCollected;
		}
		return false;
	}

	public void GameOver(Player winner)
	{
		// GameOver runs once per player. It uses the winner's thunder prefab and hides the
		// sprites, but it does not disable the component or schedule a respawn.
		if(isDead) return;
		isDead = true;
		
		CameraShake.Shake();
		
		GameObject thunder = Instantiate(winner.thunderPrefab) as GameObject;
		thunder.transform.position = transform.position + (Vector3.down * 2.5f);
		StartCoroutine(KillThunder(thunder));
		
		AudioController.Play("ThunderStrike");
		
		foreach(Transform child in GetComponent<PlayerAnimation>().animator.transform)
		{
			child.GetComponent<SpriteRenderer>().enabled = false;
		}
	}

	private void OnCollisionEnter(Collision other)
	{
		// Only collisions with another player play the contact sound.
		Player otherPlayer = other.gameObject.GetComponent<Player>();
		if(otherPlayer == null) return;

		AudioController.Play("ContactBoing");
	}

	private void Log(string message)
	{
		Debug.Log("[" + playerIndex + "]" + message);
	}
}
