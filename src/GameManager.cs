/*
 * Locks and hides the system cursor on every Update, so any unlock made elsewhere lasts at most
 * until the next frame.
 */
using UnityEngine;

public class GameManager : MonoBehaviour {
    void Start() {

    }

    // Update is called once per frame
    void Update() {
        showInGameCursor();
    }

    private void showInGameCursor() {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    private void showDefaultCursor() {
        Cursor.lockState = CursorLockMode.None; // Cursor visible
        Cursor.visible = true;
    }
}
