/*
 * Swaps the light's cookie cubemap to the next one in the array every interval seconds, wrapping
 * to the first after the last.
 */
using UnityEngine;

public class CycleCookiesTimer : MonoBehaviour {
    public Cubemap[] cookies;
    public float interval = 5f;
    private float t;
    private int i;
    // Use this for initialization
    private void Start() {
        // Needs at least one cookie; the first one shows for a full interval.
        gameObject.GetComponent<Light>().cookie = cookies[0];
        t = interval;
    }
    
    // Update is called once per frame
    private void Update() {
        t -= Time.deltaTime;
        if (t > 0) {
            return;
        }
        i++;
        if (i >= cookies.Length) {
            i = 0;
        }
        gameObject.GetComponent<Light>().cookie = cookies[i];
        t = interval;
    }
}
