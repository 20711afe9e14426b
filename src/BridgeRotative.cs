/*
 * Runs the same open/close cycle driven by Animator clips: opening plays BridgeRotation2, the
 * pre-close warning plays TourniquetRotation from its start, and closing plays BridgeRotation.
 * After the close delay and at least 2.5 seconds of warning, it closes only when no player is in
 * its trigger, enabling the death zone and disabling both colliders. The next opening follows a
 * random delay.
 */
using System;
using UnityEngine;

public class BridgeRotative : MonoBehaviour {

    public GameObject collider1;
    public GameObject collider2;
    public GameObject deathZone;

    public Animator rotationAnimation;
    public Animator anticipation;
    

    public float minOpenDelay;
    public float maxOpenDelay;
    public float minCloseDelay;
    public float maxCloseDelay;

    private int playerCount;
    private float openTime;
    private float closeTime;
    private bool isOpened;
    private string currentAnimation;
    private float anticipationStartTime;

	// Use this for initialization
	void Start () {
        Open();
        // Jump the opening clip to normalized time 0.16 instead of playing it from the start.
        rotationAnimation.Play("BridgeRotation2", 0, 0.16f);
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

        PlayAnimation("Open");
        isOpened = true;
        deathZone.SetActive(false);
        collider1.SetActive(true);
        collider2.SetActive(true);

        closeTime = Time.time + UnityEngine.Random.Range(minCloseDelay, maxCloseDelay);
    }

    private void Close() {

        // The warning starts only once; without the currentAnimation check, anticipationStartTime
        // would move forward each frame and the 2.5 second wait would never finish.
        if( wantToClose && currentAnimation != "Anticipation") {
            PlayAnimation("Anticipation");
            anticipationStartTime = Time.time;
        }

        if( canClose && currentAnimation == "Anticipation" && Time.time > anticipationStartTime + 2.5f) {
            PlayAnimation("Close");
            isOpened = false;
            deathZone.SetActive(true);
            collider1.SetActive(false);
            collider2.SetActive(false);

            // Open() acts again only after this time; Update calls it every frame while the bridge
            // is closed.
            openTime = Time.time + UnityEngine.Random.Range(minOpenDelay, maxOpenDelay);
        }
    }

    private bool wantToClose {
        get { return Time.time > closeTime; }
    }

    private bool canClose {
        get { return Time.time > closeTime && playerCount <= 0; }
    }

    private bool canOpen {
        get { return Time.time > openTime; }
    }

    private void PlayAnimation( string animation ) {
        // Repeated requests for the current state are ignored so clips aren't restarted every
        // frame.
        if( animation == currentAnimation ) {
            return;
        }

        currentAnimation = animation;

        if( currentAnimation == "Anticipation" ) {
            anticipation.Play("TourniquetRotation", 0, 0);
        } else if( currentAnimation == "Open" ) {
            rotationAnimation.Play("BridgeRotation2");
        } else if( currentAnimation == "Close" ) {
            rotationAnimation.Play("BridgeRotation");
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
