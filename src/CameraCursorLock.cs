/*
 * Locks and hides the cursor for play, or frees and shows it for menus.
 */
using UnityEngine;

public class CameraCursorLock : MonoBehaviour {
    public void ForceCursorLock() {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }
    public void ForceCursorUnlock() {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
}
