using UnityEngine;

public class TriggerParticlesTouch : MonoBehaviour {
    // Use this for initialization
    private void Start() {

    }
    
    // Update is called once per frame
    private void Update() {

    }
    
    /// <summary>
    /// OnMouseDown only fires when this object has a collider.
    /// </summary>
    private void OnMouseDown() {
        // Stop then Play restarts the burst on every click, even mid-play.
        gameObject.GetComponent<ParticleSystem>().Stop();
        gameObject.GetComponent<ParticleSystem>().Play();
        if (gameObject.GetComponent<AudioSource>() != null) {
            gameObject.GetComponent<AudioSource>().Play();
        }
    }
}
