/*
 * Fades an audio source out over about two seconds in a coroutine run by this singleton, then
 * stops it and restores its starting volume.
 */
using System.Collections;
using UnityEngine;

public class AudioController : MonoBehaviour {
    public static AudioController Instance;


    void Awake() {
        Instance = this;
    }

    public void FadeOut (AudioSource audioItem) {
        StartCoroutine(FadeOutCoroutine(audioItem));
    }

    IEnumerator FadeOutCoroutine (AudioSource audioItem) {
        float fadeTime = 2f;
        float startVolume = audioItem.volume;

        while (audioItem.volume > 0) {
            // Each frame removes the share of the start volume that falls in that frame; from
            // volume 1 this is 0.5 per second.
            audioItem.volume -= startVolume * Time.deltaTime / fadeTime;
            yield return null;
        }
        audioItem.Stop();
        audioItem.volume = startVolume;
        
        
    }
    
}
