/*
 * Drives a bridge that cycles between open and closed on random timers. While it is open, its two
 * colliders are active and the death zone is off. Once the close delay passes it blinks, and after
 * at least 3 seconds of blinking it closes only when no player is inside its trigger, switching
 * the death zone on and the colliders off. Each state change swaps which animation object is
 * active.
 */
using System;
using UnityEngine;

public class Bridge : MonoBehaviour {

    public GameObject collider1;
    public GameObject collider2;
    public GameObject deathZone;

    public GameObject bridgeBlink;
    public GameObject bridgeAnimIn;
    public GameObject bridgeAnimOut;
    public GameObject bridgeOut;

    public float minOpenDelay;
    public float maxOpenDelay;
    public float minCloseDelay;
    public float maxCloseDelay;

    private int playerCount;
    private float openTime;
    private float closeTime;
    private bool isOpened;
    private string currentAnimation;
    private float blinkAnimationStartTime;

	// Use this for initialization
	void Start () {
        Open();
        // Start the fade-in at normalized time 0.16 instead of from the beginning of the clip.
        bridgeAnimIn.GetComponent<Animator>().Play("BridgeFadeIn", 0, 0.16f);
	}
	
	// Update is called once per frame
	void Update () {
	    if( isOpened ) {
            Close();
        } else {
            Open();
        }
	}

    private void Open() {
        if( !canOpen ) {
            return;
        }

        PlayAnimation("Down");
        isOpened = true;
        deathZone.SetActive(false);
        collider1.SetActive(true);
        collider2.SetActive(true);

        closeTime = Time.time + UnityEngine.Random.Range(minCloseDelay, maxCloseDelay);
    }

    private void Close() {

        // Entered once when the close delay passes; the currentAnimation check keeps the blink
        // start time from being reset every frame.
        if( wantToClose && currentAnimation != "Blink") {
            PlayAnimation("Blink");
            blinkAnimationStartTime = Time.time;
        }

        // Players still on the bridge keep it blinking until they leave.
        if( canClose && currentAnimation == "Blink" && Time.time > blinkAnimationStartTime + 3) {
            PlayAnimation("Up");
            isOpened = false;
            deathZone.SetActive(true);
            collider1.SetActive(false);
            collider2.SetActive(false);

            openTime = Time.time + UnityEngine.Random.Range(minOpenDelay, maxOpenDelay);
        }
    }

    private bool wantToClose {
        get { return Time.time > closeTime; }
    }

    private bool canClose {
        // playerCount comes from the trigger callbacks below; a value of 0 or less means nobody is
        // on the bridge.
        get { return Time.time > closeTime && playerCount <= 0; }
    }

    private bool canOpen {
        get { return Time.time > openTime; }
    }

    private void PlayAnimation( string animation ) {
        if( animation == currentAnimation ) {
            return;
        }

        currentAnimation = animation;
        // Hide all four animation objects, then show the one matching the new state.
        bridgeBlink.SetActive(false);
        bridgeAnimIn.SetActive(false);
        bridgeAnimOut.SetActive(false);
        bridgeOut.SetActive(false);
    
        if( currentAnimation == "Blink" ) {
            bridgeBlink.SetActive(true);
        } else if( currentAnimation == "Up" ) {
            bridgeAnimOut.SetActive(true);
        } else if( currentAnimation == "Down" ) {
            bridgeAnimIn.SetActive(true);
        }
    }
    
    void OnTriggerEnter(Collider other) {
        Player player = other.GetComponent<Player>();
        if(player == null) {
            return;
        }
        playerCount++;
    }

    void OnTriggerExit(Collider other) {
        Player player = other.GetComponent<Player>();
        if(player == null) {
            return;
        }
        playerCount--;
    }
}
