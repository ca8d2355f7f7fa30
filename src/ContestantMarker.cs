/*
 * Holds the contestant index the giveaway wheel gives a marker when placing it.
 */
using UnityEngine;

public class ContestantMarker : MonoBehaviour {
    public int contestantIndex;
}
