using UnityEngine;

/// <summary>
/// Represents a single campaign level node in the level selection scene.
/// </summary>
public class CampaignLevelNode : MonoBehaviour {
    /// <summary>
    /// Level index.
    /// </summary>
    public int levelIndex;
    /// <summary>
    /// Level name.
    /// </summary>
    public string levelName;
    /// <summary>
    /// Level description.
    /// </summary>
    [TextArea(10,10)]
    public string levelDescription;
    /// <summary>
    /// The icon of the level.
    /// </summary>
    public Sprite levelIcon;
    /// <summary>
    /// The weapon the player will obtain when he the level.
    /// </summary>
    public GameObject weaponPrefab;
    /// <summary>
    /// The shiled the player has to deflect attacks.
    /// </summary>
    public GameObject shieldPrefab;
    /// <summary>
    /// True: the node is visible but locked to press (Inactive).
    /// </summary>
    public bool locked;

    /// <summary>
    /// Creates the flag with its text.
    /// </summary>
    void Start() {
        // Shows the level number as one-based, e.g. index 0 reads "1".
        TextMesh tm = new GameObject("TM_" + levelIndex).AddComponent<TextMesh>();
        tm.transform.position = gameObject.transform.position;
        tm.text = (1 + levelIndex).ToString();
        tm.color = new Color32(70, 70, 70, 255);
        tm.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        tm.fontSize = 120;

        //make the flag wiggly
        gameObject.GetComponentInChildren<Cloth>().randomAcceleration = new Vector3
        (
         Random.Range(-1.9f, 1.9f),
         Random.Range(-1.9f, 1.9f),
         Random.Range(-1.9f, 1.9f)
        );
    }

    /// <summary>
    /// The amount of levels a chapter has to offer (in the campaign).
    /// </summary>
    public const int levelsPerChapter = 15;
}
