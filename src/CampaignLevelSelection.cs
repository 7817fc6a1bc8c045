/*
 * Builds the campaign map state from the progress saved under the "CLI" key. Every level node is
 * sorted by levelIndex, then nodes before the saved value are unlocked, the node at it is current,
 * and the rest are locked, each with the matching material. After a level has been played, its
 * preview reopens on return, and LevelFinished raises the saved value from a finished scene's
 * name.
 */
using UnityEngine;
using System.Linq;

public class CampaignLevelSelection : MonoBehaviour {
    public CampaignLevelPreviewScreen previewScreen;

    public Material lockedMaterial;
    public Material unlockedMaterial;
    public Material currentMaterial;

    CampaignLevelNode[] levels;

    /// <summary>
    /// Static, so it keeps its value across scene loads; when the key is missing, only PlayerPrefs
    /// is set to 0 and this field keeps whatever it held.
    /// </summary>
    static int completedLevelIndex = 0;

    // Use this for initialization
    void Start() {
        if(!PlayerPrefs.HasKey("CLI")) {
            PlayerPrefs.SetInt("CLI", 0);
        }
        else {
            completedLevelIndex = PlayerPrefs.GetInt("CLI");
        }
        //Get all levels in their order.
        levels = FindObjectsOfType<CampaignLevelNode>().OrderBy(n => n.levelIndex).ToArray();
        

        for(int i = 0; i < levels.Length; i++) {
            // The test uses array position, not levelIndex. Example: with a saved value of 2,
            // nodes 0 and 1 get the unlocked material, node 2 the current one, and every node from
            // 3 on is locked.
            if (i < completedLevelIndex) {
                levels[i].transform.GetChild(0).GetComponent<SkinnedMeshRenderer>().sharedMaterial = unlockedMaterial;
                levels[i].locked = false;
            }
            else if(i == completedLevelIndex) {
                levels[i].transform.GetChild(0).GetComponent<SkinnedMeshRenderer>().sharedMaterial = currentMaterial;
                levels[i].locked = false;
            }
            else {
                levels[i].transform.GetChild(0).GetComponent<SkinnedMeshRenderer>().sharedMaterial = lockedMaterial;
                levels[i].locked = true;
            }
        }

        // -1 means no level was played; any other value reopens that level's preview on returning
        // to the map, unless it is past the last level.
        if (CampaignEndGamePanel.lastPlayedLevelIndex != -1 && CampaignEndGamePanel.lastPlayedLevelIndex < levels.Length) {
            Play(levels[CampaignEndGamePanel.lastPlayedLevelIndex]);
        }
    }

    public static void LevelFinished(string levelName) {
        int levelIndex = -1;
        // Reads the number after "CampaignLevel_"; for "CampaignLevel_3" levelIndex becomes 3,
        // which as a saved value makes array position 3, the next level, current. If parsing
        // fails, TryParse leaves levelIndex at 0, which never passes the check below.
        int.TryParse(levelName.Substring(levelName.IndexOf("CampaignLevel_") + "CampaignLevel_".Length), out levelIndex);

        // The saved value only ever rises, so replaying an earlier level never locks later ones.
        if(PlayerPrefs.GetInt("CLI") < levelIndex && levelIndex != -1) {
            PlayerPrefs.SetInt("CLI", levelIndex);
        }
    }

    public void Play(CampaignLevelNode node) {
        previewScreen.Draw(node);
    }
}
