/*
 * Runs a giveaway wheel. Contestants join by name and each gets a marker on the wheel; subscribers
 * get subLuckModifier slices of the circle instead of one. Holding space adds a random torque
 * every half second. Releasing it, once there are contestants, locks joining and lets FixedUpdate
 * wait for the wheel to stop, then name the contestant the arrow points at. The name, subscriber
 * and marker lists share indexes and must stay in step; R clears all three.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class GiveawayWheel : MonoBehaviour {
    public static GiveawayWheel Instance;

    [SerializeField] private Rigidbody wheelRB;
    [SerializeField] private GameObject contestantMarker;
    [SerializeField] private Transform contestantMarkersTop;
    [SerializeField] private Transform contestantMarkersContainerPrefab;
    [SerializeField] private Transform contestantMarkersContainer;
    [SerializeField] private Transform logoTransform;
    [SerializeField] private TMP_Text selectedWinner;

    [SerializeField] private AudioSource themeMusic;
    [SerializeField] private AudioSource winningFanfare;
    [SerializeField] private AudioSource contestantJoinSound;
    [SerializeField] private TMP_Text joinLog;
    [SerializeField] private TMP_Text torqueValueText;
    [SerializeField] private int subLuckModifier = 10;
    
    private float wheelTorque;
    private float addTorqueTimer;
    private float addTorqueTimerInterval = 0.5f;
    public bool isButtonReleased;
    private bool haveHadFirstFixedUpdate;
    private bool isSpinning;
    private bool isReadyToFindWinner;

    public List<string> contestants = new List<string>();
    public List<bool> contestantsSubStatus = new List<bool>();
    public List<Transform> contestantsMarkers = new List<Transform>();


    void Awake() {
        Instance = this;
    }

    void Update() {
        if (!PlayerController.Instance.inGiveawayWheel) {
            return;
        }
        
        // Keys count only while PlayerController reports inGiveawayWheel. Each push adds torque,
        // so holding space for two seconds gives about four pushes.
        if (Input.GetKey(KeyCode.Space) && !isButtonReleased && addTorqueTimer < Time.time) {
            addTorqueTimer = Time.time + addTorqueTimerInterval;
            RandomizeTorqueAndSpinWheel();
        }

        // A release with no contestants is ignored, so the wheel never waits for a winner among
        // none.
        if (Input.GetKeyUp(KeyCode.Space) && contestants.Count > 0) {
            isButtonReleased = true;
        }

        if (Input.GetKeyDown(KeyCode.R)) {
            ClearContestants();
        }
    }

    void FixedUpdate() {
        // || binds looser than &&, so this goes on only when space was released, there are
        // contestants, and the player is at the wheel or the wheel is spinning.
        if (!PlayerController.Instance.inGiveawayWheel && !isSpinning || !isButtonReleased || contestants.Count == 0) {
            return;
        }
        
        // haveHadFirstFixedUpdate is set on the first step after a release or a new spin, so a
        // stop is checked only from the step after that.
        if (isButtonReleased && haveHadFirstFixedUpdate && wheelRB.angularVelocity == Vector3.zero) {
            var wheelRBAngularVelocity = wheelRB.angularVelocity;
            wheelRBAngularVelocity.y = 0;
            wheelRB.angularVelocity = wheelRBAngularVelocity;
            
            // Clearing this ends the wait, lets space spin the wheel again and reopens joining.
            isButtonReleased = false;
            DeclareWinner();
        }

        if (isButtonReleased) {
            haveHadFirstFixedUpdate = true;
        }
    }


    public void SetTorque(float torqueAmount) {
        Instance.wheelTorque = torqueAmount;
        Instance.torqueValueText.text = Instance.wheelTorque.ToString();
    }

    private void RandomizeTorqueAndSpinWheel() {
        // Always negative, so every random spin turns the same way, with 120 to 360 units of
        // torque.
        wheelTorque = -UnityEngine.Random.Range(120f, 360f);
        SpinWheel();
    }

    public void SpinWheel() {
        if (isReadyToFindWinner) {
            return;
        }


        if (themeMusic.isPlaying) {
            AudioController.Instance.FadeOut(themeMusic);
        }
        haveHadFirstFixedUpdate = false;
        isSpinning = true;
        // Torque is added, not set, so pushes on a wheel that is still turning stack.
        wheelRB.AddTorque(transform.right * wheelTorque);
    }

    public void PlaceContestantMarker() {
        // A destroyed container tests false, so after a clear the next marker builds a fresh
        // container under the top.
        if (!contestantMarkersContainer) {
            contestantMarkersContainer = Instantiate(contestantMarkersContainerPrefab, 
                contestantMarkersTop.position, contestantMarkersTop.rotation, contestantMarkersTop);
        }
        var newMarker = Instantiate(contestantMarker, contestantMarkersContainer.position, contestantMarkersContainer.rotation, contestantMarkersContainer);
        // AddContestant appends the name before this runs, so the marker count equals the new
        // contestant's index.
        var newMarkerIndex = contestantsMarkers.Count;
        newMarker.GetComponentInChildren<ContestantMarker>().contestantIndex = newMarkerIndex;
        newMarker.GetComponentInChildren<TMP_Text>().text = contestants[newMarkerIndex];
        contestantsMarkers.Add(newMarker.transform);
    }
            
    public void UpdateContestantMarkerPositions() {
        var subscriberCount = contestantsSubStatus.FindAll(s => s.Equals(true)).Count;
        // Example: three contestants, the second a subscriber, with modifier 10 give 3 - 1 + 10 =
        // 12 slices of 30 degrees each, so the markers sit at 0, 30 and 330 degrees.
        var totalSlices = contestants.Count - subscriberCount + subscriberCount * subLuckModifier;
        var runningTotal = 0;
        var degreesPerSlice = 360 / (float) totalSlices;
        
        for (int i = 0; i < contestants.Count; i++) {
            contestantsMarkers[i].localRotation = Quaternion.identity;
            // Each marker sits at the running slice total so far, so a subscriber's marker leaves
            // a gap subLuckModifier times wider after it.
            contestantsMarkers[i].Rotate(Vector3.right, runningTotal * degreesPerSlice);
            var slices = 1;
            if (contestantsSubStatus[i]) {
                slices *= subLuckModifier;
            }
            
            runningTotal += slices;
        }
    }
    public void AddContestant(string contestantName, bool isSubscriber) {
        // Duplicate names, and any join after space is released, are ignored.
        if (contestants.Contains(contestantName) || isButtonReleased) {
            return;
        }
        contestants.Add(contestantName);
        contestantsSubStatus.Add(isSubscriber);
        PlaceContestantMarker();
        contestantJoinSound.Play();
        joinLog.text = contestantName + " joined\n" + joinLog.text;
        UpdateContestantMarkerPositions();
    }

    public void AddDemoContestants(int number = 50) {
        for (int i = 0; i < number; i++) {
            // Names use the current count, so they stay distinct as long as each add succeeds.
            AddContestant("DemoContestant " + contestants.Count, UnityEngine.Random.value > 0.5f);
        }
    }

    private void RemoveAllExistingMarkers() {
        if (contestantMarkersContainer) {
            Destroy(contestantMarkersContainer.gameObject);
        }
    }

    private void ClearContestants() {
        contestants.Clear();
        contestantsSubStatus.Clear();
        contestantsMarkers.Clear();
        // Destroying the container removes every marker under it at once.
        RemoveAllExistingMarkers();
        selectedWinner.text = string.Empty;
        joinLog.text = string.Empty;
        GiveawayWheelArrow.Instance.namePlateText.text = string.Empty;
        
        wheelRB.angularVelocity = Vector3.zero;
        isButtonReleased = false;
        haveHadFirstFixedUpdate = false;
        isSpinning = false;
    }


    private void DeclareWinner() {
        winningFanfare.Play();
        // Looks up the name at the arrow's selected index in the contestant list.
        selectedWinner.text = contestants[GiveawayWheelArrow.Instance.selectedContestantIndex];
    }

    public void ResetWheel() {
        wheelRB.angularVelocity = Vector3.zero;
        wheelRB.transform.localRotation = Quaternion.identity;
    }
}
