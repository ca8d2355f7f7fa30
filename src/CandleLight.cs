using UnityEngine;

/// <summary>
/// Flickers the light colour on a fixed step instead of every frame.
/// </summary>
public class CandleLight : MonoBehaviour {
    private float delay;
    // Use this for initialization
    private void Start() {

    }
    
    // Update is called once per frame
    private void Update() {
        delay -= Time.deltaTime;
        if (delay > 0) {
            return;
        }
        // Green swings between 0.7 and 1.0, since sin times 0.15 plus 0.15 spans 0 to 0.3.
        GetComponent<Light>().color = new Color(1, 0.7f + Mathf.Sin(Time.time * 10) * 0.15f + 0.15f, 0.35f);
        // Next colour change comes 0.05 seconds later, about 20 times a second.
        delay = 0.05f;
    }
}
