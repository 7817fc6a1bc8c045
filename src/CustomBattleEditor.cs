using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Start dereferences the inspector references below without null checks, so an unassigned one
/// throws inside Start and initialized stays false.
/// </summary>
public class CustomBattleEditor : MonoBehaviour {
    public Button loadButton;
    public Button saveButton;
    public Button saveAsButton;
    public Button playButton;
    public Button revertButton;
    public Button helpButton;
    public GameObject helpPanel;
    /// <summary>
    /// One browser serves both directions: Init(true) opens it for loading and Init(false) for
    /// saving. Its onFileOpen event is routed to doLoadCustomBattle and its onFileCreated event to
    /// doSaveCurrentGame.
    /// </summary>
    public UI_FileBrowser fileBrowser;
    public RandomEnvironmentGenerator environmentGenerator;
    public MessageSystem messageSystem;
    public EquipmentPanel equipmentPanel;
    public Button equipmentButton;

    [Header("Settings")]
    public Dropdown terrainTypeDropdown;
    public Toggle flatTerrainToggle;
    public Toggle grassToggle;
    public Toggle rocksToggle;
    public Toggle treesToggle;
    public Toggle weatherToggle;
    public Button newTerrainSeedButton;
    public Toggle spectateOnlyToggle;
    public Toggle teamkillEnabledToggle;
    /// <summary>
    /// Index 1 needs a target marker and a player, and does not allow spectate-only mode. Index 2
    /// needs a king. The play button, the placement buttons and this dropdown's own listener all
    /// compare the raw index.
    /// </summary>
    public Dropdown gamemodeDropdown;
    public Button placePlayerButton;
    public Button placeTargetObjectButton;
    public Button placeKingButton;

    [Header("Object Placement")]
    public ScrollRect objectsScrollView;
    public Material highlightedObjectMaterial;

    [Header("Troop Placement")]
    public GameObject enemyScrollView;
    public GameObject allyScrollView;
    /// <summary>
    /// The left position shows the enemy (red) palette and the right position shows the ally (blue)
    /// palette; see unitTypeSwitchChanged.
    /// </summary>
    public UI_Switch unitTypeSwitch;
    /// <summary>
    /// Truncated to int, this is the number of instances built for a troop preview. The Rectangle
    /// formation also derives its row width from it, and moving the slider rebuilds the current
    /// troop preview.
    /// </summary>
    public Slider troopAmountSlider;
    /// <summary>
    /// Extra spacing added on top of the base step of 1 unit between formation members, and on top
    /// of the base 2 units between rows and rings.
    /// </summary>
    public Slider troopDistanceSlider;

    [Header("Runtime")]
    public GameObject playerPrefab;
    /// <summary>
    /// At most one player instance exists at a time. placePlayerButton destroys the previous one,
    /// and the spectate-only toggle removes it.
    /// </summary>
    [SerializeField]
    GameObject player;
    /// <summary>
    /// The siege weapon the player is seated on when siege equipment is chosen. Update destroys it
    /// as soon as the player is gone, so it never outlives the player.
    /// </summary>
    [SerializeField]
    GameObject sWeapon;
    public GameObject targetMarkerPrefab;
    /// <summary>
    /// The single target marker, tagged with id -1. The gamemode dropdown destroys it whenever the
    /// mode is not 1.
    /// </summary>
    [SerializeField]
    GameObject targetMarker;
    public GameObject kingPrefab;
    /// <summary>
    /// The single king, tagged with id -4. Unlike the marker, it is not removed when the gamemode
    /// changes.
    /// </summary>
    [SerializeField]
    GameObject king;
    /// <summary>
    /// Empty until a save or load succeeds. While it is empty, the Save button behaves like Save As
    /// and opens the file browser.
    /// </summary>
    string currentSavePath;
    /// <summary>
    /// The root returned by the environment generator. It is destroyed before each rebuild so that
    /// only one environment exists.
    /// </summary>
    GameObject currentTerrain;
    /// <summary>
    /// Drawn from System.Random.Next(-100000, 100000), so it lies in [-100000, 99999]. It is
    /// written into the terrain data and replaced when a file is loaded.
    /// </summary>
    int currentSeed;

    Vector2 startSelection;
    Vector2 endSelection;
    /// <summary>
    /// The drag box in screen pixels. Update treats a zero min as meaning that no drag is in
    /// progress, and selectUnits resets both corners to zero when it finishes.
    /// </summary>
    Rect selectionRect;
    [Header("Troop Selection")]
    public RectTransform selectionImageRect;
    /// <summary>
    /// The current selection. It can hold units and custom objects, and entries may already be
    /// destroyed, which is why its readers skip nulls.
    /// </summary>
    [HideInInspector]
    public GameObject[] selectedUnits;
    /// <summary>
    /// One row for each group of renderers that was highlighted (unit body, rider, crew, or custom
    /// object mesh), and one column for each renderer in that group, holding the material it had
    /// before highlighting.
    /// </summary>
    Material[,] selectedUnitsOriginalMaterials;
    [HideInInspector]
    public List<GameObject> unitRangeCircles;
    public GameObject unitRangeCircle;
    public Material blueUnitRangeCircle;
    public Material redUnitRangeCircle;
    public Material highlightedRedMaterial;
    public Material highlightedBlueMaterial;
    public Material defaultEnemyMaterial;
    public Material defaultAlliedMaterial;

    [Header("Unit Behaviour")]
    public UnitBehaviourPanel unitBehaviourPanel;

    [Header("BackToMenu")]
    public GameObject backToMenuPanel;

    [Header("MovementTools")]
    public GameObject moveGizmosPrefab;
    GameObject moveGizmos;

    [Header("LoadingScreen")]
    public GameObject loadingScreenPanel;
    public Image loadingScreenProgressbar;

    [Header("UnitScene")]
    public Text blueUnitsText;
    public Text redUnitsText;

    [Header("SelectionPanel")]
    public GameObject selectionPanel;
    public Button deleteUnitsButton;
    public Button swapFactionButton;
    public Button rotate90DegreesButton;
    public Button rotate45DegreesButton;
    /// <summary>
    /// Update only acts on the preview when this is Place, and placeTroopSelectionChanged sets it
    /// to Place. Its default is also Place, the first enum value.
    /// </summary>
    CustomBattleEditorTool selectedTool;
    /// <summary>
    /// Defaults to Rectangle, the first enum value. setPreviewPosition switches on it only when the
    /// preview has more than one instance.
    /// </summary>
    PlacementShape selectedPlacementShape;
    /// <summary>
    /// The prefab that preparePreview clones. While it is null, preparePreview returns without
    /// building anything.
    /// </summary>
    GameObject currentPlacementPrefab;
    /// <summary>
    /// The id of the current preview. -1, -2 and -4 are the target marker, player and king buttons;
    /// -3 is also built as a single object. Ids of 100000 and above are placed as one object, and
    /// any other id becomes a troop formation whose preview is rebuilt after every click.
    /// </summary>
    int currentId;
    /// <summary>
    /// Selects the formation axes. When true, rows run along the first preview's forward vector and
    /// rows are offset along its right vector; when false, the two are swapped.
    /// </summary>
    bool placeForwardDirection;
    /// <summary>
    /// Null when nothing is being placed. The selection, Delete and menu handling in Update runs
    /// only while it is null, so placing and selecting never happen at the same time.
    /// </summary>
    GameObject[] preview;
    public enum CustomBattleEditorTool { Place, Remove, Move, Rotate }
    public enum PlacementShape { Rectangle, Circle, Triangle, VShape, Line, GapLine, HalfCircle }
    /// <summary>
    /// Added to a catapult's y position after each snap to the terrain, in the preview, in
    /// placement, in terrain replacement and in player seating.
    /// </summary>
    private const float catapultCorrectionHeight = 0.75f;
    /// <summary>
    /// Used as a stack: records are appended at the end and revertStep pops from the end, so the
    /// last action is undone first.
    /// </summary>
    private List<TroopPlacementUndoData> undoData = new List<TroopPlacementUndoData>();

    /// <summary>
    /// Set as the last statement of Start, so it stays false if any earlier setup step throws.
    /// </summary>
    [HideInInspector]
    public bool initialized;

    /// <summary>
    /// Loaded in Start. The swap-faction button reads its red and blue lists to find counterparts.
    /// </summary>
    [HideInInspector]
    public EnemyDatabase database;
    /// <summary>
    /// Non-null once play has been pressed. From then on, Update shows the loading panel every
    /// frame and mirrors the operation's progress.
    /// </summary>
    private AsyncOperation asyncLoadOperation;

    /// <summary>
    /// Order matters here. The palette images are registered while both scroll views are active,
    /// the terrain exists before the palettes are filled, and initialized is set only after every
    /// listener is attached.
    /// </summary>
    private void Start() {

        // Save reuses the last path. Without one, it opens the browser in save mode, and the
        // browser's onFileCreated event later calls doSaveCurrentGame with the chosen path.
        saveButton.onClick.AddListener(() => {
            if(string.IsNullOrEmpty(currentSavePath)) {
                saveCurrentGame();
            } else {
                doSaveCurrentGame(currentSavePath);
            }
        });

        saveAsButton.onClick.AddListener(saveCurrentGame);

        loadButton.onClick.AddListener(loadCustomBattle);

        // The event fields may be null when they were not serialized, so they are created first to
        // keep AddListener from throwing.
        if(fileBrowser.onFileOpen == null) {
            fileBrowser.onFileOpen = new UI_FileBrowser.StringEvent();
        }
        fileBrowser.onFileOpen.AddListener(doLoadCustomBattle);

        if(fileBrowser.onFileCreated == null) {
            fileBrowser.onFileCreated = new UI_FileBrowser.StringEvent();
        }
        fileBrowser.onFileCreated.AddListener(doSaveCurrentGame);

        fileBrowser.gameObject.SetActive(false);

        // While a preview is active, a click on play only cancels it. Preview instances already
        // carry CustomBattleEditorUnit, so they would otherwise be gathered by
        // getCurrentBattleData and start the battle.
        playButton.onClick.AddListener(() => {
            if(preview != null) {
                if(preview.Length > 0) {
                    destroyPreview();
                    return;
                }
            }
            // Mode 1 needs a target marker and a controllable player; all three checks must pass
            // before the scene can load.
            if(gamemodeDropdown.value == 1) {
                if(targetMarker == null) {
                    messageSystem.showMessage("You have to place a target object in settings flyout to play this gamemode", 3f);
                    return;
                }
                if(spectateOnlyToggle.isOn) {
                    messageSystem.showMessage("You cannot play this gamemode in spectate only mode", 3f);
                    return;
                }
                if(player == null) {
                    messageSystem.showMessage("You have to place a player to play this gamemode", 3f);
                    return;
                }
            }
            if(gamemodeDropdown.value == 2) {
                if(king == null) {
                    messageSystem.showMessage("You have to place a king in settings flyout to play this gamemode", 3f);
                    return;
                }
            }
            // The current layout, the id-to-prefab map and the special prefabs are handed to
            // CustomBattleEditorRuntimeData, which carries them into the runtime scene.
            CustomBattleEditorRuntimeData.prepareBattleData(getCurrentBattleData(currentSavePath), getTroopDictionary(),
                playerPrefab, targetMarkerPrefab, null, kingPrefab);
            // With allowSceneActivation left true, the scene activates as soon as loading
            // finishes. Until then, Update fills the progress bar from this operation.
            asyncLoadOperation = SceneManager.LoadSceneAsync("CustomBattleRuntime");
            asyncLoadOperation.allowSceneActivation = true;
        });

        helpButton.onClick.AddListener(() => { helpPanel.SetActive(!helpPanel.activeInHierarchy); });
        helpPanel.SetActive(false);

        revertButton.onClick.AddListener(revertStep);

        equipmentButton.onClick.AddListener(() => { equipmentPanel.gameObject.SetActive(true); });
        equipmentPanel.gameObject.SetActive(false);

        // Each terrain control rebuilds the whole environment immediately, with the current seed
        // and without the replaceUnits flag, so placed troops keep their y positions.
        terrainTypeDropdown.onValueChanged.AddListener((int a) => {
            requestTerrainRebuild();
        });
        flatTerrainToggle.onValueChanged.AddListener((bool a) => {
            requestTerrainRebuild();
        });
        grassToggle.onValueChanged.AddListener((bool a) => {
            requestTerrainRebuild();
        });
        rocksToggle.onValueChanged.AddListener((bool a) => {
            requestTerrainRebuild();
        });
        treesToggle.onValueChanged.AddListener((bool a) => {
            requestTerrainRebuild();
        });
        weatherToggle.onValueChanged.AddListener((bool a) => {
            requestTerrainRebuild();
        });
        newTerrainSeedButton.onClick.AddListener(() => {
            // A fresh seed is drawn from the same range used at start-up, and the environment is
            // rebuilt from it.
            currentSeed = new System.Random().Next(-100000, 100000);
            requestTerrainRebuild();
        });

        // FindObjectsOfType skips inactive objects, so both palettes are switched on long enough
        // for their images to be found. The ally view is then hidden again, leaving the enemy
        // palette visible first.
        enemyScrollView.SetActive(true);
        allyScrollView.SetActive(true);
        foreach(var troopImage in FindObjectsOfType<TroopSelectionImage>()) {
            troopImage.onClick.AddListener(placeTroopSelectionChanged);
        }
        allyScrollView.SetActive(false);
        unitTypeSwitch.onValueChanged.AddListener(unitTypeSwitchChanged);

        // Rebuilds a troop preview at the new count while keeping the first instance's rotation.
        troopAmountSlider.onValueChanged.AddListener((float a) => {
            if(preview != null) {
                // The player, king and target marker are the preview itself, so they are not rebuilt.
                if(preview.Length > 0 && preview[0] != player && preview[0] != king && preview[0] != targetMarker) {
                    preparePreview(currentId, preview[0].transform.rotation.eulerAngles);
                }
            }
        });

        foreach(var shapeSprite in FindObjectsOfType<PlacementShapeSprite>()) {
            shapeSprite.onClick.AddListener(placementShapeChanged);
        }

        // The target object is allowed only in mode 1. The old marker is destroyed, and the new
        // preview instance becomes the marker, so the marker follows the cursor until clicked.
        // Placement does not re-arm for id -1.
        placeTargetObjectButton.onClick.AddListener(() => {
            if(gamemodeDropdown.value != 1) {
                messageSystem.showMessage("You cannot place a target object in this gamemode!", 3f);
                return;
            }
            if(targetMarker != null) {
                Destroy(targetMarker);
            }
            currentPlacementPrefab = targetMarkerPrefab;
            preparePreview(-1);

            targetMarker = preview[0];
        });
        // Blocked in spectate-only mode. The player preview gets id -2, and preparePreviewObject
        // later schedules the equipment panel to re-apply the player's gear.
        placePlayerButton.onClick.AddListener(() => {

            if(spectateOnlyToggle.isOn) {
                messageSystem.showMessage("You cannot place a playable unit in spectate only mode!", 3f);
                return;
            }

            if(player != null) {
                Destroy(player);
            }
            currentPlacementPrefab = playerPrefab;
            preparePreview(-2);

            player = preview[0];
        });

        // Outside mode 2 this only warns; placement goes ahead anyway with id -4.
        placeKingButton.onClick.AddListener(() => {

            if(gamemodeDropdown.value != 2) {
                messageSystem.showMessage("Warning! You are trying to spectate a siege battle. This is possible but not recommended", 3f);
            }

            if(king != null) {
                Destroy(king);
            }
            currentPlacementPrefab = kingPrefab;
            preparePreview(-4);

            king = preview[0];
        });

        // Switching spectate-only on removes the player at once, which also makes Update destroy
        // any siege weapon the player used.
        spectateOnlyToggle.onValueChanged.AddListener((bool a) => {
            if(spectateOnlyToggle.isOn) {
                if(player != null) {
                    Destroy(player);
                    messageSystem.showMessage("Destroyed playable unit because it's not allowed in spectate only mode", 3f);
                }
            }
        });

        // Leaving mode 1 removes the target marker. The king and the player are left untouched.
        gamemodeDropdown.onValueChanged.AddListener((int a) => {
            if(gamemodeDropdown.value != 1) {
                if(targetMarker != null) {
                    Destroy(targetMarker);
                    messageSystem.showMessage("Destroyed the target marker beccause it's not allowed in this gamemode", 3f);
                }
            }
        });

        selectionImageRect.gameObject.SetActive(false);

        backToMenuPanel.SetActive(false);

        // The first environment is generated with a random seed before the palettes are filled.
        currentSeed = new System.Random().Next(-100000, 100000);
        requestTerrainRebuild();

        // Builds the statistics part of a palette tooltip from the prefab's components. Each block
        // appears only if its component exists, so one prefab can produce several Damage lines.
        // For example, a prefab with a HealthComponent of maxHealth 100 and a child Weapon of
        // damage 20 yields the separator line, then "Health: 100" and "Damage: 20" in bold rich
        // text, with the trailing newline trimmed.
        System.Func<GameObject, string> toolTipBuilder = (GameObject prefab) => {
            string text = "\n----------------------------------\n";
            if(prefab.GetComponent<HealthComponent>() != null)
                text += "<b>Health: </b>" + prefab.GetComponent<HealthComponent>().maxHealth + "\n";
            if(prefab.GetComponent<AI>() != null) {
                text += "<b>Follow distance: </b>" + prefab.GetComponent<AI>().followDistance + "\n";
                text += "<b>Min attack distance: </b>" + prefab.GetComponent<AI>().minAttackDistance + "\n";
                text += "<b>Attack distance: </b>" + prefab.GetComponent<AI>().attackDistance + "\n";
            }
            if(prefab.GetComponent<Horse_AI>() != null && prefab.GetComponent<Horse_AI>().riderPrefab.GetComponentInChildren<Weapon>() != null)
                text += "<b>Damage: </b>" + prefab.GetComponent<Horse_AI>().riderPrefab.GetComponentInChildren<Weapon>().damage + "\n";
            if(prefab.GetComponent<Elephant_AI>() != null) {
                // The elephant damage line is a fixed literal, not a value read from the prefab.
                text += "<b>Elephant damage: </b>" + 100 + "\n";
                // A ranged elephant rider shows its projectile damage doubled. A spear-throwing
                // rider shows a fixed literal, and any other rider shows 0.
                if(prefab.GetComponent<Elephant_AI>().riderPrefab.GetComponent<Distance_ElephantRider_AI>() != null)
                    text += "<b>Rider damage: </b>" + prefab.GetComponent<Elephant_AI>().riderPrefab.GetComponentInChildren<DistanceWeapon>().bulletPrefab.GetComponent<Projectile>().damage * 2 + "\n";
                else if(prefab.GetComponent<Elephant_AI>().riderPrefab.GetComponent<SpearThrower_ElephantRider_AI>() != null)
                    text += "<b>Rider damage: </b>" + 100 + "\n";
                else
                    text += "<b>Rider damage: </b>" + 0 + "\n";
            }
            if(prefab.GetComponentInChildren<Weapon>() != null) {
                // This is an exact type test. Only a DistanceWeapon itself reports its
                // projectile's damage; any subclass of it takes the else branch and reports
                // Weapon.damage.
                if(prefab.GetComponentInChildren<Weapon>().GetType() == typeof(DistanceWeapon))
                    text += "<b>Damage: </b>" + prefab.GetComponentInChildren<DistanceWeapon>().bulletPrefab.GetComponent<Projectile>().damage + "\n";
                else
                    text += "<b>Damage: </b>" + prefab.GetComponentInChildren<Weapon>().damage + "\n";
            }
            if(prefab.GetComponent<Distance_AI>() != null)
                text += "<b>Fire rate: </b>" + prefab.GetComponent<Distance_AI>().attackInterval + "s\n";
            if(prefab.GetComponent<Ballista_AI>() != null) {
                text += "<b>Damage: </b>" + prefab.GetComponent<Ballista_AI>().arrowPrefab.GetComponent<CatapultProjectile>().hitDamage + "\n";
                text += "<b>Fire rate: </b>" + prefab.GetComponent<Ballista_AI>().attackInterval + "s\n";
            }
            if(prefab.GetComponent<Catapult_AI>() != null) {
                text += "<b>Damage: </b>" + prefab.GetComponent<Catapult_AI>().stonePrefabs[0].GetComponent<CatapultProjectile>().hitDamage + "\n";
                text += "<b>Fire rate: </b>" + prefab.GetComponent<Catapult_AI>().attackInterval + "s\n";
            }
            if(prefab.GetComponent<Hwacha_AI>() != null) {
                // Shows the damage of each arrow times the number of spawn points. For example,
                // damage 10 with 8 spawn points reads "10x8".
                text += "<b>Damage: </b>" + prefab.GetComponent<Hwacha_AI>().arrowPrefab.GetComponent<Projectile>().damage + "x" + prefab.GetComponent<Hwacha_AI>().arrowSpawnPos.Length + "\n";
                text += "<b>Fire rate: </b>" + prefab.GetComponent<Hwacha_AI>().attackInterval + "s\n";
            }
            return text.TrimEnd();
        };

        // Italicises the first line of a database description and joins all lines again with
        // AppendLine. For example, "Archer\nLong range" becomes "<i>Archer</i>", a newline, then
        // "Long range", with trailing whitespace trimmed.
        System.Func<string, string> descriptionParser = (string description) => {
            string[] split = description.Split('\n');
            split[0] = "<i>" + split[0] + "</i>";
            StringBuilder sb = new StringBuilder();
            for(int i = 0; i < split.Length; i++) {
                sb.AppendLine(split[i]);
            }
            return sb.ToString().TrimEnd();
        };

        // Palette slots are filled in order from the database. Slots beyond the unit count are
        // hidden, and each slot image must carry both TroopSelectionImage and TextTooltip. This
        // loop enumerates only active images, while the ally loop below also includes inactive
        // ones.
        database = Resources.Load<EnemyDatabase>("CustomAssets/EnemyDatabase");
        EnemyDatabase.EnemyDatabaseEnemy[] redUnits = database.getRedUnits();
        EnemyDatabase.EnemyDatabaseEnemy[] blueUnits = database.getBlueUnits();
        int slot = 0;
        foreach(var img in enemyScrollView.GetComponent<ScrollRect>().content.GetComponentsInChildren<Image>()) {
            if(slot < redUnits.Length) {
                img.gameObject.SetActive(true);
                img.sprite = redUnits[slot].icon;
                img.GetComponent<TroopSelectionImage>().prefab = redUnits[slot].prefab;
                img.GetComponent<TroopSelectionImage>().troopId = redUnits[slot].id;
                img.GetComponent<TroopSelectionImage>().placeForwardDirection = redUnits[slot].placeForwardDirection;
                img.GetComponent<TextTooltip>().text = descriptionParser(redUnits[slot].description);
                img.GetComponent<TextTooltip>().text += toolTipBuilder(redUnits[slot].prefab);
            } else {
                img.gameObject.SetActive(false);
            }
            slot++;
        }
        slot = 0;
        foreach(var img in allyScrollView.GetComponent<ScrollRect>().content.GetComponentsInChildren<Image>(true)) {
            if(slot < blueUnits.Length) {
                img.gameObject.SetActive(true);
                img.sprite = blueUnits[slot].icon;
                img.GetComponent<TroopSelectionImage>().prefab = blueUnits[slot].prefab;
                img.GetComponent<TroopSelectionImage>().troopId = blueUnits[slot].id;
                img.GetComponent<TroopSelectionImage>().placeForwardDirection = blueUnits[slot].placeForwardDirection;
                img.GetComponent<TextTooltip>().text = descriptionParser(blueUnits[slot].description);
                img.GetComponent<TextTooltip>().text += toolTipBuilder(blueUnits[slot].prefab);
            } else {
                img.gameObject.SetActive(false);
            }
            slot++;
        }

        slot = 0;
        // Object slots are hidden first and shown again only when the database has an entry for
        // them. The click listener is attached only to filled slots.
        ObjectDatabase objectDatabase = Resources.Load<ObjectDatabase>("CustomAssets/ObjectDatabase");
        foreach(ObjectSelectionImage objSelectionImage in objectsScrollView.content.GetComponentsInChildren<ObjectSelectionImage>()) {
            objSelectionImage.gameObject.SetActive(false);
            if(slot < objectDatabase.objects.Length) {
                objSelectionImage.GetComponent<Image>().sprite = objectDatabase.objects[slot].icon;
                objSelectionImage.prefab = objectDatabase.objects[slot].prefab;
                objSelectionImage.objectId = objectDatabase.objects[slot].id;
                objSelectionImage.GetComponent<TextTooltip>().text = objectDatabase.objects[slot].description;
                objSelectionImage.gameObject.SetActive(true);

                objSelectionImage.onClick.AddListener(placeObjectSelectionChanged);
            }
            slot++;
        }

        // Re-equips the player whenever the equipment panel changes. All weapons, shields and
        // armour are stripped first; the siege weapon is removed after its position is remembered;
        // then the chosen items are attached again. With no player placed, nothing happens.
        equipmentPanel.OnValueChanged += () => {
            if(player != null) {
                foreach(var weapon in player.GetComponentsInChildren<Weapon>()) {
                    Destroy(weapon.gameObject);
                }
                foreach(var shield in player.GetComponentsInChildren<Shield>()) {
                    Destroy(shield.gameObject);
                }
                foreach(var armor in player.GetComponentsInChildren<Armor>()) {
                    Destroy(armor.gameObject);
                }

                // Vector3.zero marks the case of no previous siege weapon. Otherwise the player is
                // moved back to the spot where that weapon stood.
                Vector3 lastPos = Vector3.zero;
                if(sWeapon != null) {
                    lastPos = sWeapon.transform.position;
                    Destroy(sWeapon);
                }

                // A hand weapon is parented to the child transform named "RightHand_end" and given
                // the weapon's own hold position and rotation. It is then reported to the
                // animation helper and flagged as deactivated.
                if(equipmentPanel.currentWeaponType != WeaponDatabase.Weapon.WType.Siege) {
                    if(lastPos != Vector3.zero) {
                        player.transform.position = lastPos;
                    }

                    if(equipmentPanel.selectedWeaponPrefab != null) {
                        var weapon = Instantiate(equipmentPanel.selectedWeaponPrefab);
                        Transform rightHand =
                        player.transform.GetComponentsInChildren<Transform>().FirstOrDefault(n => n.name == "RightHand_end");

                        weapon.transform.SetParent(rightHand);
                        weapon.transform.localScale = new Vector3(1, 1, 1);
                        weapon.transform.localPosition = weapon.GetComponent<Weapon>().defaultHoldPosition;
                        weapon.transform.localRotation = Quaternion.Euler(weapon.GetComponent<Weapon>().defaultHoldRotation);
                        player.GetComponent<CharacterAnimationHelper>().WeaponChanged(weapon.GetComponent<Weapon>());
                        weapon.GetComponent<Weapon>().deactivated = true;
                    }

                    // A shield is parented to the child transform named "LeftHand_end", using the
                    // shield's hold offsets in the same way.
                    if(equipmentPanel.selectedShieldPrefab != null) {
                        var shield = Instantiate(equipmentPanel.selectedShieldPrefab);
                        Transform leftHand =
                        player.transform.GetComponentsInChildren<Transform>().FirstOrDefault(n => n.name == "LeftHand_end");

                        shield.transform.SetParent(leftHand);
                        shield.transform.localScale = new Vector3(1, 1, 1);
                        shield.transform.localPosition = shield.GetComponent<Shield>().defaultHoldPosition;
                        shield.transform.localRotation = Quaternion.Euler(shield.GetComponent<Shield>().defaultHoldRotation);
                    }
                } else {
                    if(lastPos != Vector3.zero) {
                        player.transform.position = lastPos;
                    }
                    // Each siege type is flagged with dontSpawnUnit and placed at the remembered
                    // spot, or else at the player. It is turned by a per-type offset from the
                    // player's yaw, and the player is seated by parenting to unitTargetPos with a
                    // zeroed local position.
                    if(equipmentPanel.selectedWeaponPrefab != null) {
                        var siegeWeapon = Instantiate(equipmentPanel.selectedWeaponPrefab);
                        if(siegeWeapon.GetComponent<Ballista_AI>() != null) {
                            siegeWeapon.GetComponent<Ballista_AI>().dontSpawnUnit = true;
                            if(lastPos == Vector3.zero) {
                                siegeWeapon.transform.position = player.transform.position;
                            } else {
                                siegeWeapon.transform.position = lastPos;
                            }
                            siegeWeapon.transform.rotation = Quaternion.Euler(0, player.transform.rotation.eulerAngles.y + 90, 0);
                            player.transform.SetParent(siegeWeapon.GetComponent<Ballista_AI>().unitTargetPos.transform);
                            player.transform.localPosition = Vector3.zero;
                            player.transform.localRotation = Quaternion.Euler(0, 0, 0);
                        }
                        if(siegeWeapon.GetComponent<Catapult_AI>() != null) {
                            siegeWeapon.GetComponent<Catapult_AI>().dontSpawnUnit = true;
                            if(lastPos == Vector3.zero) {
                                siegeWeapon.transform.position = player.transform.position;
                            } else {
                                siegeWeapon.transform.position = lastPos;
                            }
                            siegeWeapon.transform.rotation = Quaternion.Euler(0, player.transform.rotation.eulerAngles.y - 105.64f, 0);
                            player.transform.SetParent(siegeWeapon.GetComponent<Catapult_AI>().unitTargetPos.transform);
                            player.transform.localPosition = Vector3.zero;
                            player.transform.localRotation = siegeWeapon.GetComponent<Catapult_AI>().unitTargetPos.transform.localRotation;
                            player.transform.Rotate(0, -210, 0);
                        }
                        if(siegeWeapon.GetComponent<Hwacha_AI>() != null) {
                            siegeWeapon.GetComponent<Hwacha_AI>().dontSpawnUnit = true;
                            if(lastPos == Vector3.zero) {
                                siegeWeapon.transform.position = player.transform.position;
                            } else {
                                siegeWeapon.transform.position = lastPos;
                            }
                            siegeWeapon.transform.rotation = Quaternion.Euler(0, player.transform.rotation.eulerAngles.y - 90, 0);
                            player.transform.SetParent(siegeWeapon.GetComponent<Hwacha_AI>().unitTargetPos.transform);
                            player.transform.localPosition = Vector3.zero;
                            player.transform.localRotation = Quaternion.Euler(0, 0, 0);
                        }
                        // Remembered so that the next equipment change, Update's drag handling and
                        // the rotate hotkeys can find it.
                        sWeapon = siegeWeapon;

                        // Detaching keeps the seated world pose, and the player is then dropped
                        // onto the terrain below that point.
                        player.transform.SetParent(null);
                        player.transform.position = placeOnTerrain(player);
                        // The catapult is raised by the correction height now, and again after
                        // 0.05 s through Invoke. Invoke finds setPlayerCatapultHeight by its name
                        // string, so renaming that method breaks this call.
                        if(siegeWeapon.GetComponent<Catapult_AI>() != null) {
                            var position = placeOnTerrain(siegeWeapon);
                            position.y += catapultCorrectionHeight;
                            siegeWeapon.transform.position = position;
                            Invoke("setPlayerCatapultHeight", 0.05f);
                        } else {
                            siegeWeapon.transform.position = placeOnTerrain(siegeWeapon);
                        }
                    }

                }




                // The armour database is read by fixed index: 0 helmet, 1 chest plate, 2 heavy
                // chest plate, 3 and 4 right and left arm, 5 and 6 right and left leg. Its entries
                // must stay in that order.
                GameObject[] armors = Resources.Load<GameObjectDatabase>("CustomAssets/ArmorDatabase").objects;
                if(equipmentPanel.useHelmet) {
                    GameObject helmet = Instantiate(armors[0]);
                    helmet.transform.SetParent(player.GetComponent<CharacterArmorBones>().head_end.transform);
                    helmet.transform.localPosition = helmet.GetComponent<Armor>().defaultPosition;
                    helmet.transform.localRotation = Quaternion.Euler(helmet.GetComponent<Armor>().defaultRotation);
                    helmet.transform.localScale = new Vector3(1, 1, 1);
                }

                if(equipmentPanel.useChestPlate) {
                    GameObject chestPlate = Instantiate(armors[1]);
                    chestPlate.transform.SetParent(player.GetComponent<CharacterArmorBones>().middle.transform);
                    chestPlate.transform.localPosition = chestPlate.GetComponent<Armor>().defaultPosition;
                    chestPlate.transform.localRotation = Quaternion.Euler(chestPlate.GetComponent<Armor>().defaultRotation);
                    chestPlate.transform.localScale = new Vector3(1, 1, 1);
                }
                if(equipmentPanel.useHeavyChestPlate) {
                    GameObject chestPlate = Instantiate(armors[2]);
                    chestPlate.transform.SetParent(player.GetComponent<CharacterArmorBones>().middle.transform);
                    chestPlate.transform.localPosition = chestPlate.GetComponent<Armor>().defaultPosition;
                    chestPlate.transform.localRotation = Quaternion.Euler(chestPlate.GetComponent<Armor>().defaultRotation);
                    chestPlate.transform.localScale = new Vector3(1, 1, 1);
                }

                if(equipmentPanel.useArmPlate) {
                    GameObject armPlate = Instantiate(armors[3]);
                    armPlate.transform.SetParent(player.GetComponent<CharacterArmorBones>().rightArm.transform);
                    armPlate.transform.localPosition = armPlate.GetComponent<Armor>().defaultPosition;
                    armPlate.transform.localRotation = Quaternion.Euler(armPlate.GetComponent<Armor>().defaultRotation);
                    armPlate.transform.localScale = new Vector3(1, 1, 1);
                    armPlate = Instantiate(armors[4]);
                    armPlate.transform.SetParent(player.GetComponent<CharacterArmorBones>().leftArm.transform);
                    armPlate.transform.localPosition = armPlate.GetComponent<Armor>().defaultPosition;
                    armPlate.transform.localRotation = Quaternion.Euler(armPlate.GetComponent<Armor>().defaultRotation);
                    armPlate.transform.localScale = new Vector3(1, 1, 1);
                }

                if(equipmentPanel.useLegPlate) {
                    GameObject legPlate = Instantiate(armors[5]);
                    legPlate.transform.SetParent(player.GetComponent<CharacterArmorBones>().rightLeg.transform);
                    legPlate.transform.localPosition = legPlate.GetComponent<Armor>().defaultPosition;
                    legPlate.transform.localRotation = Quaternion.Euler(legPlate.GetComponent<Armor>().defaultRotation);
                    legPlate.transform.localScale = new Vector3(1, 1, 1);
                    legPlate = Instantiate(armors[6]);
                    legPlate.transform.SetParent(player.GetComponent<CharacterArmorBones>().leftLeg.transform);
                    legPlate.transform.localPosition = legPlate.GetComponent<Armor>().defaultPosition;
                    legPlate.transform.localRotation = Quaternion.Euler(legPlate.GetComponent<Armor>().defaultRotation);
                    legPlate.transform.localScale = new Vector3(1, 1, 1);
                }

            }
        };


        // Hidden at start; Update shows it whenever the selection is not empty.
        selectionPanel.SetActive(false);
        // Deletion goes through deleteSelectedUnits, so it can be undone; the tooltip is hidden
        // afterwards.
        deleteUnitsButton.onClick.AddListener(() => {
            deleteSelectedUnits();
            FindObjectOfType<Tooltip>().hideTooltip();
        });

        // Replaces each selected unit with the same troop of the other team. The counterpart is
        // found by swapping "Enemy" and "Ally" in the prefab name, so a red prefab named
        // EnemyArcher maps to the blue entry named AllyArcher. Units with no match, and custom
        // objects, are left as they are.
        swapFactionButton.onClick.AddListener(() => {
            EnemyDatabase.EnemyDatabaseEnemy[] redUnits = database.getRedUnits();
            EnemyDatabase.EnemyDatabaseEnemy[] blueUnits = database.getBlueUnits();
            System.Func<int, Unit.UnitType, EnemyDatabase.EnemyDatabaseEnemy> findCounterpart =
                (id, unitType) => {
                    string searchName = string.Empty;
                    if(unitType == Unit.UnitType.Red) {
                        var entry = redUnits.FirstOrDefault(n => n.id == id);
                        if(entry == null)
                            return null;
                        searchName = entry.prefab.name;
                        searchName = searchName.Replace("Enemy", "Ally");
                        return blueUnits.FirstOrDefault(n => n.prefab.name == searchName);
                    } else if(unitType == Unit.UnitType.Blue) {
                        var entry = blueUnits.FirstOrDefault(n => n.id == id);
                        if(entry == null)
                            return null;
                        searchName = entry.prefab.name;
                        searchName = searchName.Replace("Ally", "Enemy");
                        return redUnits.FirstOrDefault(n => n.prefab.name == searchName);
                    } else
                        return null;
                };
            for(int i = 0; i < selectedUnits.Length; i++) {
                if(selectedUnits[i] != null && selectedUnits[i].GetComponent<CustomBattleEditorUnit>() != null) {
                    var counterpart = findCounterpart(selectedUnits[i].GetComponent<CustomBattleEditorUnit>().id,
                        selectedUnits[i].GetComponent<CustomBattleEditorUnit>().unitType);
                    if(counterpart != null) {
                        // The replacement takes the original's pose. A catapult gets its position
                        // set again after 0.1 s through setPositionDelayed.
                        var swapped = Instantiate(counterpart.prefab, selectedUnits[i].transform.position, selectedUnits[i].transform.rotation);
                        if(swapped.GetComponent<Catapult_AI>() != null) {
                            StartCoroutine(setPositionDelayed(swapped, selectedUnits[i].transform.position, 0.1f));
                        }
                        preparePreviewObject(swapped, counterpart.id);
                        // Riders and crews are separate objects, so they are destroyed along with
                        // the unit they belong to. A castle also triggers a terrain rebuild.
                        if(selectedUnits[i].GetComponent<Horse_AI>() != null) {
                            if(selectedUnits[i].GetComponent<Horse_AI>().rider != null)
                                Destroy(selectedUnits[i].GetComponent<Horse_AI>().rider);
                        }
                        if(selectedUnits[i].GetComponent<Elephant_AI>() != null) {
                            if(selectedUnits[i].GetComponent<Elephant_AI>().rider != null)
                                Destroy(selectedUnits[i].GetComponent<Elephant_AI>().rider);
                        }
                        if(selectedUnits[i].GetComponent<Catapult_AI>() != null) {
                            if(selectedUnits[i].GetComponent<Catapult_AI>().controlUnit != null)
                                Destroy(selectedUnits[i].GetComponent<Catapult_AI>().controlUnit.gameObject);
                        }
                        if(selectedUnits[i].GetComponent<Ballista_AI>() != null) {
                            if(selectedUnits[i].GetComponent<Ballista_AI>().controlUnit != null)
                                Destroy(selectedUnits[i].GetComponent<Ballista_AI>().controlUnit.gameObject);
                        }
                        if(selectedUnits[i].GetComponent<Hwacha_AI>() != null) {
                            if(selectedUnits[i].GetComponent<Hwacha_AI>().controlUnit != null)
                                Destroy(selectedUnits[i].GetComponent<Hwacha_AI>().controlUnit.gameObject);
                        }
                        if(selectedUnits[i].GetComponent<Mortar_AI>() != null) {
                            if(selectedUnits[i].GetComponent<Mortar_AI>().controlUnit != null)
                                Destroy(selectedUnits[i].GetComponent<Mortar_AI>().controlUnit.gameObject);
                        }
                        if(selectedUnits[i].GetComponent<Castle>() != null)
                            requestTerrainRebuild();
                        Destroy(selectedUnits[i]);
                    }
                }
            }
            // The selection is cleared through selectUnits with an empty list. Destroy only takes
            // effect at the end of the frame, so the old objects can still have their materials
            // restored here.
            selectUnits(new GameObject[0]);
            FindObjectOfType<Tooltip>().hideTooltip();
        });

        // Adds 90 degrees of yaw to each selected editor unit. Custom objects lack
        // CustomBattleEditorUnit and are skipped; the 45-degree button below works the same way.
        rotate90DegreesButton.onClick.AddListener(() => {
            for(int i = 0; i < selectedUnits.Length; i++) {
                if(selectedUnits[i] != null && selectedUnits[i].GetComponent<CustomBattleEditorUnit>() != null) {
                    selectedUnits[i].transform.rotation = Quaternion.Euler(selectedUnits[i].transform.eulerAngles.x,
                        selectedUnits[i].transform.eulerAngles.y + 90,
                        selectedUnits[i].transform.eulerAngles.z);
                }
            }
        });
        rotate45DegreesButton.onClick.AddListener(() => {
            for(int i = 0; i < selectedUnits.Length; i++) {
                if(selectedUnits[i] != null && selectedUnits[i].GetComponent<CustomBattleEditorUnit>() != null) {
                    selectedUnits[i].transform.rotation = Quaternion.Euler(selectedUnits[i].transform.eulerAngles.x,
                        selectedUnits[i].transform.eulerAngles.y + 45,
                        selectedUnits[i].transform.eulerAngles.z);
                }
            }
        });

        loadingScreenPanel.SetActive(false);

        unitBehaviourPanel.gameObject.SetActive(false);

        // countUnits is started once and runs for the life of this component.
        initialized = true;
        StartCoroutine(countUnits());
    }

    /// <summary>
    /// Each frame: drop an orphaned siege weapon, update the loading bar, show or hide the
    /// selection panel, handle selection and hotkeys while nothing is being placed, and then move,
    /// rotate or commit the preview.
    /// </summary>
    private void Update() {

        if(player == null) {
            if(sWeapon != null) {
                Destroy(sWeapon);
            }
        }

        if(asyncLoadOperation != null) {
            if(!loadingScreenPanel.activeInHierarchy) {
                loadingScreenPanel.SetActive(true);
            }
            // fillAmount mirrors the operation's progress, which Unity reports in the 0 to 1
            // range.
            loadingScreenProgressbar.fillAmount = asyncLoadOperation.progress;
        }

        if(selectedUnits != null && selectedUnits.Length > 0) {
            if(!selectionPanel.activeInHierarchy)
                selectionPanel.SetActive(true);
        } else {
            if(selectionPanel.activeInHierarchy)
                selectionPanel.SetActive(false);
        }

        // Box selection only starts when the pointer is not over UI, so clicks on panels do not
        // begin a drag.
        if(preview == null) {
            if(!EventSystem.current.IsPointerOverGameObject()) {
                if(Input.GetKeyDown(KeyCode.Mouse0)) {
                    selectionRect.min = Input.mousePosition;
                }
                if(Input.GetKey(KeyCode.Mouse0) && selectionRect.min != Vector2.zero) {
                    selectionRect.max = Input.mousePosition;
                    drawSelectionRect();
                }
                // With Control or Shift held, the previous selection is passed as the list to
                // keep, so those units stay selected whether or not they are inside the new box.
                if(Input.GetKeyUp(KeyCode.Mouse0) && selectionRect.min != Vector2.zero) {
                    selectionRect.max = Input.mousePosition;
                    if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.LeftShift)) {
                        selectUnits(selectedUnits);
                    } else
                        selectUnits();
                }
            }

            if(Input.GetKeyDown(KeyCode.Delete)) {
                deleteSelectedUnits();
            }

            // Escape toggles the menu only when no preview is active. During placement, Escape
            // cancels the preview instead.
            if(Input.GetKeyDown(KeyCode.Escape)) {
                backToMenuPanel.SetActive(!backToMenuPanel.activeInHierarchy);
            }

            RaycastHit hit;
            // A click hit is resolved to its root object, which is selected when it is an editor
            // unit or a custom object. Control or Shift appends it to the current selection.
            if(Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity) && !EventSystem.current.IsPointerOverGameObject()) {
                if(Input.GetKeyDown(KeyCode.Mouse0)) {
                    if(hit.transform.root != null) {
                        if(hit.transform.root.GetComponent<CustomBattleEditorUnit>() != null) {
                            if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.LeftShift)) {
                                selectUnits(selectedUnits.Concat(new GameObject[] { hit.transform.root.gameObject }).ToArray());
                            } else
                                selectUnits(hit.transform.root.gameObject);
                        }
                        if(hit.transform.root.GetComponent<CustomBattleCustomObject>() != null) {
                            if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.LeftShift)) {
                                selectUnits(selectedUnits.Concat(new GameObject[] { hit.transform.root.gameObject }).ToArray());
                            } else
                                selectUnits(hit.transform.root.gameObject);
                        }
                    }

                }
            }
        }

        RaycastHit terrainHit;
        // Only the TerrainPlane and PlacementLayer layers are hit, so the preview never follows
        // the cursor onto units or other props.
        if(Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out terrainHit, Mathf.Infinity, LayerMask.GetMask("TerrainPlane", "PlacementLayer"))) {
            if(selectedTool == CustomBattleEditorTool.Place) {
                if(preview != null) {
                    if(preview.Length > 0) {
                        if(!EventSystem.current.IsPointerOverGameObject()) {
                            // Custom objects, ballistae, horses and elephants follow the cursor
                            // only over TerrainPlane hits, so they are not moved onto
                            // PlacementLayer surfaces. All other previews follow hits on either
                            // layer.
                            if(preview[0].GetComponent<CustomBattleCustomObject>() != null
                                || preview[0].GetComponent<Ballista_AI>() != null
                                || preview[0].GetComponent<Horse_AI>() != null
                                || preview[0].GetComponent<Elephant_AI>() != null) {
                                if(terrainHit.transform.gameObject.layer == LayerMask.NameToLayer("TerrainPlane")) {
                                    setPreviewPosition(terrainHit.point);
                                }
                            } else {
                                setPreviewPosition(terrainHit.point);
                            }

                            // With siege equipment selected (switch value 2), the player's siege
                            // weapon is dragged along each frame and the player is seated again at
                            // its unitTargetPos.
                            if(preview[0] == player) {
                                if(equipmentPanel.uiSwitch.Value == 2) {
                                    if(sWeapon != null) {
                                        if(sWeapon.GetComponent<Ballista_AI>() != null) {
                                            sWeapon.GetComponent<Ballista_AI>().dontSpawnUnit = true;
                                            sWeapon.transform.position = player.transform.position;

                                            player.transform.SetParent(sWeapon.GetComponent<Ballista_AI>().unitTargetPos.transform);
                                            player.transform.localPosition = Vector3.zero;
                                            player.transform.localRotation = Quaternion.Euler(0, 0, 0);
                                        }
                                        // The catapult is positioned from the player's position
                                        // plus the correction height. The player is then parented
                                        // to the catapult's crew slot and given that slot's local
                                        // rotation turned by a fixed yaw.
                                        if(sWeapon.GetComponent<Catapult_AI>() != null) {
                                            sWeapon.GetComponent<Catapult_AI>().dontSpawnUnit = true;
                                            player.transform.SetParent(sWeapon.transform);
                                            sWeapon.transform.position = new Vector3(player.transform.position.x,
                                                player.transform.position.y + catapultCorrectionHeight, player.transform.position.z);

                                            player.transform.SetParent(sWeapon.GetComponent<Catapult_AI>().unitTargetPos.transform);
                                            player.transform.localPosition = Vector3.zero;
                                            player.transform.localRotation = sWeapon.GetComponent<Catapult_AI>().unitTargetPos.transform.localRotation;
                                            player.transform.Rotate(0, -210, 0);
                                        }
                                        if(sWeapon.GetComponent<Hwacha_AI>() != null) {
                                            sWeapon.GetComponent<Hwacha_AI>().dontSpawnUnit = true;
                                            player.transform.SetParent(sWeapon.transform);
                                            sWeapon.transform.position = player.transform.position;

                                            player.transform.SetParent(sWeapon.GetComponent<Hwacha_AI>().unitTargetPos.transform);
                                            player.transform.localPosition = Vector3.zero;
                                            player.transform.localRotation = Quaternion.Euler(0, 0, 0);
                                        }
                                    }
                                }
                            }

                            // Y and X turn the previews about the vertical axis, reading the first
                            // preview's angles. Each step adds or subtracts Time.deltaTime * 30
                            // degrees, and the siege weapon turns along with a single player
                            // preview.
                            if(Input.GetKey(KeyCode.Y)) {
                                for(int i = 0; i < preview.Length; i++) {
                                    preview[i].transform.rotation = Quaternion.Euler(preview[0].transform.rotation.eulerAngles.x,
                                        preview[0].transform.rotation.eulerAngles.y + Time.deltaTime * 30f,
                                        preview[0].transform.rotation.eulerAngles.z);
                                }
                                if(preview.Length == 1) {
                                    preview[0].transform.rotation = Quaternion.Euler(preview[0].transform.rotation.eulerAngles.x,
                                        preview[0].transform.rotation.eulerAngles.y + Time.deltaTime * 30f,
                                        preview[0].transform.rotation.eulerAngles.z);
                                    if(preview[0] == player) {
                                        if(sWeapon != null) {
                                            sWeapon.transform.rotation = Quaternion.Euler(sWeapon.transform.rotation.eulerAngles.x,
                                            sWeapon.transform.rotation.eulerAngles.y + Time.deltaTime * 30f,
                                            sWeapon.transform.rotation.eulerAngles.z);
                                        }
                                    }
                                }
                            } else if(Input.GetKey(KeyCode.X)) {
                                for(int i = 0; i < preview.Length; i++) {
                                    preview[i].transform.rotation = Quaternion.Euler(preview[0].transform.rotation.eulerAngles.x,
                                        preview[0].transform.rotation.eulerAngles.y - Time.deltaTime * 30f,
                                        preview[0].transform.rotation.eulerAngles.z);
                                }
                                if(preview.Length == 1) {
                                    preview[0].transform.rotation = Quaternion.Euler(preview[0].transform.rotation.eulerAngles.x,
                                        preview[0].transform.rotation.eulerAngles.y - Time.deltaTime * 30f,
                                        preview[0].transform.rotation.eulerAngles.z);
                                    if(preview[0] == player) {
                                        if(sWeapon != null) {
                                            sWeapon.transform.rotation = Quaternion.Euler(sWeapon.transform.rotation.eulerAngles.x,
                                            sWeapon.transform.rotation.eulerAngles.y - Time.deltaTime * 30f,
                                            sWeapon.transform.rotation.eulerAngles.z);
                                        }
                                    }
                                }
                            }

                            // A click commits the preview. The instances and their poses are
                            // recorded as a Place undo entry, and the preview reference is dropped
                            // so the instances stay in the scene.
                            if(Input.GetKeyDown(KeyCode.Mouse0)) {
                                TroopPlacementUndoData undo = new TroopPlacementUndoData(new GameObject[preview.Length], new Vector3[preview.Length], new Quaternion[preview.Length], TroopPlacementUndoData.TroopPlacementAction.Place);
                                for(int i = 0; i < preview.Length; i++) {
                                    undo.troops[i] = preview[i];
                                    undo.positions[i] = preview[i].transform.position;
                                    undo.rotations[i] = preview[i].transform.rotation;

                                    // A committed castle removes every tree within 75 units and
                                    // re-enables the trigger colliders that preparePreview
                                    // disabled.
                                    if(preview[i].GetComponent<Castle>() != null) {
                                        var trees = GameObject.FindGameObjectsWithTag("Tree");
                                        for(int j = 0; j < trees.Length; j++) {
                                            if(Vector3.Distance(preview[i].transform.position, trees[j].transform.position) < 75) {
                                                Destroy(trees[j]);
                                            }
                                        }
                                        preview[i].GetComponentsInChildren<BoxCollider>().Where(n => n.isTrigger == true).ToList().ForEach(n => n.enabled = true);
                                    }
                                    // A committed player is detached from any siege seat and
                                    // dropped onto the terrain.
                                    if(preview[i] == player) {
                                        player.transform.SetParent(null);
                                        player.transform.position = placeOnTerrain(player);
                                    }
                                }
                                undoData.Add(undo);
                                // For troops, a new preview with the same rotation is built at
                                // once, so several formations can be placed in a row. The special
                                // ids and single objects of 100000 and above end placement after
                                // one click.
                                var rot = preview[0].transform.rotation.eulerAngles;
                                preview = null;
                                if(currentId != -1 && currentId != -2 && currentId != -3 && currentId != -4 && currentId < 100000) {
                                    preparePreview(currentId, rot);
                                }
                            }

                            if(Input.GetKeyDown(KeyCode.Escape)) {
                                destroyPreview();
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Records the id and pose of every surviving selected entry in a Removed undo entry, destroys
    /// the riders and crews the units own, and destroys the selection. The undo entry holds ids
    /// rather than objects because the instances are gone afterwards.
    /// </summary>
    private void deleteSelectedUnits() {
        var undoIds = new List<int>();
        var undoPositions = new List<Vector3>();
        var undoRotations = new List<Quaternion>();
        if(selectedUnits != null && selectedUnits.Length > 0) {
            // The range circles and the behaviour panel are cleared first. Any exception in this
            // step is swallowed, so deletion continues.
            try {
                for(int i = 0; i < unitRangeCircles.Count; i++) {
                    Destroy(unitRangeCircles[i]);
                }
                unitBehaviourPanel.gameObject.SetActive(false);
                unitBehaviourPanel.Init(null);
            } catch {
            }

            try {
                foreach(GameObject unit in selectedUnits) {
                    if(unit != null) {
                        // Editor units supply their id through CustomBattleEditorUnit. For a
                        // custom object that lookup returns null and throws, and the catch reads
                        // CustomBattleCustomObject instead.
                        try {
                            undoIds.Add(unit.GetComponent<CustomBattleEditorUnit>().id);
                        } catch {
                            undoIds.Add(unit.GetComponent<CustomBattleCustomObject>().id);
                        }
                        undoPositions.Add(unit.transform.position);
                        undoRotations.Add(unit.transform.rotation);
                        if(unit.GetComponent<Horse_AI>() != null) {
                            if(unit.GetComponent<Horse_AI>().rider != null)
                                Destroy(unit.GetComponent<Horse_AI>().rider);
                        }
                        if(unit.GetComponent<Elephant_AI>() != null) {
                            if(unit.GetComponent<Elephant_AI>().rider != null)
                                Destroy(unit.GetComponent<Elephant_AI>().rider);
                        }
                        if(unit.GetComponent<Catapult_AI>() != null) {
                            if(unit.GetComponent<Catapult_AI>().controlUnit != null) {
                                Destroy(unit.GetComponent<Catapult_AI>().controlUnit.gameObject);
                            }
                        }
                        if(unit.GetComponent<Ballista_AI>() != null) {
                            if(unit.GetComponent<Ballista_AI>().controlUnit != null) {
                                Destroy(unit.GetComponent<Ballista_AI>().controlUnit.gameObject);
                            }
                        }
                        if(unit.GetComponent<Hwacha_AI>() != null) {
                            if(unit.GetComponent<Hwacha_AI>().controlUnit != null) {
                                Destroy(unit.GetComponent<Hwacha_AI>().controlUnit.gameObject);
                            }
                        }
                        if(unit.GetComponent<Mortar_AI>() != null) {
                            if(unit.GetComponent<Mortar_AI>().controlUnit != null) {
                                Destroy(unit.GetComponent<Mortar_AI>().controlUnit.gameObject);
                            }
                        }
                        // Deleting a castle rebuilds the terrain.
                        if(unit.GetComponent<Castle>() != null)
                            requestTerrainRebuild();
                    }
                }
            } catch {
            }
        }
        selectedUnits.ToList().ForEach(n => {
            Destroy(n.gameObject);
        });
        // The arrays have one element for each non-null entry; revertStep uses them to spawn the
        // objects again.
        TroopPlacementUndoData undo = new TroopPlacementUndoData(undoPositions.ToArray(),
            undoRotations.ToArray(),
            TroopPlacementUndoData.TroopPlacementAction.Removed,
            undoIds.ToArray());
        undoData.Add(undo);
        selectedUnits = new GameObject[0];
    }

    /// <summary>
    /// Runs forever: it collects all editor units, waits one frame, and then counts them by team.
    /// Units that are neither Blue nor Red are counted in neither label.
    /// </summary>
    IEnumerator countUnits() {
        while(true) {
            var units = FindObjectsOfType<CustomBattleEditorUnit>();
            int blue = 0, red = 0;
            yield return null;
            for(int i = 0; i < units.Length; i++) {
                if(units[i].unitType == Unit.UnitType.Blue)
                    blue++;
                if(units[i].unitType == Unit.UnitType.Red)
                    red++;
            }
            blueUnitsText.text = blue.ToString();
            redUnitsText.text = red.ToString();
        }
    }

    /// <summary>
    /// Uses scaled time, so the delay stretches when Time.timeScale is lowered.
    /// </summary>
    IEnumerator setPositionDelayed(GameObject targetObject, Vector3 position, float delay) {
        yield return new WaitForSeconds(delay);
        targetObject.transform.position = position;
    }

    /// <summary>
    /// Called through Invoke by name, 0.05 s after a catapult is equipped. It snaps the siege
    /// weapon to the terrain again and raises it by the correction height.
    /// </summary>
    void setPlayerCatapultHeight() {
        if(sWeapon != null) {
            if(sWeapon.GetComponent<Catapult_AI>() != null) {
                var p = placeOnTerrain(sWeapon);
                p.y += catapultCorrectionHeight;
                sWeapon.transform.position = p;
            }
        }
    }

    /// <summary>
    /// A single instance sits exactly at the cursor point. Several instances are arranged in the
    /// selected shape around it, and each one is dropped onto the terrain by a downward ray from y
    /// = 100, keeping the cursor's y on a miss. A preview whose first instance was destroyed is
    /// dropped.
    /// </summary>
    void setPreviewPosition(Vector3 midPoint) {
        if(preview == null)
            return;
        if(preview[0] == null) {
            preview = null;
            return;
        }
        if(preview.Length == 1) {
            preview[0].transform.position = midPoint;
            if(preview[0].GetComponent<Catapult_AI>() != null) {
                preview[0].transform.position = new Vector3(preview[0].transform.position.x, preview[0].transform.position.y + catapultCorrectionHeight, preview[0].transform.position.z);
            }
            return;
        }
        switch(selectedPlacementShape) {
            case PlacementShape.Rectangle: {
                    // Row width is the rounded square root of the count. Members alternate sides
                    // of the centre: even indices go +step and odd indices go -(step+1), times
                    // (spacing+1). With 9 troops and spacing 0, the width is 3 and the first row
                    // lands at offsets 0, -2 and +2; then size grows by 2 + spacing to start the
                    // next row.
                    int width = Mathf.RoundToInt(Mathf.Sqrt((int)troopAmountSlider.value));
                    float size = 0;
                    int step = 0;
                    for(int i = 0; i < preview.Length; i++) {
                        var targetPos = midPoint;
                        if(i != 0) {
                            if(i % 2 == 0) {
                                if(placeForwardDirection) {
                                    targetPos += preview[0].transform.forward * (troopDistanceSlider.value + 1) * step;
                                    targetPos += preview[0].transform.right * size;
                                } else {
                                    targetPos += preview[0].transform.right * (troopDistanceSlider.value + 1) * step;
                                    targetPos += preview[0].transform.forward * size;
                                }
                            } else {
                                if(placeForwardDirection) {
                                    targetPos += -(preview[0].transform.forward * (troopDistanceSlider.value + 1)) * (step + 1);
                                    targetPos += preview[0].transform.right * size;
                                } else {
                                    targetPos += -(preview[0].transform.right * (troopDistanceSlider.value + 1)) * (step + 1);
                                    targetPos += preview[0].transform.forward * size;
                                }
                            }
                        }
                        RaycastHit hit;
                        var v = targetPos;
                        v.y = 100;
                        Ray ray = new Ray(v, Vector3.down);
                        bool col = Physics.Raycast(ray, out hit, Mathf.Infinity, LayerMask.GetMask("TerrainPlane", "PlacementLayer"));
                        if(col) {
                            targetPos.y = hit.point.y;
                        }
                        preview[i].transform.position = targetPos;
                        step++;
                        if(step == width) {
                            step = 0;
                            size += 2 + troopDistanceSlider.value;
                        }
                    }
                    break;
                }
            case PlacementShape.Circle: {

                    // Members sit evenly around a ring in world x/z, independent of the preview's
                    // rotation. With 4 members and spacing 0, the radius is sqrt(4)*1.5 = 3 and
                    // the angles are 0, 90, 180 and 270 degrees, giving +z, +x, -z and -x.
                    float circleStep = 360 / (float)preview.Length;
                    float circleSize = Mathf.Sqrt(preview.Length) * 1.5f + troopDistanceSlider.value;
                    for(int i = 0; i < preview.Length; i++) {
                        var targetPos = midPoint;
                        targetPos.x = midPoint.x + circleSize * Mathf.Sin(circleStep * i * Mathf.Deg2Rad);
                        targetPos.z = midPoint.z + circleSize * Mathf.Cos(circleStep * i * Mathf.Deg2Rad);
                        RaycastHit hit;
                        var v = targetPos;
                        v.y = 100;
                        Ray ray = new Ray(v, Vector3.down);
                        bool col = Physics.Raycast(ray, out hit, Mathf.Infinity, LayerMask.GetMask("TerrainPlane", "PlacementLayer"));
                        if(col) {
                            targetPos.y = hit.point.y;
                        }
                        preview[i].transform.position = targetPos;
                    }
                    break;
                }
            case PlacementShape.Triangle: {
                    // The first member is the apex. line is the index at which a row ends; it
                    // starts at 3 and grows by 2 per row, and offset, the distance of each new row
                    // from the apex, grows by 2 + spacing. When step reaches line, step goes back
                    // to 1.
                    int step = 0;
                    int line = 3;
                    float offset = 2;
                    for(int i = 0; i < preview.Length; i++) {
                        if(i == 0) {
                            preview[i].transform.position = midPoint;
                        } else {
                            // The first member of each row sits on the perpendicular axis at the
                            // row's offset.
                            if(step == 1) {
                                var targetPos = midPoint;
                                if(placeForwardDirection) {
                                    targetPos += preview[0].transform.right * offset;
                                } else {
                                    targetPos += preview[0].transform.forward * offset;
                                }

                                RaycastHit hit;
                                var v = targetPos;
                                v.y = 100;
                                Ray ray = new Ray(v, Vector3.down);
                                bool col = Physics.Raycast(ray, out hit, Mathf.Infinity, LayerMask.GetMask("TerrainPlane", "PlacementLayer"));
                                if(col) {
                                    targetPos.y = hit.point.y;
                                }
                                preview[i].transform.position = targetPos;
                            } else {
                                var targetPos = midPoint;
                                if(step % 2 == 0) {
                                    if(placeForwardDirection) {
                                        targetPos += preview[0].transform.forward * (troopDistanceSlider.value + 1) * step;
                                        targetPos += preview[0].transform.right * offset;
                                    } else {
                                        targetPos += preview[0].transform.right * (troopDistanceSlider.value + 1) * step;
                                        targetPos += preview[0].transform.forward * offset;
                                    }
                                } else {
                                    if(placeForwardDirection) {
                                        targetPos += -(preview[0].transform.forward * (troopDistanceSlider.value + 1)) * (step - 1);
                                        targetPos += preview[0].transform.right * (offset - 2);
                                    } else {
                                        targetPos += -(preview[0].transform.right * (troopDistanceSlider.value + 1)) * (step - 1);
                                        targetPos += preview[0].transform.forward * (offset - 2);
                                    }
                                    preview[i].transform.position = targetPos;
                                }
                                RaycastHit hit;
                                var v = targetPos;
                                v.y = 100;
                                Ray ray = new Ray(v, Vector3.down);
                                bool col = Physics.Raycast(ray, out hit, Mathf.Infinity, LayerMask.GetMask("TerrainPlane", "PlacementLayer"));
                                if(col) {
                                    targetPos.y = hit.point.y;
                                }
                                preview[i].transform.position = targetPos;
                            }
                        }
                        step++;
                        if(step == line) {
                            step = 1;
                            line += 2;
                            offset += 2 + troopDistanceSlider.value;
                        }
                    }
                    break;
                }
            case PlacementShape.VShape: {
                    // Even indices go +i along both axes, and odd ones go -(i+1) along the row
                    // axis and +(i+1) along the other, so both arms recede on the same side. With
                    // forward placement and spacing 0, i=1 lands at forward -2, right +2, and i=2
                    // at forward +2, right +2.
                    for(int i = 0; i < preview.Length; i++) {
                        if(i == 0) {
                            preview[i].transform.position = midPoint;
                        } else {
                            var targetPos = midPoint;
                            if(i % 2 == 0) {
                                if(placeForwardDirection) {
                                    targetPos += preview[0].transform.forward * (troopDistanceSlider.value + 1) * i;
                                    targetPos += preview[0].transform.right * (troopDistanceSlider.value + 1) * i;
                                } else {
                                    targetPos += preview[0].transform.right * (troopDistanceSlider.value + 1) * i;
                                    targetPos += preview[0].transform.forward * (troopDistanceSlider.value + 1) * i;
                                }
                            } else {
                                if(placeForwardDirection) {
                                    targetPos += -(preview[0].transform.forward * (troopDistanceSlider.value + 1)) * (i + 1);
                                    targetPos += preview[0].transform.right * (troopDistanceSlider.value + 1) * (i + 1);
                                } else {
                                    targetPos += -(preview[0].transform.right * (troopDistanceSlider.value + 1)) * (i + 1);
                                    targetPos += preview[0].transform.forward * (troopDistanceSlider.value + 1) * (i + 1);
                                }
                            }

                            RaycastHit hit;
                            var v = targetPos;
                            v.y = 100;
                            Ray ray = new Ray(v, Vector3.down);
                            bool col = Physics.Raycast(ray, out hit, Mathf.Infinity, LayerMask.GetMask("TerrainPlane", "PlacementLayer"));
                            if(col) {
                                targetPos.y = hit.point.y;
                            }
                            preview[i].transform.position = targetPos;
                        }
                    }
                    break;
                }
            case PlacementShape.Line: {
                    // Members alternate sides along a single axis. With spacing 0, i=1 lands at
                    // -2, i=2 at +2, i=3 at -4 and i=4 at +4, so each side has a gap of 2 units.
                    for(int i = 0; i < preview.Length; i++) {
                        if(i == 0) {
                            preview[i].transform.position = midPoint;
                        } else {
                            var targetPos = midPoint;
                            if(i % 2 == 0) {
                                if(placeForwardDirection) {
                                    targetPos += preview[0].transform.forward * (troopDistanceSlider.value + 1) * i;
                                } else {
                                    targetPos += preview[0].transform.right * (troopDistanceSlider.value + 1) * i;
                                }
                            } else {
                                if(placeForwardDirection) {
                                    targetPos += -(preview[0].transform.forward * (troopDistanceSlider.value + 1)) * (i + 1);
                                } else {
                                    targetPos += -(preview[0].transform.right * (troopDistanceSlider.value + 1)) * (i + 1);
                                }
                                preview[i].transform.position = targetPos;
                            }
                            RaycastHit hit;
                            var v = targetPos;
                            v.y = 100;
                            Ray ray = new Ray(v, Vector3.down);
                            bool col = Physics.Raycast(ray, out hit, Mathf.Infinity, LayerMask.GetMask("TerrainPlane", "PlacementLayer"));
                            if(col) {
                                targetPos.y = hit.point.y;
                            }
                            preview[i].transform.position = targetPos;
                        }
                    }
                    break;
                }
            case PlacementShape.HalfCircle: {
                    // Like the circle, but the members span only 180 degrees. With 4 members the
                    // angles are 0, 45, 90 and 135, so the last member stops one step short of the
                    // far end.
                    float circleStep = 180 / (float)preview.Length;
                    float circleSize = Mathf.Sqrt(preview.Length) * 1.5f + troopDistanceSlider.value;
                    for(int i = 0; i < preview.Length; i++) {
                        var targetPos = midPoint;
                        targetPos.x = midPoint.x + circleSize * Mathf.Sin(circleStep * i * Mathf.Deg2Rad);
                        targetPos.z = midPoint.z + circleSize * Mathf.Cos(circleStep * i * Mathf.Deg2Rad);
                        RaycastHit hit;
                        var v = targetPos;
                        v.y = 100;
                        Ray ray = new Ray(v, Vector3.down);
                        bool col = Physics.Raycast(ray, out hit, Mathf.Infinity, LayerMask.GetMask("TerrainPlane", "PlacementLayer"));
                        if(col) {
                            targetPos.y = hit.point.y;
                        }
                        preview[i].transform.position = targetPos;
                    }
                    break;
                }
        }
        // Catapults get the correction height on top of the terrain snap, the first member
        // included, because it was placed at the raw cursor point.
        if(preview[0].GetComponent<Catapult_AI>() != null) {
            for(int i = 0; i < preview.Length; i++) {
                preview[i].transform.position = new Vector3(preview[i].transform.position.x, preview[i].transform.position.y + catapultCorrectionHeight, preview[i].transform.position.z);
            }
        }
    }

    /// <summary>
    /// Has two phases. First, the previous selection gets its saved materials back. Then every
    /// editor unit and custom object whose screen position lies inside selectionRect, or that
    /// appears in ignoreCheckList, is highlighted and becomes the new selection. Calling it with an
    /// empty list and a zero box clears the selection.
    /// </summary>
    void selectUnits(params GameObject[] ignoreCheckList) {
        if(selectedUnits != null && selectedUnits.Length > 0) {
            // Range circles and the move gizmo belong to the old selection; any failure removing
            // them is ignored.
            try {
                for(int i = 0; i < unitRangeCircles.Count; i++) {
                    Destroy(unitRangeCircles[i]);
                }
            } catch {
            }
            try {
                if(moveGizmos != null) {
                    Destroy(moveGizmos);
                }
            } catch {

            }
            // row walks the rows of selectedUnitsOriginalMaterials in the same order they were
            // recorded: unit body, then horse rider, elephant rider, control unit. Changing either
            // loop's order breaks the restore.
            int row = 0;
            int column = 0;
            foreach(GameObject unit in selectedUnits) {
                // Entries destroyed since they were selected (undone or replaced) have nothing to
                // restore.
                if(unit == null)
                    continue;
                // A lookup outside the saved table throws and falls back to the team's default
                // material. Custom objects fall back to defaultEnemyMaterial.
                if(unit.GetComponent<CustomBattleEditorUnit>() != null) {
                    column = 0;
                    foreach(var renderer in unit.GetComponentsInChildren<SkinnedMeshRenderer>()) {
                        if(unit.GetComponent<CustomBattleEditorUnit>().unitType == Unit.UnitType.Red) {
                            try {
                                renderer.sharedMaterial = selectedUnitsOriginalMaterials[row, column];
                            } catch {
                                renderer.sharedMaterial = defaultEnemyMaterial;
                            }
                        } else {
                            try {
                                renderer.sharedMaterial = selectedUnitsOriginalMaterials[row, column];
                            } catch {
                                renderer.sharedMaterial = defaultAlliedMaterial;
                            }
                        }
                        column++;
                    }
                    column = 0;
                    row++;
                    if(unit.GetComponent<Horse_AI>() != null) {
                        foreach(var renderer in unit.GetComponent<Horse_AI>().rider.GetComponentsInChildren<SkinnedMeshRenderer>()) {
                            if(unit.GetComponent<CustomBattleEditorUnit>().unitType == Unit.UnitType.Red) {
                                try {
                                    renderer.sharedMaterial = selectedUnitsOriginalMaterials[row, column];
                                } catch {
                                    renderer.sharedMaterial = defaultEnemyMaterial;
                                }
                            } else {
                                try {
                                    renderer.sharedMaterial = selectedUnitsOriginalMaterials[row, column];
                                } catch {
                                    renderer.sharedMaterial = defaultAlliedMaterial;
                                }
                            }
                            column++;
                        }
                        row++;
                    }
                    if(unit.GetComponent<Elephant_AI>() != null) {
                        foreach(var renderer in unit.GetComponent<Elephant_AI>().rider.GetComponentsInChildren<SkinnedMeshRenderer>()) {
                            if(unit.GetComponent<CustomBattleEditorUnit>().unitType == Unit.UnitType.Red) {
                                try {
                                    renderer.sharedMaterial = selectedUnitsOriginalMaterials[row, column];
                                } catch {
                                    renderer.sharedMaterial = defaultEnemyMaterial;
                                }
                            } else {
                                try {
                                    renderer.sharedMaterial = selectedUnitsOriginalMaterials[row, column];
                                } catch {
                                    renderer.sharedMaterial = defaultAlliedMaterial;
                                }
                            }
                            column++;
                        }
                        row++;
                    }
                    if(unit.GetComponent<AI>() != null) {
                        // controlUnit is looked up by reflection on the AI's concrete type, so any
                        // AI subclass that declares a public field named controlUnit gets a crew
                        // row. Renaming that field silently drops the crew from highlighting.
                        FieldInfo controlUnitField = unit.GetComponent<AI>().GetType().GetField("controlUnit");
                        if(controlUnitField != null) {
                            Unit controlUnit = (Unit)controlUnitField.GetValue(unit.GetComponent<AI>());
                            foreach(var renderer in controlUnit.GetComponentsInChildren<SkinnedMeshRenderer>()) {
                                if(unit.GetComponent<CustomBattleEditorUnit>().unitType == Unit.UnitType.Red) {
                                    try {
                                        renderer.sharedMaterial = selectedUnitsOriginalMaterials[row, column];
                                    } catch {
                                        renderer.sharedMaterial = defaultEnemyMaterial;
                                    }
                                } else {
                                    try {
                                        renderer.sharedMaterial = selectedUnitsOriginalMaterials[row, column];
                                    } catch {
                                        renderer.sharedMaterial = defaultAlliedMaterial;
                                    }
                                }
                                column++;
                            }
                            row++;
                        }
                    }
                } else if(unit.GetComponent<CustomBattleCustomObject>() != null) {
                    column = 0;
                    foreach(var renderer in unit.GetComponentsInChildren<MeshRenderer>(false)) {
                        try {
                            renderer.sharedMaterial = selectedUnitsOriginalMaterials[row, column];
                        } catch {
                            renderer.sharedMaterial = defaultEnemyMaterial;
                        }
                        column++;
                    }
                    row++;
                }
            }
        }
        var checkedUnits = new List<GameObject>();
        var checkedUnitsMaterials = new List<Material[]>();
        unitRangeCircles = new List<GameObject>();
        // Positions are compared in screen space with z cleared. Contains is called with
        // allowInverse true, so a box dragged in any direction still matches.
        foreach(CustomBattleEditorUnit unit in FindObjectsOfType<CustomBattleEditorUnit>()) {
            var p = Camera.main.WorldToScreenPoint(unit.transform.position);
            p.z = 0;
            if(selectionRect.Contains(p, true) || Array.IndexOf<GameObject>(ignoreCheckList, unit.gameObject) != -1) {
                var tempMaterials = new List<Material>();
                foreach(var renderer in unit.GetComponentsInChildren<SkinnedMeshRenderer>()) {
                    if(unit.unitType == Unit.UnitType.Red) {
                        tempMaterials.Add(renderer.sharedMaterial);
                        renderer.sharedMaterial = highlightedRedMaterial;
                    } else {
                        tempMaterials.Add(renderer.sharedMaterial);
                        renderer.sharedMaterial = highlightedBlueMaterial;
                    }
                }
                if(unit.GetComponent<AI>() != null) {
                    var instantiatedCircle = Instantiate(unitRangeCircle);
                    instantiatedCircle.transform.position = unit.transform.position;
                    float followDist = unit.GetComponent<AI>().followDistance;
                    // In guard mode, a unit without Distance_AI shows its follow distance scaled
                    // by 2, 0.5 or 0.25, checked in that order. For example, a follow distance of
                    // 10 with halfRange gives 5 and a circle scale of (500, 500, 100).
                    if(unit.guardMode && unit.GetComponent<Distance_AI>() == null) {
                        if(unit.doubleRange)
                            followDist *= 2;
                        else if(unit.halfRange)
                            followDist *= 0.5f;
                        else if(unit.quaterRange)
                            followDist *= 0.25f;
                    }
                    instantiatedCircle.transform.localScale = new Vector3(100 * followDist, 100 * followDist, 100);
                    if(unit.unitType == Unit.UnitType.Red) {
                        instantiatedCircle.GetComponent<MeshRenderer>().sharedMaterial = redUnitRangeCircle;
                    } else {
                        instantiatedCircle.GetComponent<MeshRenderer>().sharedMaterial = blueUnitRangeCircle;
                    }
                    unitRangeCircles.Add(instantiatedCircle);
                }
                // checkedUnits gets one entry per unit, while checkedUnitsMaterials gets one row
                // per body, rider and crew. The two lists differ in length and are matched only by
                // repeating the same walk in the restore phase.
                checkedUnits.Add(unit.gameObject);
                checkedUnitsMaterials.Add(tempMaterials.ToArray());
                if(unit.GetComponent<Horse_AI>() != null) {
                    var riderMaterials = new List<Material>();
                    foreach(var renderer in unit.GetComponent<Horse_AI>().rider.GetComponentsInChildren<SkinnedMeshRenderer>()) {
                        if(unit.unitType == Unit.UnitType.Red) {
                            riderMaterials.Add(renderer.sharedMaterial);
                            renderer.sharedMaterial = highlightedRedMaterial;
                        } else {
                            riderMaterials.Add(renderer.sharedMaterial);
                            renderer.sharedMaterial = highlightedBlueMaterial;
                        }
                    }
                    checkedUnitsMaterials.Add(riderMaterials.ToArray());
                }
                if(unit.GetComponent<Elephant_AI>() != null) {
                    var riderMaterials = new List<Material>();
                    foreach(var renderer in unit.GetComponent<Elephant_AI>().rider.GetComponentsInChildren<SkinnedMeshRenderer>()) {
                        if(unit.unitType == Unit.UnitType.Red) {
                            riderMaterials.Add(renderer.sharedMaterial);
                            renderer.sharedMaterial = highlightedRedMaterial;
                        } else {
                            riderMaterials.Add(renderer.sharedMaterial);
                            renderer.sharedMaterial = highlightedBlueMaterial;
                        }
                    }
                    checkedUnitsMaterials.Add(riderMaterials.ToArray());
                }
                if(unit.GetComponent<AI>() != null) {
                    FieldInfo controlUnitField = unit.GetComponent<AI>().GetType().GetField("controlUnit");
                    if(controlUnitField != null) {
                        Unit controlUnit = (Unit)controlUnitField.GetValue(unit.GetComponent<AI>());
                        var crewMaterials = new List<Material>();
                        foreach(var renderer in controlUnit.GetComponentsInChildren<SkinnedMeshRenderer>()) {
                            if(unit.unitType == Unit.UnitType.Red) {
                                crewMaterials.Add(renderer.sharedMaterial);
                                renderer.sharedMaterial = highlightedRedMaterial;
                            } else {
                                crewMaterials.Add(renderer.sharedMaterial);
                                renderer.sharedMaterial = highlightedBlueMaterial;
                            }
                        }
                        checkedUnitsMaterials.Add(crewMaterials.ToArray());
                    }
                }
            }
        }
        foreach(CustomBattleCustomObject unit in FindObjectsOfType<CustomBattleCustomObject>()) {
            var p = Camera.main.WorldToScreenPoint(unit.transform.position);
            p.z = 0;
            if(selectionRect.Contains(p, true) || Array.IndexOf<GameObject>(ignoreCheckList, unit.gameObject) != -1) {
                checkedUnits.Add(unit.gameObject);
                var tempMaterials = new List<Material>();
                foreach(Renderer renderer in unit.GetComponentsInChildren<MeshRenderer>(false)) {
                    tempMaterials.Add(renderer.sharedMaterial);
                    renderer.sharedMaterial = highlightedObjectMaterial;
                }
                checkedUnitsMaterials.Add(tempMaterials.ToArray());
            }
        }
        // Each row has room for 10000 renderers, and only as many columns as the group has are
        // filled.
        selectedUnitsOriginalMaterials = new Material[checkedUnitsMaterials.Count, 10000];
        for(int row = 0; row < selectedUnitsOriginalMaterials.GetLength(0); row++) {
            for(int column = 0; column < checkedUnitsMaterials[row].Length; column++) {
                selectedUnitsOriginalMaterials[row, column] = checkedUnitsMaterials[row][column];
            }
        }
        selectedUnits = checkedUnits.ToArray();

        selectionImageRect.gameObject.SetActive(false);
        // The box corners go back to zero, which ends the drag as far as Update is concerned.
        if(selectionRect.min != Vector2.zero || selectionRect.max != Vector2.zero) {
            selectionRect.min = Vector2.zero;
            selectionRect.max = Vector2.zero;
        }
        // The behaviour panel gets the editor-unit component of each selected object; a custom
        // object contributes a null entry to that array.
        if(checkedUnits == null || checkedUnits.Count == 0) {
            unitBehaviourPanel.Init(null);
            unitBehaviourPanel.gameObject.SetActive(false);
        }
        else {
            unitBehaviourPanel.gameObject.SetActive(true);
            unitBehaviourPanel.Init(checkedUnits.Select(n => n.GetComponent<CustomBattleEditorUnit>()).ToArray());
        }
    }

    /// <summary>
    /// Normalises the box so min is at most max on both axes, sizes the image to it, and places the
    /// image at its centre. For a drag from (100, 300) to (300, 100), the normalised corners are
    /// (100, 100) and (300, 300), the size is (200, 200), and the anchored position is (200, 200).
    /// </summary>
    void drawSelectionRect() {
        if(!selectionImageRect.gameObject.activeInHierarchy) {
            selectionImageRect.gameObject.SetActive(true);
        }
        if(selectionRect.min != Vector2.zero || selectionRect.max != Vector2.zero) {
            Rect pos = selectionRect;
            if(selectionRect.min.x > selectionRect.max.x) {
                float xMin = pos.xMin;
                pos.xMin = pos.xMax;
                pos.xMax = xMin;
            }
            if(selectionRect.min.y > selectionRect.max.y) {
                float yMin = pos.yMin;
                pos.yMin = pos.yMax;
                pos.yMax = yMin;
            }
            selectionImageRect.sizeDelta = new Vector2(Mathf.Abs(pos.min.x - pos.max.x), Mathf.Abs(pos.min.y - pos.max.y));
            pos.xMin += selectionImageRect.rect.width / 2;
            pos.yMin += selectionImageRect.rect.height / 2;
            selectionImageRect.anchoredPosition = pos.min;
        }
    }

    /// <summary>
    /// Replaces the environment with one built from the current toggles, terrain type, seed and
    /// weather. Passing true as the first argument repositions all troops 0.5 s later, after the
    /// new terrain exists. Trees within 75 units of any castle are then removed.
    /// </summary>
    void requestTerrainRebuild(params bool[] replaceUnits) {
        if(currentTerrain != null)
            Destroy(currentTerrain);
        currentTerrain = environmentGenerator.createEnvironment(flatTerrainToggle.isOn, grassToggle.isOn, rocksToggle.isOn, treesToggle.isOn, (CustomBattleData.CustomTerrainData.TerrainType)terrainTypeDropdown.value, currentSeed, weatherToggle.isOn);
        if(replaceUnits != null && replaceUnits.Length > 0 && replaceUnits[0] == true)
            Invoke("replaceAllTroops", 0.5f);
        foreach(var castle in FindObjectsOfType<Castle>()) {
            var trees = GameObject.FindGameObjectsWithTag("Tree");
            for(int j = 0; j < trees.Length; j++) {
                if(Vector3.Distance(castle.transform.position, trees[j].transform.position) < 75) {
                    Destroy(trees[j]);
                }
            }
        }
    }

    /// <summary>
    /// Drops every editor unit, the player and the target marker onto the current terrain, adding
    /// the correction height to catapults.
    /// </summary>
    void replaceAllTroops() {
        foreach(var unit in FindObjectsOfType<CustomBattleEditorUnit>()) {
            unit.transform.position = placeOnTerrain(unit.gameObject);
            if(unit.GetComponent<Catapult_AI>() != null) {
                unit.transform.position = new Vector3(unit.transform.position.x,
                    unit.transform.position.y + catapultCorrectionHeight,
                    unit.transform.position.z);
            }
        }
        if(player != null)
            player.transform.position = placeOnTerrain(player);
        if(targetMarker != null)
            targetMarker.transform.position = placeOnTerrain(targetMarker);
    }

    /// <summary>
    /// Keeps x and z and takes y from the first terrain or placement hit below y = 100. If the ray
    /// hits nothing, the original y is returned unchanged.
    /// </summary>
    Vector3 placeOnTerrain(GameObject target) {
        Vector3 position = target.transform.position;
        RaycastHit hit;
        var v = position;
        v.y = 100;
        Ray ray = new Ray(v, Vector3.down);
        bool col = Physics.Raycast(ray, out hit, Mathf.Infinity, LayerMask.GetMask("TerrainPlane", "PlacementLayer"));
        if(col) {
            position.y = hit.point.y;
        }
        return position;
    }

    /// <summary>
    /// A new shape rebuilds the preview for the same id. The current rotation is kept when there
    /// are instances to read it from.
    /// </summary>
    void placementShapeChanged(PlacementShape shape) {
        selectedPlacementShape = shape;
        if(preview != null) {
            if(preview.Length > 0)
                preparePreview(currentId, preview[0].transform.rotation.eulerAngles);
            else
                preparePreview(currentId);
        } else
            preparePreview(currentId);
    }

    /// <summary>
    /// Switches to placing and remembers the prefab and axis choice. Then it rebuilds the preview,
    /// keeping the rotation of any existing instances.
    /// </summary>
    void placeTroopSelectionChanged(GameObject prefab, int id, bool placeForwardDirection) {
        selectedTool = CustomBattleEditorTool.Place;
        currentPlacementPrefab = prefab;
        this.placeForwardDirection = placeForwardDirection;
        if(preview != null) {
            if(preview.Length > 0)
                preparePreview(id, preview[0].transform.rotation.eulerAngles);
            else
                preparePreview(id);
        } else
            preparePreview(id);
    }

    /// <summary>
    /// Objects always lay out along the forward direction, although they are built as single
    /// instances when their id is 100000 or above.
    /// </summary>
    void placeObjectSelectionChanged(GameObject prefab, int id) {
        placeTroopSelectionChanged(prefab, id, true);
    }

    /// <summary>
    /// Throws away any old preview and builds a new one: a single instance for the special ids and
    /// for ids of 100000 and above, or a troop formation sized by the amount slider. The optional
    /// rotation is applied only to troop formations.
    /// </summary>
    void preparePreview(int id, params Vector3[] rotation) {
        if(currentPlacementPrefab == null)
            return;
        if(preview != null) {
            destroyPreview();
        }
        currentId = id;
        if(id == -1 || id == -2 || id == -3 || id == -4) {
            preview = new GameObject[1];
            preview[0] = Instantiate(currentPlacementPrefab);
            preparePreviewObject(preview[0], id);
        } else {
            if(id >= 100000) {
                preview = new GameObject[1];
                preview[0] = Instantiate(currentPlacementPrefab);
                // A castle's trigger colliders are switched off while it is a preview, and the
                // commit in Update switches them back on.
                if(preview[0].GetComponent<Castle>() != null) {
                    preview[0].GetComponentsInChildren<BoxCollider>().Where(n => n.isTrigger == true).ToList().ForEach(n => n.enabled = false);
                }
                preparePreviewObject(preview[0], id);
            } else {
                preview = new GameObject[(int)troopAmountSlider.value];
                for(int i = 0; i < (int)troopAmountSlider.value; i++) {
                    preview[i] = Instantiate(currentPlacementPrefab);
                    preparePreviewObject(preview[i], id);
                }
                if(rotation != null)
                    if(rotation.Length > 0) {
                        for(int i = 0; i < preview.Length; i++) {
                            preview[i].transform.rotation = Quaternion.Euler(rotation[0]);
                        }
                    }
            }
        }
    }

    /// <summary>
    /// Turns a live prefab instance into an inert editor object by removing its camera, controller,
    /// health, body parts, weapons and character controller. A Unit is replaced by a
    /// CustomBattleEditorUnit that keeps the team, the player flag and any saved guard settings;
    /// anything else is tagged with CustomBattleCustomObject. Both tags store the id used for
    /// saving.
    /// </summary>
    void preparePreviewObject(GameObject previewObject, int id, CustomBattleData.CustomBattleObject data = null) {
        if(previewObject.GetComponentInChildren<Camera>() != null) {
            previewObject.GetComponentInChildren<Camera>().gameObject.SetActive(false);
        }
        if(previewObject.GetComponent<CharacterMovementController>() != null) {
            Destroy(previewObject.GetComponent<CharacterMovementController>());
            // Only the player prefab is expected to have a movement controller here. The equipment
            // panel's event is invoked by name 0.5 s later, so the gear handler above runs once
            // this instance has been assigned to player.
            equipmentPanel.Invoke("invokeEventFromOutside", 0.5f);
        }
        if(previewObject.GetComponent<AI>() != null) {
            previewObject.GetComponent<AI>().ignoreCharacterController = true;
        }
        if(previewObject.GetComponent<HealthComponent>() != null) {
            Destroy(previewObject.GetComponent<HealthComponent>());
        }
        if(previewObject.GetComponent<CharacterBodyParts>() != null) {
            Destroy(previewObject.GetComponent<CharacterBodyParts>());
        }
        foreach(var weapon in previewObject.GetComponentsInChildren<Weapon>()) {
            // Start is called by hand before the component is removed, so whatever the weapon sets
            // up in Start still happens even though the component will not survive.
            weapon.Start();
            Destroy(weapon);
        }
        if(previewObject.GetComponent<CharacterController>() != null) {
            Destroy(previewObject.GetComponent<CharacterController>());
        }
        if(previewObject.GetComponent<Unit>() != null) {
            var unitType = previewObject.GetComponent<Unit>().unitType;
            var wasUnitPlayer = previewObject.GetComponent<Unit>().isPlayer;
            Destroy(previewObject.GetComponent<Unit>());
            var unitComponent = previewObject.AddComponent<CustomBattleEditorUnit>();
            unitComponent.id = id;
            unitComponent.unitType = unitType;
            unitComponent.isPlayer = wasUnitPlayer;
            // Data is passed only when loading a file. Fresh placements keep the component's
            // defaults.
            if(data != null) {
                if(data.guardMode) {
                    unitComponent.defaultBehaviour = false;
                    unitComponent.guardMode = true;
                    unitComponent.doubleRange = data.doubleDistance;
                    unitComponent.halfRange = data.halfDistance;
                    unitComponent.quaterRange = data.quarterDistance;
                } else {
                    unitComponent.defaultBehaviour = true;
                }
            }
        } else {
            previewObject.AddComponent<CustomBattleCustomObject>().id = id;
        }
        // A horse or elephant without a rider gets one spawned at its rider spawn point. The
        // rider's weapon is posed at its hold offsets and then removed, so the rider stays inert
        // like the mount.
        if(previewObject.GetComponent<Horse_AI>() != null) {
            if(previewObject.GetComponent<Horse_AI>().rider != null)
                Destroy(previewObject.GetComponent<Horse_AI>().rider.GetComponentInChildren<Weapon>());
            else {
                previewObject.GetComponent<Horse_AI>().rider = Instantiate(previewObject.GetComponent<Horse_AI>().riderPrefab,
previewObject.GetComponent<Horse_AI>().riderSpawnPos.transform.TransformPoint(Vector3.zero),
Quaternion.Euler(previewObject.GetComponent<Horse_AI>().riderRotation));
                previewObject.GetComponent<Horse_AI>().rider.GetComponentInChildren<Weapon>().transform.localPosition =
                    previewObject.GetComponent<Horse_AI>().rider.GetComponentInChildren<Weapon>().defaultHoldPosition;
                previewObject.GetComponent<Horse_AI>().rider.GetComponentInChildren<Weapon>().transform.localRotation =
                    Quaternion.Euler(previewObject.GetComponent<Horse_AI>().rider.GetComponentInChildren<Weapon>().defaultHoldRotation);
                Destroy(previewObject.GetComponent<Horse_AI>().rider.GetComponentInChildren<Weapon>());
            }
        }
        if(previewObject.GetComponent<Elephant_AI>() != null) {
            foreach(var weapon in previewObject.GetComponentsInChildren<Weapon>()) {
                weapon.deactivated = true;
            }
            if(previewObject.GetComponent<Elephant_AI>().rider != null) {
                Destroy(previewObject.GetComponent<Elephant_AI>().rider.GetComponent<CharacterBodyParts>());
                Destroy(previewObject.GetComponent<Elephant_AI>().rider.GetComponent<HealthComponent>());
                Destroy(previewObject.GetComponent<Elephant_AI>().rider.GetComponentInChildren<Weapon>());
            } else {
                previewObject.GetComponent<Elephant_AI>().rider = Instantiate(previewObject.GetComponent<Elephant_AI>().riderPrefab,
previewObject.GetComponent<Elephant_AI>().riderSpawnPos.transform.TransformPoint(Vector3.zero),
Quaternion.Euler(previewObject.GetComponent<Elephant_AI>().riderRotation));
                Destroy(previewObject.GetComponent<Elephant_AI>().rider.GetComponent<CharacterBodyParts>());
                Destroy(previewObject.GetComponent<Elephant_AI>().rider.GetComponent<HealthComponent>());
                Destroy(previewObject.GetComponent<Elephant_AI>().rider.GetComponentInChildren<Weapon>());
            }
        }
    }

    /// <summary>
    /// Riders and crews are separate objects, so they are destroyed before their owner.
    /// </summary>
    void destroyPreview() {
        if(preview == null)
            return;
        for(int i = 0; i < preview.Length; i++) {
            if(preview[i].GetComponent<Horse_AI>() != null) {
                Destroy(preview[i].GetComponent<Horse_AI>().rider);
            }
            if(preview[i].GetComponent<Elephant_AI>() != null) {
                Destroy(preview[i].GetComponent<Elephant_AI>().rider);
            }
            if(preview[i].GetComponent<Catapult_AI>() != null) {
                Destroy(preview[i].GetComponent<Catapult_AI>().controlUnit.gameObject);
            }
            if(preview[i].GetComponent<Ballista_AI>() != null) {
                Destroy(preview[i].GetComponent<Ballista_AI>().controlUnit.gameObject);
            }
            if(preview[i].GetComponent<Hwacha_AI>() != null) {
                Destroy(preview[i].GetComponent<Hwacha_AI>().controlUnit.gameObject);
            }
            if(preview[i].GetComponent<Mortar_AI>() != null) {
                Destroy(preview[i].GetComponent<Mortar_AI>().controlUnit.gameObject);
            }
            Destroy(preview[i]);
        }
        preview = null;
    }

    void unitTypeSwitchChanged(bool isLeft) {
        if(isLeft) {
            enemyScrollView.SetActive(true);
            allyScrollView.SetActive(false);
        } else {
            enemyScrollView.SetActive(false);
            allyScrollView.SetActive(true);
        }
    }

    /// <summary>
    /// Pops the newest record. Place records destroy the stored instances together with their
    /// riders and crews. Removed records spawn each id again at its stored pose and prepare it; ids
    /// missing from the dictionary are skipped. Records of any other action are discarded without
    /// effect.
    /// </summary>
    void revertStep() {
        if(undoData.Count > 0) {
            var undo = undoData[undoData.Count - 1];
            undoData.RemoveAt(undoData.Count - 1);
            if(undo.action == TroopPlacementUndoData.TroopPlacementAction.Place) {
                for(int i = 0; i < undo.troops.Length; i++) {
                    // Riders and crews are separate objects, so they go with their mount or machine.
                    if(undo.troops[i] != null) {
                        if(undo.troops[i].GetComponent<Horse_AI>() != null)
                            Destroy(undo.troops[i].GetComponent<Horse_AI>().rider);
                        if(undo.troops[i].GetComponent<Elephant_AI>() != null)
                            Destroy(undo.troops[i].GetComponent<Elephant_AI>().rider);
                        if(undo.troops[i].GetComponent<Catapult_AI>() != null && undo.troops[i].GetComponent<Catapult_AI>().controlUnit != null)
                            Destroy(undo.troops[i].GetComponent<Catapult_AI>().controlUnit.gameObject);
                        if(undo.troops[i].GetComponent<Ballista_AI>() != null && undo.troops[i].GetComponent<Ballista_AI>().controlUnit != null)
                            Destroy(undo.troops[i].GetComponent<Ballista_AI>().controlUnit.gameObject);
                        if(undo.troops[i].GetComponent<Hwacha_AI>() != null && undo.troops[i].GetComponent<Hwacha_AI>().controlUnit != null)
                            Destroy(undo.troops[i].GetComponent<Hwacha_AI>().controlUnit.gameObject);
                        if(undo.troops[i].GetComponent<Mortar_AI>() != null && undo.troops[i].GetComponent<Mortar_AI>().controlUnit != null)
                            Destroy(undo.troops[i].GetComponent<Mortar_AI>().controlUnit.gameObject);
                    }
                    Destroy(undo.troops[i]);
                }
            }
            if(undo.action == TroopPlacementUndoData.TroopPlacementAction.Removed) {
                Dictionary<int, GameObject> troopDictionary = getTroopDictionary();
                for(int i = 0; i < undo.ids.Length; i++) {
                    GameObject prefab;
                    var found = troopDictionary.TryGetValue(undo.ids[i], out prefab);
                    if(found) {
                        var spawned = Instantiate(prefab, undo.positions[i], undo.rotations[i]);
                        preparePreviewObject(spawned, undo.ids[i]);
                    }
                }

            }
        }
    }

    /// <summary>
    /// Loading finishes in doLoadCustomBattle, once the browser raises onFileOpen.
    /// </summary>
    public void loadCustomBattle() {
        fileBrowser.gameObject.SetActive(true);
        fileBrowser.Init(true);
    }

    /// <summary>
    /// Saving finishes in doSaveCurrentGame, once the browser raises onFileCreated.
    /// </summary>
    public void saveCurrentGame() {
        fileBrowser.gameObject.SetActive(true);
        fileBrowser.Init(false);
    }

    /// <summary>
    /// Parses the file before touching the scene, so a file that cannot be read leaves the current
    /// battle intact. Only after success does it clear every unit, custom object and special object
    /// and rebuild from the data. Any exception shows an error and keeps the browser open with the
    /// old path.
    /// </summary>
    public void doLoadCustomBattle(string path) {
        try {
            // With XmlResolver set to null, no external resources referenced by the document are
            // fetched.
            using(XmlReader reader = new XmlTextReader(path) { XmlResolver = null }) {
                var serializer = new XmlSerializer(typeof(CustomBattleData), new Type[] { typeof(CustomBattleData.CustomBattleObject), typeof(CustomBattleData.CustomTerrainData) });

                // CanDeserialize only checks that the root element matches CustomBattleData;
                // malformed content below it throws and lands in the catch.
                if(!serializer.CanDeserialize(reader)) {
                    messageSystem.showMessage("The selected file is not valid!", 3f);
                    return;
                }
                var loadedData = (CustomBattleData)serializer.Deserialize(reader);
                // Riders and crews are destroyed explicitly because they are separate objects and
                // would otherwise remain after their owners are gone.
                foreach(var unit in FindObjectsOfType<CustomBattleEditorUnit>()) {
                    if(unit.GetComponent<Horse_AI>() != null) {
                        Destroy(unit.GetComponent<Horse_AI>().rider);
                    }
                    if(unit.GetComponent<Elephant_AI>() != null) {
                        Destroy(unit.GetComponent<Elephant_AI>().rider);
                    }
                    if(unit.GetComponent<Catapult_AI>() != null) {
                        Destroy(unit.GetComponent<Catapult_AI>().controlUnit.gameObject);
                    }
                    if(unit.GetComponent<Ballista_AI>() != null) {
                        Destroy(unit.GetComponent<Ballista_AI>().controlUnit.gameObject);
                    }
                    if(unit.GetComponent<Hwacha_AI>() != null) {
                        Destroy(unit.GetComponent<Hwacha_AI>().controlUnit.gameObject);
                    }
                    if(unit.GetComponent<Mortar_AI>() != null) {
                        Destroy(unit.GetComponent<Mortar_AI>().controlUnit.gameObject);
                    }
                    Destroy(unit.gameObject);
                }
                foreach(var unit in FindObjectsOfType<CustomBattleCustomObject>()) {
                    Destroy(unit.gameObject);
                }
                if(player != null)
                    Destroy(player);
                if(targetMarker != null)
                    Destroy(targetMarker);
                if(king != null)
                    Destroy(king);
                loadFromData(loadedData);
            }
        }
        catch {
            messageSystem.showMessage("An error occured!\nPlease check the selected file", 3f);
            return;
        }
        fileBrowser.gameObject.SetActive(false);
        currentSavePath = path;
    }

    /// <summary>
    /// Stores the path first, so later Saves overwrite the same file without asking. StreamWriter
    /// replaces any existing content, and write failures are not caught here.
    /// </summary>
    private void doSaveCurrentGame(string path) {
        currentSavePath = path;
        CustomBattleData data = getCurrentBattleData(path);

        using(StreamWriter writer = new StreamWriter(path)) {
            var serializer = new XmlSerializer(typeof(CustomBattleData), new Type[] { typeof(CustomBattleData.CustomBattleObject), typeof(CustomBattleData.CustomTerrainData) });
            serializer.Serialize(writer, data);
        }
        fileBrowser.gameObject.SetActive(false);
        messageSystem.showMessage("Game saved at:\n" + path, 3f);
    }

    /// <summary>
    /// Builds the saved record from the scene and the UI. The name is the file name without
    /// extension, so ".../Siege.xml" becomes "Siege", and the date has no time part. Units keep
    /// their guard flags, custom objects also keep their scale, and the record also holds the
    /// camera pose and the player's equipment.
    /// </summary>
    CustomBattleData getCurrentBattleData(string path) {
        string name = Path.GetFileNameWithoutExtension(path);
        DateTime creationDate = DateTime.Now.Date;
        bool spectateOnly = spectateOnlyToggle.isOn;
        bool teamkillEnabled = teamkillEnabledToggle.isOn;
        int gamemode = gamemodeDropdown.value;

        List<CustomBattleData.CustomBattleObject> objects = new List<CustomBattleData.CustomBattleObject>();
        foreach(var unit in FindObjectsOfType<CustomBattleEditorUnit>()) {
            CustomBattleData.CustomBattleObject data = new CustomBattleData.CustomBattleObject(
                unit.id,
                new SerializableVector3(unit.transform.position),
                new SerializableVector3(unit.transform.rotation.eulerAngles),
                unit.guardMode, unit.doubleRange, unit.halfRange, unit.quaterRange
                );
            objects.Add(data);
        }
        foreach(var unit in FindObjectsOfType<CustomBattleCustomObject>()) {
            objects.Add(new CustomBattleData.CustomBattleObject(
                unit.id,
                (SerializableVector3)unit.transform.position,
                (SerializableVector3)unit.transform.rotation.eulerAngles,
                (SerializableVector3)unit.transform.localScale));
        }

        bool flatTerrain = flatTerrainToggle.isOn;
        bool placeGrass = grassToggle.isOn;
        bool placeRocks = rocksToggle.isOn;
        bool placeTrees = treesToggle.isOn;
        CustomBattleData.CustomTerrainData.TerrainType terrainType = (CustomBattleData.CustomTerrainData.TerrainType)terrainTypeDropdown.value;
        var terrainData = new CustomBattleData.CustomTerrainData(flatTerrain, placeGrass, placeRocks, placeTrees,
            currentSeed, terrainType, weatherToggle.isOn);
        return new CustomBattleData(name, path, creationDate, spectateOnly, teamkillEnabled, gamemode, objects.ToArray(), terrainData) {
            weaponPrefabIndex = equipmentPanel.w_Index,
            shieldPrefabIndex = equipmentPanel.s_Index,
            cameraPosition = Camera.main.transform.position,
            cameraRotation = Camera.main.transform.rotation,
            useHelmet = equipmentPanel.useHelmet,
            useChestPlate = equipmentPanel.useChestPlate,
            useHeavyChestPlate = equipmentPanel.useHeavyChestPlate,
            useArmPlate = equipmentPanel.useArmPlate,
            useLegPlate = equipmentPanel.useLegPlate
        };
    }

    /// <summary>
    /// Merges both databases into one id-to-prefab map and skips entries without a prefab.
    /// Dictionary.Add throws on a repeated id, so ids must be unique across the two databases
    /// together.
    /// </summary>
    public static Dictionary<int, GameObject> getTroopDictionary() {
        Dictionary<int, GameObject> troopDictionary = new Dictionary<int, GameObject>();
        EnemyDatabase enemyDatabase = (EnemyDatabase)Resources.Load("CustomAssets/EnemyDatabase");
        foreach(var item in enemyDatabase.enemies) {
            if(item.prefab != null) {
                troopDictionary.Add(item.id, item.prefab);
            }
        }
        ObjectDatabase objectDatabase = (ObjectDatabase)Resources.Load("CustomAssets/ObjectDatabase");
        foreach(var item in objectDatabase.objects) {
            if(item.prefab != null) {
                troopDictionary.Add(item.id, item.prefab);
            }
        }
        return troopDictionary;
    }

    /// <summary>
    /// Restores settings and objects from saved data. The order matters: spectate mode and gamemode
    /// are set before the player and marker are spawned, so those controls' listeners cannot delete
    /// the freshly loaded objects.
    /// </summary>
    public void loadFromData(CustomBattleData data) {
        if(!string.IsNullOrEmpty(data.path)) {
            currentSavePath = data.path;
        }
        Dictionary<int, GameObject> troopDictionary = getTroopDictionary();

        // Assigning isOn or value raises the controls' listeners when the value changes, so the
        // terrain toggles below can each trigger a rebuild with the old seed before the final
        // rebuild.
        if(data.spectateOnly)
            spectateOnlyToggle.isOn = true;
        else
            spectateOnlyToggle.isOn = false;

        if(data.teamkillEnabled)
            teamkillEnabledToggle.isOn = true;
        else
            teamkillEnabledToggle.isOn = false;

        gamemodeDropdown.value = data.gamemodeIndex;

        for(int i = 0; i < data.objects.Length; i++) {
            // The special ids are spawned from their dedicated prefabs and stored in the matching
            // fields. Every other id goes through the dictionary, and unknown ids are only
            // printed.
            if(data.objects[i].id == -1) {
                var spawned = Instantiate(targetMarkerPrefab, data.objects[i].pos.UnityVector3, Quaternion.Euler(data.objects[i].rot.UnityVector3));
                preparePreviewObject(spawned, data.objects[i].id);
                targetMarker = spawned;
            } else if(data.objects[i].id == -2) {
                var spawned = Instantiate(playerPrefab, data.objects[i].pos.UnityVector3, Quaternion.Euler(data.objects[i].rot.UnityVector3));
                preparePreviewObject(spawned, data.objects[i].id);
                player = spawned;
            } else if(data.objects[i].id == -4) {
                var spawned = Instantiate(kingPrefab, data.objects[i].pos.UnityVector3, Quaternion.Euler(data.objects[i].rot.UnityVector3));
                preparePreviewObject(spawned, data.objects[i].id);
                king = spawned;
            } else {
                GameObject prefab;
                var found = troopDictionary.TryGetValue(data.objects[i].id, out prefab);
                if(found) {
                    var spawned = Instantiate(prefab, data.objects[i].pos.UnityVector3, Quaternion.Euler(data.objects[i].rot.UnityVector3));
                    if(spawned.GetComponent<Castle>() != null) {
                        var trees = GameObject.FindGameObjectsWithTag("Tree");
                        for(int j = 0; j < trees.Length; j++) {
                            if(Vector3.Distance(spawned.transform.position, trees[j].transform.position) < 75) {
                                Destroy(trees[j]);
                            }
                        }
                    }
                    // The saved record is passed along so the unit's guard mode and range flags
                    // are restored.
                    preparePreviewObject(spawned, data.objects[i].id, data.objects[i]);
                } else {
                    print("Error at Id: " + data.objects[i].id);
                }
            }
        }


        if(data.terrainData.flat)
            flatTerrainToggle.isOn = true;
        else
            flatTerrainToggle.isOn = false;

        if(data.terrainData.placeGrass)
            grassToggle.isOn = true;
        else
            grassToggle.isOn = false;

        if(data.terrainData.placeRocks)
            rocksToggle.isOn = true;
        else
            rocksToggle.isOn = false;

        if(data.terrainData.placeTrees)
            treesToggle.isOn = true;
        else
            treesToggle.isOn = false;


        if(data.terrainData.flat)
            flatTerrainToggle.isOn = true;
        else
            flatTerrainToggle.isOn = false;

        if(data.terrainData.weather)
            weatherToggle.isOn = true;
        else
            weatherToggle.isOn = false;

        terrainTypeDropdown.value = (int)data.terrainData.terrainType;
        // The seed must be assigned before the explicit rebuild below, so the loaded layout's
        // terrain is reproduced exactly.
        currentSeed = data.terrainData.seed;

        requestTerrainRebuild();

        // Loaded castles clear nearby trees again, after the final rebuild.
        foreach(var castle in FindObjectsOfType<Castle>()) {
            var trees = GameObject.FindGameObjectsWithTag("Tree");
            for(int j = 0; j < trees.Length; j++) {
                if(Vector3.Distance(castle.transform.position, trees[j].transform.position) < 75) {
                    Destroy(trees[j]);
                }
            }
        }

        // The equipment switch is set from the weapon's type before the weapon is chosen by name.
        // A missing weapon or shield selects none, and UpdateVisuals applies the result.
        WeaponDatabase.Weapon.WType weaponTypeToSelect = EquipmentPanel.getWeaponTypeFromIndex(data.weaponPrefabIndex);
        if(weaponTypeToSelect == WeaponDatabase.Weapon.WType.Melee) {
            equipmentPanel.uiSwitch.setValue(0);
        } else if(weaponTypeToSelect == WeaponDatabase.Weapon.WType.Distance) {
            equipmentPanel.uiSwitch.setValue(1);
        } else if(weaponTypeToSelect == WeaponDatabase.Weapon.WType.Siege) {
            equipmentPanel.uiSwitch.setValue(2);
        }

        var weapon = EquipmentPanel.getWeaponFromIndex(data.weaponPrefabIndex);
        if(weapon != null) {
            equipmentPanel.trySelectWeaponByName(weapon.name);
        } else {
            equipmentPanel.trySelectNoneWeapon();
        }
        var shield = EquipmentPanel.getShieldFromIndex(data.shieldPrefabIndex);
        if(shield != null) {
            equipmentPanel.trySelectShieldByName(shield.name);
        } else {
            equipmentPanel.trySelectNoneShield();
        }

        equipmentPanel.helmetToggle.isOn = data.useHelmet;
        equipmentPanel.chestPlateToggle.isOn = data.useChestPlate;
        equipmentPanel.heavyChestPlateToggle.isOn = data.useHeavyChestPlate;
        equipmentPanel.armPlateToggle.isOn = data.useArmPlate;
        equipmentPanel.legPlateToggle.isOn = data.useLegPlate;

        equipmentPanel.UpdateVisuals();
    }

    /// <summary>
    /// An undo record. Place records fill troops, positions and rotations, while Removed records
    /// fill ids, positions and rotations; the other array stays null. revertStep acts only on Place
    /// and Removed.
    /// </summary>
    public class TroopPlacementUndoData {
        public GameObject[] troops;
        public Vector3[] positions;
        public Quaternion[] rotations;
        public TroopPlacementAction action;
        public int[] ids;
        public enum TroopPlacementAction { Place, Move, Rotated, Removed }

        public TroopPlacementUndoData(GameObject[] troops, Vector3[] positions, Quaternion[] rotations, TroopPlacementAction action) {
            this.troops = troops;
            this.positions = positions;
            this.rotations = rotations;
            this.action = action;
        }

        /// <summary>
        /// Used for removals, where the objects no longer exist and can only be rebuilt from their
        /// ids and poses.
        /// </summary>
        public TroopPlacementUndoData(Vector3[] positions, Quaternion[] rotations, TroopPlacementAction action, int[] ids) {
            this.positions = positions;
            this.rotations = rotations;
            this.action = action;
            this.ids = ids;
        }

        public TroopPlacementUndoData() {
        }
    }
}
