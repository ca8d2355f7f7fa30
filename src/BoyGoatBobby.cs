/*
 * Plays the goat's bleat or horn at a random pitch when called with a chat name, and has its
 * floating label credit that name.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class BoyGoatBobby : MonoBehaviour {
    public AudioSource sound;
    public AudioSource hornSound;

    public Transform textContainer;
    [SerializeField] private TextOverObject textOverObject;

    public void SayBah(string chatName) {
        sound.pitch = Random.Range(0.8f, 1.25f);
        sound.Play();
        textOverObject.ShowWhoSaidIt(chatName);
    }

    public void SoundHorn(string chatName) {
        hornSound.pitch = Random.Range(0.9f, 1.3f);
        hornSound.Play();
        textOverObject.ShowWhoSoundedTheHorn(chatName);
    }
}
