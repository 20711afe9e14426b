/*
 * Picks the player's animation each frame: Dash while dash frames remain, Walk above a speed of
 * 0.2, otherwise Idle.
 */
using UnityEngine;

public class PlayerAnimation : MonoBehaviour 
{
	public Animator animator;
	private Player player;

	private string currentAnimation;

	// Use this for initialization
	void Start () 
	{
		PlayAnimation("Idle");
		player = GetComponent<Player>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(player.dashRemainingFrames > 0) PlayAnimation("Dash");
		else if(rigidbody.velocity.magnitude > 0.2f) PlayAnimation("Walk");
		else PlayAnimation("Idle");
	}

	private void PlayAnimation(string animation)
	{
		if(animator == null) return;
		// Play is only called when the state changes, so the current animation is not restarted
		// every frame.
		if(currentAnimation == animation) return;
		currentAnimation = animation;
		animator.Play(animation);
	}
}
