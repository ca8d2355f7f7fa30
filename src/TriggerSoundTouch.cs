using UnityEngine;

public class TriggerSoundTouch : MonoBehaviour {
    // Use this for initialization
    private void Start() {

    }
    
    // Update is called once per frame
    private void Update() {

    }
    
    /// <summary>
    /// Needs a collider for clicks; with no AudioSource the click does nothing.
    /// </summary>
    private void OnMouseDown() {
        if (gameObject.GetComponent<AudioSource>() != null) {
            gameObject.GetComponent<AudioSource>().Play();
        }
    }
}
