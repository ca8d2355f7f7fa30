using UnityEngine;

/// <summary>
/// The radio's song: a click, the shower or the wheel toggles it.
/// </summary>
public class HipHurraSang : MonoBehaviour {
    public static HipHurraSang Instance;

    public AudioSource songAudio;

    void Awake() {
        Instance = this;
    }

    public void ToggleHipHurra() {
        if (songAudio.isPlaying) {
            songAudio.Stop();
        }
        else {
            songAudio.Play();
        }
    }

    /// <summary>
    /// OnMouseDown only fires when this object has a collider.
    /// </summary>
    private void OnMouseDown() {
        ToggleHipHurra();
    }
}
