/*
 * Toggles a pause panel with Escape, stopping and resuming time through the scene's TimeController
 * unless spectating, and wires buttons to resume, reload the current scene, return to the main
 * menu or spectate. Spectating detaches the main camera, adds a fly camera, spawns a spectator
 * HUD, removes the object named HUD and, unless flags are passed, turns the player into a ragdoll.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PauseMenu : MonoBehaviour {

    /// <summary>
    /// The pause menu.
    /// </summary>
    public Image backGroundPanel;

    [Header("Buttons")]
    public Button continueButton;
    public Button spectateButton;
    public Button retryButton;
    public Button backToMenuButton;

    /// <summary>
    /// Reference to the timecontroller.
    /// </summary>
    TimeController tc;

    bool isSpectateMode;

    public bool isSpectating { get { return isSpectateMode; } }

    void Start()
    {
        backGroundPanel.gameObject.SetActive(false);
        // Found by object name, so the scene needs an object called TimeController carrying that
        // component.
        tc = GameObject.Find("TimeController").GetComponent<TimeController>();

        continueButton.onClick.AddListener(hidePauseMenu);
        if (spectateButton != null) {
            spectateButton.onClick.AddListener(() => SpectateButtonClicked());
        }
        retryButton.onClick.AddListener(() => {
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        });
        backToMenuButton.onClick.AddListener(() => {
            SceneManager.LoadScene("MainMenu");
        });
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!backGroundPanel.gameObject.activeInHierarchy)
            {
                showPauseMenu();
            }
            else if (backGroundPanel.gameObject.activeInHierarchy) {
                hidePauseMenu();
            }

        }
    }

    /// <summary>
    /// Shows the pause menu
    /// </summary>
    void showPauseMenu()
    {
        if (!backGroundPanel.gameObject.activeInHierarchy)
        {
            backGroundPanel.gameObject.SetActive(true);
            // While spectating the game keeps running, so the menu neither stops nor resumes time.
            if (!isSpectating) {
                tc.stopTime();
            }
        }
    }

    /// <summary>
    /// Hides the pause menu
    /// </summary>
    void hidePauseMenu()
    {
        if (backGroundPanel.gameObject.activeInHierarchy)
        {
            backGroundPanel.gameObject.SetActive(false);
            if (!isSpectating) {
                tc.continueTime();
            }
        }
    }

    public GameObject SpectateHUDPrefab;

    public void SpectateButtonClicked(params bool[] developerCommands) {

        // Only the first call does anything, since nothing in this class clears isSpectateMode.
        if (!isSpectateMode) {

            // Runs while isSpectateMode is still false, so time paused by the menu is resumed
            // before spectating starts.
            hidePauseMenu();

            //Detach camera from unit
            Camera.main.transform.SetParent(null);
            Camera.main.gameObject.AddComponent<FlyCamera>();

            //Make sure we have spectator object
            Instantiate(SpectateHUDPrefab);

            isSpectateMode = true;
            Destroy(GameObject.Find("HUD"));

            // The button passes no arguments, so a normal click takes this branch; passing any
            // flag keeps the player intact.
            if (developerCommands == null || developerCommands.Length == 0)
            {
                // If no CharacterMovementController exists, the lookup throws and the exception is
                // swallowed, leaving spectating active.
                try
                {
                    GameObject player = FindObjectOfType<CharacterMovementController>().gameObject;
                    Destroy(player.GetComponent<CharacterMovementController>());
                    Destroy(player.GetComponent<CharacterAnimationHelper>());
                    player.GetComponent<CharacterBodyParts>().createCompleteRagdoll();
                }
                catch
                {

                }
            }
        }


    }
}
