/*
 * Restarts the particle system, and plays any attached audio, first after delay seconds and then
 * every interval seconds.
 */
using UnityEngine;

public class TriggerParticlesTimer : MonoBehaviour {
    public float delay, interval;
    private float t;
    // Use this for initialization
    private void Start() {
        t = delay;
    }
    
    // Update is called once per frame
    private void Update() {
        t -= Time.deltaTime;
        if (t > 0) {
            return;
        }
        // Stop comes before Play so that each tick starts the system over, even if it is still
        // playing.
        gameObject.GetComponent<ParticleSystem>().Stop();
        gameObject.GetComponent<ParticleSystem>().Play();
        if (gameObject.GetComponent<AudioSource>() != null) {
            gameObject.GetComponent<AudioSource>().Play();
        }
        t = interval;
    }
}
