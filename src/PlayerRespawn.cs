/*
 * Remembers the object's start position and rotation; on entering a trigger tagged Respawn, it
 * plays a sound and puts the object back there.
 */
using UnityEngine;

public class PlayerRespawn : MonoBehaviour {
    [SerializeField] private AudioSource respawnSound;

    private Vector3 respawnPosition;
    private Quaternion respawnRotation;

    private void Start() {
        respawnPosition = transform.position;
        respawnRotation = transform.rotation;
    }

    private void OnTriggerEnter(Collider other) {
        if (other.CompareTag("Respawn")) {
            respawnSound.Play();
            transform.position = respawnPosition;
            transform.rotation = respawnRotation;
        }
    }
}
