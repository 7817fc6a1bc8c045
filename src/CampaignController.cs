using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;

/// <summary>
/// This class controls the campaign gameplay.
/// </summary>
public class CampaignController : MonoBehaviour {
    /// <summary>
    /// The end game/menu panel.
    /// </summary>
    public CampaignEndGamePanel endGamePanel;
    /// <summary>
    /// The random environment generator.
    /// </summary>
    public RandomEnvironmentGenerator environmentGenerator;

    [Header("CampaignWall")]
    /// <summary>
    /// The wall that is separating the target destination from the starting location.
    /// </summary>
    public GameObject campaignWall;
    /// <summary>
    /// The 2 doors that are slidely open when the key is collected.
    /// </summary>
    public Animation door1Animation, door2Animation;
    /// <summary>
    /// True = the wall is opened.
    /// </summary>
    public bool opened;

    [Header("Level Settings")]
    /// <summary>
    /// The type of the campaign terrain.
    /// </summary>
    public CustomBattleData.CustomTerrainData.TerrainType terrainType;

    GameObject targetMarker, player;
    bool gameFinished;
    /// <summary>
    /// True = the scene is defined as the last level in the campaign.
    /// </summary>
    public bool lastLevel;

    void Start() {
        
        // The wall frame is loaded from Resources and lowered by 1 unit from its prefab height.
        GameObject campaignWallFrame = (GameObject)Instantiate(Resources.Load("Prefabs/CampaignWallFrame"));
        campaignWallFrame.transform.position = new Vector3(campaignWallFrame.transform.position.x, campaignWallFrame.transform.position.y - 1.0f, campaignWallFrame.transform.position.z);

        targetMarker = GameObject.Find("TargetMarker");
        player = FindObjectOfType<CharacterMovementController>().gameObject;

        // Each call gets a fresh random seed, so grass and stone layout differ on every run.
        environmentGenerator.createGrass(GameObject.Find("TerrainPlane"), new System.Random().Next(-100000, 100000), true, terrainType, 165, 50, 1000, new bool[] { true });
        environmentGenerator.createSmallStones(GameObject.Find("TerrainPlane"), new System.Random().Next(-100000, 100000), true, terrainType, 165, 50, 200, new bool[] { true });

        switch (terrainType) {
            case CustomBattleData.CustomTerrainData.TerrainType.Grassland: GameObject.Find("TerrainPlane").GetComponent<MeshRenderer>().sharedMaterial = environmentGenerator.grasslandTerrainMaterial; break;
            case CustomBattleData.CustomTerrainData.TerrainType.Desert: GameObject.Find("TerrainPlane").GetComponent<MeshRenderer>().sharedMaterial = environmentGenerator.desertTerrainMaterial; break;
            case CustomBattleData.CustomTerrainData.TerrainType.Snow: GameObject.Find("TerrainPlane").GetComponent<MeshRenderer>().sharedMaterial = environmentGenerator.snowTerrainMaterial; break;
            case CustomBattleData.CustomTerrainData.TerrainType.RedKingdom: GameObject.Find("TerrainPlane").GetComponent<MeshRenderer>().sharedMaterial = environmentGenerator.redKingdomTerrainMaterial; break;
        }

        //if the player travels through a campaign wall he has a shield and weapon
        if (CampaignLevelData.weaponPrefab != null) {
            GameObject weapon = Instantiate(CampaignLevelData.weaponPrefab);
            player.GetComponent<CharacterMovementController>().pickupWeapon(weapon.GetComponent<Weapon>());
        }
        if (CampaignLevelData.shieldPrefab != null) {
            // The existing shield is destroyed first so the player never holds two.
            if (player.GetComponentInChildren<Shield>() != null)
                Destroy(player.GetComponentInChildren<Shield>().gameObject);
            GameObject shield = Instantiate(CampaignLevelData.shieldPrefab);
            player.GetComponent<CharacterMovementController>().pickupShield(shield.GetComponent<Shield>());
        } else if (player.GetComponentInChildren<Shield>() != null)
            Destroy(player.GetComponentInChildren<Shield>().gameObject);

        // Units are gathered only after the manager starts, so the red unit query sees the spawned
        // units.
        FindObjectOfType<UnitManager>().StartWork();
        Unit[] redUnits = FindObjectsOfType<Unit>().Where(n => n.unitType == Unit.UnitType.Red).ToArray();

        //pick random unit to carry the key
        if (!lastLevel) {
            // The key goes only to ground infantry: siege units and anything above a height of 10
            // are left out, so the dropped key can be reached.
            Unit[] keyCandidates = redUnits.Where(n => !n.GetComponent<Catapult_AI>() && n.GetComponent<Ballista_AI>() == null && n.GetComponent<Hwacha_AI>() == null && n.transform.position.y < 10).ToArray();
            if (keyCandidates.Length > 0)
                keyCandidates[new System.Random().Next(0, keyCandidates.Length)].gameObject.AddComponent<KeyOwner>();
        }

        for (int i = 0; i < redUnits.Length; i++) {
            // Doubled follow distance makes red units react from farther away in campaign levels.
            redUnits[i].GetComponent<AI>().followDistance *= 2;
            //make the arrow targets stay on the same place when the targets run away
            redUnits[i].GetComponent<AI>().moveSlowlyTowardsFarTargets = false;

            //face the red units against the player
            //this style doesnt work for mounted units
            if(redUnits[i].GetComponent<Catapult_AI>() == null && redUnits[i].GetComponent<Ballista_AI>() == null && redUnits[i].GetComponent<Hwacha_AI>() == null && redUnits[i].GetComponent<Horse_AI>() == null && redUnits[i].GetComponent<Elephant_AI>() == null) {
                // Turns foot units 180 degrees to face the player; siege and mounted units are
                // left as they are.
                redUnits[i].transform.Rotate(0, 180, 0);
            }
        }
    }

    void Update() {
        if (!gameFinished) {
            //player died
            if (player == null || player.GetComponent<CharacterMovementController>() == null) {
                endGamePanel.endGame(EndGamePanel.deathMessages[new System.Random().Next(0, EndGamePanel.deathMessages.Length)], endGamePanel.redWinColor);
                endGamePanel.nextLevelButton.interactable = false;
                gameFinished = true;
                return;
            }

            //if the player reaches the target, he won the level!
            if ((Vector3.Distance(player.transform.position, targetMarker.transform.position) < 2.75f)) {
                endGamePanel.endGame("You won", endGamePanel.goodColor);

                //unlock next level
                CampaignLevelSelection.LevelFinished(SceneManager.GetActiveScene().name);

                gameFinished = true;
                return;
            }

            //open the wall if the player has collected the key
            if (player.GetComponent<KeyOwner>() != null) {
                if (!lastLevel) {
                    // The doors open once, when a key holder comes within 7.5 units; opened blocks
                    // replaying the animations.
                    if ((Vector3.Distance(player.transform.position, campaignWall.transform.position) < 7.5f) && !opened) {
                        opened = true;
                        door1Animation.Play();
                        door2Animation.Play();
                    }
                }
            }
        }
    }
}
