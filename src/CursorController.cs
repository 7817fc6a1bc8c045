/*
 * Each frame decides whether the mouse cursor is locked and hidden or free and visible.
 * keepCursorUnlocked overrides everything; while spectating, the cursor is locked only as long as
 * the right mouse button is held; otherwise it is freed when the pause background is active, the
 * custom-battle start canvas exists, or the end-game panel reports the game finished, and locked
 * in every other case. Each branch checks lockState first and writes lockState and visible
 * together only on a change.
 */
using UnityEngine;

public class CursorController : MonoBehaviour
{
    PauseMenu pauseMenu;
    EndGamePanel endGamePanel;
    GameObject customBattleCanvas;
    [HideInInspector]
    public bool keepCursorUnlocked;

    void Start()
    {
        // Requires an object named PauseMenu in the scene; the end-game panel is optional and
        // looked up only when present.
        pauseMenu = GameObject.Find("PauseMenu").GetComponent<PauseMenu>();
        if (GameObject.Find("EndGamePanel") != null)
        {
            endGamePanel = GameObject.Find("EndGamePanel").GetComponent<EndGamePanel>();
        }
        // Only existence matters: while this object exists, the cursor stays free outside
        // spectating.
        customBattleCanvas = GameObject.Find("CustomBattleStartCanvas");
    }

    private void Update()
    {
        if (keepCursorUnlocked)
        {
            if (Cursor.lockState != CursorLockMode.None)
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
        }
        else
        {
            if (pauseMenu.isSpectating)
            {
                // Mouse1 is the right mouse button.
                if (Input.GetKey(KeyCode.Mouse1))
                {
                    if (Cursor.lockState != CursorLockMode.Locked)
                    {
                        Cursor.lockState = CursorLockMode.Locked;
                        Cursor.visible = false;
                    }
                }
                else
                {
                    if (Cursor.lockState != CursorLockMode.None)
                    {
                        Cursor.lockState = CursorLockMode.None;
                        Cursor.visible = true;
                    }
                }
            }
            else
            {

                bool gameNotFinished = false;
                // True when the panel is missing or the game is not finished; the cursor is freed
                // only when it is false.
                if (endGamePanel == null)
                {
                    gameNotFinished = true;
                }
                else
                {
                    if (!endGamePanel.isGameFinished)
                    {
                        gameNotFinished = true;
                    }
                }

                if (pauseMenu.backGroundPanel.gameObject.activeInHierarchy || customBattleCanvas != null || !gameNotFinished)
                {
                    if (Cursor.lockState != CursorLockMode.None)
                    {
                        Cursor.lockState = CursorLockMode.None;
                        Cursor.visible = true;
                    }
                }
                else
                {
                    if (Cursor.lockState != CursorLockMode.Locked)
                    {
                        Cursor.lockState = CursorLockMode.Locked;
                        Cursor.visible = false;
                    }
                }
            }
        }
    }


}
