/*
 * On start, plays startState on startLayer from normalized startTime, then scales the Animator's
 * playback rate by speedRatio.
 */
using UnityEngine;

public class AnimationUtil : MonoBehaviour
{
	public string startState = "changeThis";
	public int startLayer;
	public float speedRatio = 1f;
	public float startTime;

	private Animator animator;
	// Use this for initialization
	void Start ()
	{
		animator = GetComponent<Animator>();
		animator.Play(startState, startLayer, startTime);

		animator.speed = speedRatio;

	}
}
