/*
 * Shows the preview panel for one campaign level node. Draw turns every child on, fills the image
 * and texts from the node, and binds the play button to load that level's scene and hand its
 * weapon and shield prefabs over through static fields; Hide and Show switch the children off or
 * on, with the back button doing the opposite.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class CampaignLevelPreviewScreen : MonoBehaviour {
    public Image backgroundImage;
    public Text chapterText;
    public Text levelNameText;
    public Text levelDescriptionText;
    public Button playButton;
    public Button backToMenuButton;

    CampaignLevelNode currentNode;

    // Use this for initialization
    void Start() {

    }

    public void Hide() {
        for (int i = 0; i < gameObject.transform.childCount; i++) {
            gameObject.transform.GetChild(i).gameObject.SetActive(false);
        }
        // This runs after the loop, so the back button stays on even if it is one of the children
        // just deactivated.
        backToMenuButton.gameObject.SetActive(true);
    }

    public void Show()
    {
        for (int i = 0; i < gameObject.transform.childCount; i++) {
            gameObject.transform.GetChild(i).gameObject.SetActive(true);
        }
        backToMenuButton.gameObject.SetActive(false);
    }

    public void Draw(CampaignLevelNode node)
    {
        Show();
        this.backgroundImage.sprite = node.levelIcon;
        // Integer division gives a one-based chapter: if levelsPerChapter were 5, levelIndex 7
        // would show CHAPTER 2.
        this.chapterText.text = "CHAPTER " + (node.levelIndex / CampaignLevelNode.levelsPerChapter + 1);
        this.levelNameText.text = node.levelName.ToUpper();
        this.levelDescriptionText.text = node.levelDescription.ToUpper();

        // The previous node's listener is removed first, so one click plays only this node.
        playButton.onClick.RemoveAllListeners();
        playButton.onClick.AddListener(() => {
            // Scene names are one-based, so levelIndex 0 loads CampaignLevel_1.
            SceneManager.LoadScene("CampaignLevel_" + (node.levelIndex + 1));

            CampaignLevelData.weaponPrefab = node.weaponPrefab;
            CampaignLevelData.shieldPrefab = node.shieldPrefab;
        });
    }
}
