/*
 * Holds a singleton list of collar prefabs; the enum's none is -1.
 */
using UnityEngine;

public class Collar : MonoBehaviour {
    public enum Collars {
        none = -1,
        medieval,
        spikey,
    }

    public static Collar Instance;

    public GameObject[] availableCollars;

    void Awake() {
        Instance = this;
    }
}
