/*
 * Runs a Conquest match. setUpGame builds the map from the static ConquestData settings, picks a
 * unit prefab for each team slot, places every unit and the human character, then starts two
 * coroutines. Update copies flag capture state and ticket counts into the UI each frame and ends
 * the game when a side runs out of tickets, while slowUpdate drains tickets once per second for
 * each held flag. respawnUpdate watches every unit slot and the human character, and respawnPlayer
 * recreates whatever is gone after the respawn delay. Every spawn goes through placePlayer, which
 * charges one ticket and prefers a point near a stable owned flag over the team's base spawn
 * points.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using static CustomBattleData;
using System.Linq;
using System.Xml.Schema;

public class ConquestGamePanel : MonoBehaviour {

    #region Variables

    #region UI Variables
    /// <summary>
    /// Pairs an inspector slider with a map flag; the flag is filled in by setUpGame, not in the
    /// inspector.
    /// </summary>
    [System.Serializable]
    public class ConquestFlagProgressBundle
    {
        public ConquestFlag flag;
        public Slider progressbar;
    }

    /// <summary>
    /// Entries are bound to the map's flags by index in setUpGame, so there must be at least as
    /// many as the map has flags. Update, slowUpdate and getRandomPointAtFlag loop over this whole
    /// array, so every entry needs a flag.
    /// </summary>
    [Header("UI")]
    public ConquestFlagProgressBundle[] flags;
    public Color neutralColor;
    public Color blueColor;
    public Color redColor;
    public Text blueTicketsText;
    public Text redTicketsText;
    public Image blueTicketsProgressbar;
    public Image redTicketsProgressbar;
    public Image currentFlagProgressbar;
    #endregion

    #region Visual Variables
    [Header("Visuals")]
    public Material neutralFlagMaterial;
    public Material blueFlagMaterial;
    public Material redFlagMaterial;
    #endregion

    #region Mechanics Variables
    /// <summary>
    /// Both ticket counts are reset to ConquestData.tickets at the end of setUpGame. After that
    /// they drop by one per spawn and by one per second for each flag the other side holds, and
    /// zero or below ends the match.
    /// </summary>
    [Header("Mechanics")]
    public int blueTickets;
    public int redTickets;
    /// <summary>
    /// World positions of the base spawn markers, in shuffled order. They are used one after
    /// another through the spawn index fields and reshuffled once the last one has been taken.
    /// </summary>
    Vector3[] spawnPoints_blue;
    Vector3[] spawnPoints_red;
    Vector3 hillPoint;

    /// <summary>
    /// Prefab chosen for each team slot, not a live instance. Respawns instantiate from the same
    /// slot, so a slot keeps its unit type for the whole match.
    /// </summary>
    GameObject[] bluePlayers;
    GameObject[] redPlayers;
    /// <summary>
    /// Live AI instances per slot. respawnUpdate treats a null or Unit-less entry as dead.
    /// </summary>
    GameObject[] cbp;
    GameObject[] crp;
    GameObject player;

    /// <summary>
    /// Maximum horizontal distance from a flag's position for a flag spawn point.
    /// </summary>
    public const float flagDistance = 20;

    public GameObject playerWeaponPrefab;
    #endregion

    #region Component Variables
    [Header("SceneObjects")]
    public TimeController tc;
    public GameObject respawnPanel;
    public RandomEnvironmentGenerator environmentGenerator;
    public UnitManager unitManager;
    public Slider respawnProgressbar;
    #endregion

    #region Private Variables
    /// <summary>
    /// Index of the next base spawn point to use for each side; reset to 0 after a reshuffle.
    /// </summary>
    private int blueSpawnPointIndex;
    private int redSpawnPointIndex;
    private bool[] cbpr;    // cbpr - Coroutine running flags for blue allied enemies
    private bool[] crpr;    // crpr - Coroutine running flags for red enemies
    private bool pr;        // pr - Player respawn coroutine running flag
    #endregion

    #endregion

    #region Helper Classes
    #endregion

    private void Start()
    {
        setUpGame();
    }

    /// <summary>
    /// Order matters here. Time is stopped while the map is generated and set back to scale 1 only
    /// at the end. Tickets are assigned after the initial placements, so those placePlayer calls
    /// end up costing nothing. respawnUpdate must start after cbp and crp exist, because it sizes
    /// its running-flag arrays from them.
    /// </summary>
    private void setUpGame()
    {
        tc.stopTime();

        //Build map ground
        ConquestMap map = Instantiate(ConquestData.mapPrefab, Vector3.zero, ConquestData.mapPrefab.transform.rotation).GetComponent<ConquestMap>();
        // The spawn raycast in getRandomPointAtFlag only hits this layer.
        map.gameObject.layer = LayerMask.NameToLayer("TerrainPlane");

        // Each generator gets its own seed from -100000 to 99999, since the upper bound of Next is
        // exclusive.
        environmentGenerator.createGrass(map.gameObject, new System.Random().Next(-100000, 100000), true, map.terrainType, (int)map.environmentSize.x, (int)map.environmentSize.y, 1000, new bool[] {true});
        environmentGenerator.createSmallStones(map.gameObject, new System.Random().Next(-100000, 100000), true, CustomTerrainData.TerrainType.Grassland, (int)map.environmentSize.x, (int)map.environmentSize.y, 200, new bool[] { true });

        // Seeds Unity's Random with a fresh value, so unit picks and flag spawn offsets differ
        // between matches.
        Random.seed = new System.Random().Next(-100000, 100000);

        //Get helper points and flags
        spawnPoints_blue = new Vector3[map.blueBaseSpawnPoints.Length];
        spawnPoints_red = new Vector3[map.redBaseSpawnPoints.Length];

        for(int i = 0; i < map.blueBaseSpawnPoints.Length; i++)
        {
            // TransformPoint(Vector3.zero) turns each marker's local origin into its world
            // position.
            spawnPoints_blue[i] = map.blueBaseSpawnPoints[i].transform.TransformPoint(Vector3.zero);
        }

        for (int i = 0; i < map.redBaseSpawnPoints.Length; i++)
        {
            spawnPoints_red[i] = map.redBaseSpawnPoints[i].transform.TransformPoint(Vector3.zero);
        }

        for(int i = 0; i < map.flags.Length; i++)
        {
            // Binds UI slider i to map flag i.
            flags[i].flag = map.flags[i];
        }

        spawnPoints_blue = spawnPoints_blue.shuffleArray<Vector3>();
        spawnPoints_red = spawnPoints_red.shuffleArray<Vector3>();

        //Spawn players
        bluePlayers = new GameObject[ConquestData.playerAmountPerTeam];
        redPlayers = new GameObject[ConquestData.playerAmountPerTeam];

        // Both team branches below read the Conquest unit lists from this database.
        EnemyDatabase db = Resources.Load<EnemyDatabase>("CustomAssets/EnemyDatabase");

        // Fair units on both sides
        if (ConquestData.fairTeams)
        {
            // Fair teams: red mirrors each blue pick by prefab name where a matching unit exists.
            for(int i = 0; i < ConquestData.playerAmountPerTeam; i++)
            {
                EnemyDatabase.EnemyDatabaseEnemy e = db.getConquestBlueUnits()[Random.Range(0, db.getConquestBlueUnits().Length)];

                if (ConquestData.infantryOnly)
                {
                    // Rerolls until the name has no "Horse". The list needs at least one such
                    // unit, or this loop never ends.
                    while (e.prefab.name.Contains("Horse"))
                    {
                        e = db.getConquestBlueUnits()[Random.Range(0, db.getConquestBlueUnits().Length)];
                    }
                }

                bluePlayers[i] = e.prefab;

                // Looks for the red counterpart by name; for example, a blue prefab "ArcherAlly"
                // matches a red prefab "ArcherEnemy".
                e = db.getConquestRedUnits().FirstOrDefault(n => n.prefab.name == e.prefab.name.Replace("Ally", "Enemy"));

                // No mirrored unit exists, so red falls back to a random pick under the same
                // infantry filter.
                if(e == null)
                {
                    e = db.getConquestRedUnits()[Random.Range(0, db.getConquestRedUnits().Length)];

                    if (ConquestData.infantryOnly)
                    {
                        while (e.prefab.name.Contains("Horse"))
                        {
                            e = db.getConquestRedUnits()[Random.Range(0, db.getConquestRedUnits().Length)];
                        }
                    }

                    redPlayers[i] = e.prefab;
                }
                else
                {
                    redPlayers[i] = e.prefab;
                }
            }
        }
        // Units are random for both teams
        else
        {
            // Random teams: each side rolls its own unit for every slot.
            for(int i = 0; i < ConquestData.playerAmountPerTeam; i++)
            {
                EnemyDatabase.EnemyDatabaseEnemy e = db.getConquestBlueUnits()[Random.Range(0, db.getConquestBlueUnits().Length)];

                if (ConquestData.infantryOnly)
                {
                    while (e.prefab.name.Contains("Horse"))
                    {
                        e = db.getConquestBlueUnits()[Random.Range(0, db.getConquestBlueUnits().Length)];
                    }
                }

                bluePlayers[i] = e.prefab;

                e = db.getConquestRedUnits()[Random.Range(0, db.getConquestRedUnits().Length)];

                if (ConquestData.infantryOnly)
                {
                    while (e.prefab.name.Contains("Horse"))
                    {
                        e = db.getConquestRedUnits()[Random.Range(0, db.getConquestRedUnits().Length)];
                    }
                }

                redPlayers[i] = e.prefab;
            }
        }

        //Spawn random players
        cbp = new GameObject[bluePlayers.Length - 1];
        // Blue gets one AI fewer than the team size because the human fills that place. With 5 per
        // team, bluePlayers[0..3] spawn as AI and bluePlayers[4] is never instantiated, while red
        // spawns all 5.
        crp = new GameObject[redPlayers.Length];

        for(int i = 0; i < cbp.Length; i++)
        {
            // Instantiated far off the map; placePlayer then moves it onto a spawn point.
            cbp[i] = Instantiate(bluePlayers[i], new Vector3(10000, 10000, 10000), bluePlayers[i].transform.rotation);
            placePlayer(cbp[i]);
        }

        for(int i = 0; i < crp.Length; i++)
        {
            crp[i] = Instantiate(redPlayers[i], new Vector3(10000, 10000, 10000), redPlayers[i].transform.rotation);
            placePlayer(crp[i]);
        }


        //Spawn player
        player = Instantiate(Resources.Load<GameObject>("Prefabs/Character"), new Vector3(10000, 10000, 10000), Quaternion.identity);
        // placePlayer recognises this object by its CharacterMovementController and spawns it on
        // the blue side.
        placePlayer(player);

        //Game setup
        respawnPanel.SetActive(false);

        // Overwrites the decrements made by the placements above.
        blueTickets = ConquestData.tickets;
        redTickets = ConquestData.tickets;

        tc.setTimeScale(1);

        StartCoroutine(slowUpdate());
        StartCoroutine(respawnUpdate());

        unitManager.StartWork();
    }

    // Update is called once per frame
    void Update () {
        bool playerAtNoFlag = true;

        for(int i = 0; i < flags.Length; i++)
        {
            // Uses the magnitude of captureState, so the slider shows capture progress whatever
            // its sign.
            flags[i].progressbar.value = Mathf.Abs(flags[i].flag.captureState);

            switch (flags[i].flag.owner)
            {
                case ConquestFlag.Owner.Neutral:
                    flags[i].progressbar.fillRect.GetComponent<Image>().color = neutralColor;
                    break;
                case ConquestFlag.Owner.Blue:
                    flags[i].progressbar.fillRect.GetComponent<Image>().color = blueColor;
                    break;
                case ConquestFlag.Owner.Red:
                    flags[i].progressbar.fillRect.GetComponent<Image>().color = redColor;
                    break;
            }

            // If the player is in range of more than one flag, the last one in the array sets the
            // current-flag bar.
            if (flags[i].flag.playerIsInRange)
            {
                playerAtNoFlag = false;

                currentFlagProgressbar.transform.parent.gameObject.SetActive(true);

                currentFlagProgressbar.fillAmount = Mathf.Abs(flags[i].flag.captureState);

                switch (flags[i].flag.owner)
                {
                    case ConquestFlag.Owner.Neutral:
                        currentFlagProgressbar.GetComponent<Image>().color = neutralColor;
                        break;
                    case ConquestFlag.Owner.Blue:
                        currentFlagProgressbar.GetComponent<Image>().color = blueColor;
                        break;
                    case ConquestFlag.Owner.Red:
                        currentFlagProgressbar.GetComponent<Image>().color = redColor;
                        break;
                }
            }
        }

        // Hides the current-flag bar once no flag reports the player in range.
        if (playerAtNoFlag)
        {
            currentFlagProgressbar.transform.parent.gameObject.SetActive(false);
        }

        blueTicketsText.text = blueTickets.ToString();
        // The float cast avoids integer division; for example, 150 of 300 tickets gives 0.5, not
        // 0.
        blueTicketsProgressbar.fillAmount = blueTickets / (float)ConquestData.tickets;

        redTicketsText.text = redTickets.ToString();
        redTicketsProgressbar.fillAmount = redTickets / (float)ConquestData.tickets;

        // Blue is checked first, so if both sides hit zero in the same frame, red is declared the
        // winner.
        if(blueTickets <= 0)
        {
            FindObjectOfType<EndGamePanel>().endGame("Red guys win!", FindObjectOfType<EndGamePanel>().redWinColor);
        }
        else if(redTickets <= 0)
        {
            FindObjectOfType<EndGamePanel>().endGame("Blue guys win!", FindObjectOfType<EndGamePanel>().blueWinColor);
        }
    }

    /// <summary>
    /// Every second, each blue-held flag takes one red ticket and each red-held flag takes one blue
    /// ticket. For example, with blue holding 2 flags and red holding 1, red loses 2 and blue loses
    /// 1 per second. Neutral flags cost nothing.
    /// </summary>
    private IEnumerator slowUpdate()
    {
        for(;;)
        {
            for(int i = 0; i < flags.Length; i++)
            {
                if(flags[i].flag.owner == ConquestFlag.Owner.Blue)
                {
                    redTickets--;
                }
                else if(flags[i].flag.owner == ConquestFlag.Owner.Red)
                {
                    blueTickets--;
                }
            }

            yield return new WaitForSeconds(1);
        }
    }

    #region Spawning/Respawning

    /// <summary>
    /// The object is sorted three ways: one with a CharacterMovementController is the human (blue);
    /// otherwise Unit.unitType chooses blue or red. Every call costs that side one ticket.
    /// </summary>
    private void placePlayer(GameObject player)
    {
        if (player.GetComponent<CharacterMovementController>() != null)
        {
            blueTickets--;

            // Starts at the current base point; a flag point found below replaces it.
            player.transform.position = spawnPoints_blue[blueSpawnPointIndex];
            player.transform.Rotate(0, 180, 0);

            // Give weapon if player spawns without one
            if (  player.GetComponent<CharacterMovementController>().currentWeapon == null && ConquestData.weaponPrefab != null)
            {
                // Equips the menu-chosen weapon only if the character has none yet; the shield
                // below follows the same rule.
                GameObject newWeapon = Instantiate(ConquestData.weaponPrefab);
                newWeapon.transform.localScale = new Vector3(100, 100, 100);
                player.GetComponent<CharacterMovementController>().pickupWeapon(newWeapon.GetComponent<Weapon>());
            }

            if (player.GetComponent<CharacterMovementController>().selectedShield == null && ConquestData.shieldPrefab != null)
            {
                GameObject newShield = Instantiate(ConquestData.shieldPrefab);
                player.GetComponent<CharacterMovementController>().pickupShield(newShield.GetComponent<Shield>());
            }

            // Give armour if player spawns without
            GameObject[] armors = Resources.Load<GameObjectDatabase>("CustomAssets/ArmorDatabase").objects;

            // The armor database order is fixed by these indices: 0 helmet, 1 chest plate, 2 heavy
            // chest plate, 3/4 right/left arm, 5/6 right/left leg. Each enabled piece is parented
            // to its bone and reset to its Armor default local pose at scale 1.
            if (ConquestData.useHelmet)
            {
                GameObject newHelmet = Instantiate(armors[0]);
                newHelmet.transform.SetParent(player.GetComponent<CharacterArmorBones>().head_end.transform);
                newHelmet.transform.localPosition = newHelmet.GetComponent<Armor>().defaultPosition;
                newHelmet.transform.localRotation = Quaternion.Euler(newHelmet.GetComponent<Armor>().defaultRotation);
                newHelmet.transform.localScale = new Vector3(1, 1, 1);
            }

            if (ConquestData.useChestPlate)
            {
                GameObject newChestplate = Instantiate(armors[1]);
                newChestplate.transform.SetParent(player.GetComponent<CharacterArmorBones>().middle.transform);
                newChestplate.transform.localPosition = newChestplate.GetComponent<Armor>().defaultPosition;
                newChestplate.transform.localRotation = Quaternion.Euler(newChestplate.GetComponent<Armor>().defaultRotation);
                newChestplate.transform.localScale = new Vector3(1, 1, 1);
            }

            if (ConquestData.useHeavyChestPlate)
            {
                GameObject newChestplate = Instantiate(armors[2]);
                newChestplate.transform.SetParent(player.GetComponent<CharacterArmorBones>().middle.transform);
                newChestplate.transform.localPosition = newChestplate.GetComponent<Armor>().defaultPosition;
                newChestplate.transform.localRotation = Quaternion.Euler(newChestplate.GetComponent<Armor>().defaultRotation);
                newChestplate.transform.localScale = new Vector3(1, 1, 1);
            }

            if (ConquestData.useArmPlate)
            {
                GameObject newRightPiece = Instantiate(armors[3]);
                newRightPiece.transform.SetParent(player.GetComponent<CharacterArmorBones>().rightArm.transform);
                newRightPiece.transform.localPosition = newRightPiece.GetComponent<Armor>().defaultPosition;
                newRightPiece.transform.localRotation = Quaternion.Euler(newRightPiece.GetComponent<Armor>().defaultRotation);
                newRightPiece.transform.localScale = new Vector3(1, 1, 1);

                GameObject newLeftPiece = Instantiate(armors[4]);
                newLeftPiece.transform.SetParent(player.GetComponent<CharacterArmorBones>().leftArm.transform);
                newLeftPiece.transform.localPosition = newLeftPiece.GetComponent<Armor>().defaultPosition;
                newLeftPiece.transform.localRotation = Quaternion.Euler(newLeftPiece.GetComponent<Armor>().defaultRotation);
                newLeftPiece.transform.localScale = new Vector3(1, 1, 1);
            }

            if (ConquestData.useLegPlate)
            {
                GameObject newRightPiece = Instantiate(armors[5]);
                newRightPiece.transform.SetParent(player.GetComponent<CharacterArmorBones>().rightLeg.transform);
                newRightPiece.transform.localPosition = newRightPiece.GetComponent<Armor>().defaultPosition;
                newRightPiece.transform.localRotation = Quaternion.Euler(newRightPiece.GetComponent<Armor>().defaultRotation);
                newRightPiece.transform.localScale = new Vector3(1, 1, 1);

                GameObject newLeftPiece = Instantiate(armors[6]);
                newLeftPiece.transform.SetParent(player.GetComponent<CharacterArmorBones>().leftLeg.transform);
                newLeftPiece.transform.localPosition = newLeftPiece.GetComponent<Armor>().defaultPosition;
                newLeftPiece.transform.localRotation = Quaternion.Euler(newLeftPiece.GetComponent<Armor>().defaultRotation);
                newLeftPiece.transform.localScale = new Vector3(1, 1, 1);
            }

            // A flag point takes priority; Vector3.zero means no usable flag.
            Vector3 v = getRandomPointAtFlag(Unit.UnitType.Blue);

            if (v != Vector3.zero)
            {
                player.transform.position = v;
            }
            else
            {
                // The base point was assigned above, so the index only advances when it is
                // actually used.
                blueSpawnPointIndex++;
                if (blueSpawnPointIndex >= spawnPoints_blue.Length)
                {
                    spawnPoints_blue = spawnPoints_blue.shuffleArray<Vector3>();
                    blueSpawnPointIndex = 0;
                }
            }
        }
        else if(player.GetComponent<Unit>().unitType == Unit.UnitType.Blue)
        {
            blueTickets--;

            Vector3 v = getRandomPointAtFlag(Unit.UnitType.Blue);

            if (v != Vector3.zero)
            {
                player.transform.position = v;
            }
            else
            {
                // With 4 base points, using index 3 moves the index to 4, which triggers a
                // reshuffle and a restart at 0.
                player.transform.position = spawnPoints_blue[blueSpawnPointIndex];

                blueSpawnPointIndex++;
                if (blueSpawnPointIndex >= spawnPoints_blue.Length)
                {
                    spawnPoints_blue = spawnPoints_blue.shuffleArray<Vector3>();
                    blueSpawnPointIndex = 0;
                }
            }
        }
        else
        {
            redTickets--;

            Vector3 v = getRandomPointAtFlag(Unit.UnitType.Red);

            if (v != Vector3.zero)
            {
                player.transform.position = v;
            }
            else
            {
                player.transform.position = spawnPoints_red[redSpawnPointIndex];

                redSpawnPointIndex++;
                if (redSpawnPointIndex >= spawnPoints_red.Length)
                {
                    spawnPoints_red = spawnPoints_red.shuffleArray<Vector3>();
                    redSpawnPointIndex = 0;
                }
            }
        }
    }

    /// <summary>
    /// Collects flags owned by the given side that are not changing, then picks one at random.
    /// Returns Vector3.zero when there are none, or for any type other than Blue or Red; callers
    /// treat zero as "use a base point".
    /// </summary>
    private Vector3 getRandomPointAtFlag(Unit.UnitType type)
    {
        System.Collections.Generic.List<GameObject> l = new System.Collections.Generic.List<GameObject>();

        if(type == Unit.UnitType.Blue)
        {
            for (int i = 0; i < flags.Length; i++)
            {
                if (flags[i].flag.owner == ConquestFlag.Owner.Blue && !flags[i].flag.isChanging)
                {
                    l.Add(flags[i].flag.gameObject);
                }
            }
        }
        else if(type == Unit.UnitType.Red)
        {
            for (int i = 0; i < flags.Length; i++)
            {
                if (flags[i].flag.owner == ConquestFlag.Owner.Red && !flags[i].flag.isChanging)
                {
                    l.Add(flags[i].flag.gameObject);
                }
            }
        }

        if(l.Count == 0)
        {
            return Vector3.zero;
        }

        Vector3 randomFlagPosition = l[Random.Range(0, l.Count)].transform.position;

        // For example, a flag at (50,0,30) with an offset of (3,*,-4) gives (53,y,26). The
        // horizontal offset is never longer than flagDistance.
        Vector3 randomSpawnPoint = (Random.insideUnitSphere * Random.Range(0, flagDistance)) + randomFlagPosition;
        // The ray starts at height 100 and reaches 300 units down to -200, which covers terrain
        // heights in that range.
        randomSpawnPoint.y = 100;

        RaycastHit hit;
        if (Physics.Raycast(new Ray(randomSpawnPoint, Vector3.down), out hit, 300, 1 << LayerMask.NameToLayer("TerrainPlane")))
        {
            randomSpawnPoint.y = hit.point.y;
        }
        else
        {
            // No terrain was hit, so a fixed height of 0.5 is used.
            randomSpawnPoint.y = 0.5f;
        }

        return randomSpawnPoint;
    }

    /// <summary>
    /// Waits the respawn delay, then recreates the slot through placePlayer. For the human, blue
    /// and index are ignored. Clearing the running flag afterwards lets respawnUpdate schedule the
    /// slot again if it dies.
    /// </summary>
    private IEnumerator respawnPlayer(bool blue, int index, bool player)
    {
        yield return new WaitForSeconds(ConquestData.respawnTime);

        if (player)
        {
            Destroy(Camera.main.gameObject);

            this.player = Instantiate(Resources.Load<GameObject>("Prefabs/Character"), new Vector3(10000, 10000, 10000), Quaternion.identity);
            placePlayer(this.player);

            pr = false;
            yield break;
        }

        if (blue)
        {
            cbp[index] = Instantiate(bluePlayers[index], new Vector3(10000, 10000, 10000), bluePlayers[index].transform.rotation);
            placePlayer(cbp[index]);

            // Cleared only after the new instance is stored, so respawnUpdate sees a living unit
            // before it may respawn this slot again.
            cbpr[index] = false;
        }
        else
        {
            crp[index] = Instantiate(redPlayers[index], new Vector3(10000, 10000, 10000), redPlayers[index].transform.rotation);
            placePlayer(crp[index]);

            crpr[index] = false;
        }
    }

    /// <summary>
    /// The running-flag arrays are created here, sized from cbp and crp, so setUpGame must fill
    /// those first.
    /// </summary>
    private IEnumerator respawnUpdate()
    {
        cbpr = new bool[cbp.Length];
        crpr = new bool[crp.Length];
        pr = false;

        for(;;)
        {
            for(int i = 0; i < cbp.Length; i++)
            {
                // A slot counts as dead when its object is destroyed or has lost its Unit
                // component.
                if(cbp[i] == null || cbp[i].GetComponent<Unit>() == null)
                {
                    // The running flag stops a second respawn coroutine from starting for the same
                    // slot during the delay.
                    if (!cbpr[i])
                    {
                        cbpr[i] = true;
                        StartCoroutine(respawnPlayer(true, i, false));
                    }
                }

                // Checks one slot per frame; with 4 blue and 5 red AI, a full sweep takes at least
                // 9 frames.
                yield return new WaitForEndOfFrame();
            }

            for (int i = 0; i < crp.Length; i++)
            {
                if (crp[i] == null || crp[i].GetComponent<Unit>() == null)
                {
                    if (!crpr[i])
                    {
                        crpr[i] = true;
                        StartCoroutine(respawnPlayer(false, i, false));
                    }
                }

                yield return new WaitForEndOfFrame();
            }

            // The human counts as dead when the character is destroyed or has lost its
            // CharacterMovementController.
            if (player == null || player.GetComponent<CharacterMovementController>() == null)
            {
                if (!pr)
                {
                    pr = true;

                    StartCoroutine(respawnPlayer(false, -1, true));
                    respawnPanel.SetActive(true);
                    // The respawn bar fills over the same respawnTime that respawnPlayer waits.
                    respawnProgressbar.GetComponent<ProgressbarLerp>().StartLerp(ConquestData.respawnTime, respawnPanel);

                    yield return new WaitForEndOfFrame();
                }
            }
        }
    }

    #endregion
}
