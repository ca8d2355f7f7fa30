/*
 * Switches between a fly camera and a third-person rig by turning one set of camera, audio
 * listener, controls and objects off and the other on, so only one camera and one listener are
 * live. The choice is kept in activePlayMode, which TogglePlayMode reads to flip to the other
 * mode.
 */
using UnityEngine;
using UnityEngine.AI;

public class PlayMode : MonoBehaviour {
    public static PlayMode Instance;
    
    public enum Mode {
        FlyCam,
        TPP
    }

    [Header("Fly Camera Controls")]
    [SerializeField] private Camera flyCam;
    [SerializeField] private PlayerController playerController;
    [SerializeField] private NavMeshAgent navMeshAgent;
    [SerializeField] private GameObject aim;
    [SerializeField] private AudioListener flyCamAudioListener;

    [Header("TPP Controls")]
    [SerializeField] private GameObject tppFollowCameraRig;
    [SerializeField] private Camera tppCamera;
    [SerializeField] private AudioListener tppCamAudioListener;
    [SerializeField] private PlayerMoveAndLook playerMoveAndLook;
    [SerializeField] private GameObject tppHUD;
    [SerializeField] private GameObject tppColliders;

    public Mode activePlayMode;


    private void Awake () {
        Instance = this;
    }
    
    
    public void SetPlayMode(Mode mode) {
        activePlayMode = mode;
        switch (mode) {
            case Mode.FlyCam:
                // The leaving mode's parts are turned off before the new ones come on, so this
                // call never has both listeners enabled at once.
                tppHUD.SetActive(false);
                tppCamera.enabled = false;
                playerMoveAndLook.enabled = false;
                tppCamAudioListener.enabled = false;
                tppFollowCameraRig.gameObject.SetActive(false);
                
                aim.SetActive(true);
                flyCam.enabled = true;
                flyCam.gameObject.SetActive(true);
                // The agent and PlayerController run only in fly-camera mode.
                navMeshAgent.enabled = true;
                flyCamAudioListener.enabled = true;
                playerController.enabled = true;
                break;
            
            case Mode.TPP:
                aim.SetActive(false);
                flyCam.enabled = false;
                navMeshAgent.enabled = false;
                playerController.enabled = false;
                flyCam.gameObject.SetActive(false);
                flyCamAudioListener.enabled = false;
                
                tppHUD.SetActive(true);
                tppCamera.enabled = true;
                playerMoveAndLook.enabled = true;
                tppCamAudioListener.enabled = true;
                tppFollowCameraRig.gameObject.SetActive(true);
                break;
            
            // Any other value changes nothing but activePlayMode.
            default: break;
            
        }
    }


    public void TogglePlayMode() {
        if (activePlayMode == Mode.FlyCam) {
            SetPlayMode(Mode.TPP);
        }
        else {
            SetPlayMode(Mode.FlyCam);
        }
    }

}
