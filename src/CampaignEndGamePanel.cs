using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// This class extends the basic end game panel
/// to enable playing a ofllowing level and
/// makes the menu button working from background.
/// </summary>
public class CampaignEndGamePanel : EndGamePanel {
    /// <summary>
    /// The button to play the following level.
    /// </summary>
    public Button nextLevelButton;

    void Start() {
        nextLevelButton.onClick.AddListener(() => {
            //remember the current campaign level
            string currentSceneName = SceneManager.GetActiveScene().name;
            // Scene names are expected as prefix_number; the number after the first underscore is
            // parsed, and a missing or non-numeric part throws.
            int currentLevelIndex = System.Int32.Parse(currentSceneName.Substring(currentSceneName.IndexOf('_') + 1));

            lastPlayedLevelIndex = currentLevelIndex;
            SceneManager.LoadScene("CampaignLevelSelection");
        });

        //call the base.start and destroy the
        //scene load button script created in
        //the base.start method.
        //we need our own implementation to
        //revert the game from background.

        base.Start();
        // base.Start adds a SceneLoadButton to the first child of the pause menu; it is removed
        // here so that button reloads the current scene instead.
        Destroy(backgroundPauseMenu.transform.GetChild(0).GetComponent<SceneLoadButton>());
        backgroundPauseMenu.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(() => {
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        });
    }

    /// <summary>
    /// The index of the played campaign level.
    /// </summary>
    public static int lastPlayedLevelIndex = -1;
}
