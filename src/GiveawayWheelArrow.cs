using TMPro;
using UnityEngine;

/// <summary>
/// The arrow's trigger at the rim: each marker that enters it becomes the selected contestant and
/// shows on the name plate.
/// </summary>
public class GiveawayWheelArrow : MonoBehaviour {
    public static GiveawayWheelArrow Instance;

    public TMP_Text namePlateText;
    public int selectedContestantIndex;

    void Awake() {
        Instance = this;
    }

    private void OnTriggerEnter(Collider other) {
        var marker = other.GetComponent<ContestantMarker>();
        if (marker == null) {
            return;
        }
        selectedContestantIndex = marker.contestantIndex;
        namePlateText.text = GiveawayWheel.Instance.contestants[selectedContestantIndex];
    }
}
