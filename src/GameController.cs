/*
 * Keeps the game's started state and its menu canvases. Escape toggles between starting play, with
 * the cursor locked and the HUD shown, and stopping back to the main menu; T switches the play
 * mode. Canvases are shown or hidden through their alpha, raycast and interactable flags. Start
 * sets fly-camera mode, fills the array of hideable groups and then stops the game, so play begins
 * at the main menu.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameController : MonoBehaviour {
    public static GameController Instance;
    
    [HideInInspector] public bool isStarted;

    public Transform viewerAvatarCanvasContainer;
    
    [SerializeField] private CanvasGroup mainMenuCanvas;
    [SerializeField] private CanvasGroup twitchConnectMenuCanvas;
    [SerializeField] private CanvasGroup twitchConnectErrorMenuCanvas;
    [SerializeField] private CanvasGroup twitchAuthDisconnectMenuCanvas;
    
    [SerializeField] private CanvasGroup HUDCanvas;
    [SerializeField] private CanvasGroup twitchConnectedCanvas;
    [SerializeField] private CanvasGroup tppHud;
    [SerializeField] private CameraCursorLock cameraCursorLock;

    /// <summary>
    /// Filled in Start; ShowMainMenu hides each of these groups, so they must be set first.
    /// </summary>
    private CanvasGroup[] allToggleableGroupsButMain = new CanvasGroup[4];

    private void Awake() {
        Instance = this;
    }

    // Use this for initialization
    private void Start () {
        PlayMode.Instance.SetPlayMode(PlayMode.Mode.FlyCam);

        allToggleableGroupsButMain[0] = twitchConnectMenuCanvas;
        allToggleableGroupsButMain[1] = twitchConnectErrorMenuCanvas;
        allToggleableGroupsButMain[2] = twitchAuthDisconnectMenuCanvas;
        allToggleableGroupsButMain[3] = tppHud;

        // Must come after the array is filled, because StopGame reaches ShowMainMenu, which walks
        // the array.
        StopGame();
    }
	
    // Update is called once per frame
    private void Update () {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            if (isStarted) {
                StopGame();
            }
            else {
                StartGame();
            }
        }

        if (Input.GetKeyDown(KeyCode.T)) {
            PlayMode.Instance.TogglePlayMode();
        }
    }

    public void StartGame() {
        isStarted = true;
        SetCanvasState(mainMenuCanvas, false);
        // Shown without becoming interactive, so the HUD keeps whatever raycast and interactable
        // flags it had; after StopGame, both are off.
        SetCanvasState(tppHud, true, false);
        cameraCursorLock.ForceCursorLock();
    }

    public void StopGame() {
        isStarted = false;
        ShowMainMenu();
        cameraCursorLock.ForceCursorUnlock();
    }

    public void ShowTwitchConnectionMenu(bool isConnectedToTwitch) {
        SetCanvasState(mainMenuCanvas, false);
        SetCanvasState(twitchConnectMenuCanvas, !isConnectedToTwitch);
        SetCanvasState(twitchAuthDisconnectMenuCanvas, isConnectedToTwitch);
    }
    
    public void HideTwitchConnectionMenu() {
        SetCanvasState(twitchConnectMenuCanvas, false);
        SetCanvasState(mainMenuCanvas, true);
    }

    public void ShowTwitchConnected() {
        SetCanvasState(twitchConnectedCanvas, true);
    }
    
    public void HideTwitchConnected() {
        SetCanvasState(twitchConnectedCanvas, false);
    }
    
    public void ShowTwitchConnectErrorMessage() {
        SetCanvasState(twitchConnectErrorMenuCanvas, true);
    }
    
    public void HideTwitchConnectErrorMessage() {
        SetCanvasState(twitchConnectErrorMenuCanvas, false);
    }

    public void Quit() {
        Application.Quit();
    }
    

    private void ToggleCanvas(CanvasGroup canvas) {
        // Only an alpha of exactly 0 counts as hidden; any other alpha, such as 0.5, gets hidden.
        if (canvas.alpha == 0) {
            SetCanvasState(canvas, true);
            return;
        }
        
        SetCanvasState(canvas, false);
        return;
        
    }

    private void SetCanvasState(CanvasGroup canvas, bool visible, bool interactable = true) {
        if (visible) {
            canvas.alpha = 1;
            // With interactable false, showing changes only alpha and leaves both flags as they
            // were.
            if (interactable) {
                canvas.blocksRaycasts = canvas.interactable = true;
            }
            return;
        }
        
        canvas.alpha = 0;
        canvas.blocksRaycasts = canvas.interactable = false;

    }


    public void ShowMainMenu() {
        // The main menu is shown last, after every group in the array is hidden.
        foreach (var canvasGroup in allToggleableGroupsButMain) {
            SetCanvasState(canvasGroup, false);
        }

        SetCanvasState(mainMenuCanvas, true);
    }

}
