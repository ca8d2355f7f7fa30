using UnityEngine;

public class Rotate : MonoBehaviour {
    public float speed;
    // Use this for initialization
    private void Start() {

    }
    
    // Update is called once per frame
    private void Update() {
        // Spins about the Y axis at speed degrees per second, independent of frame rate.
        transform.Rotate(new Vector3(0, speed * Time.deltaTime, 0));
    }
}
