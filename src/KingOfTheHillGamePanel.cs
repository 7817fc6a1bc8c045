/*
 * Runs a King of the Hill match. setUpGame, called from Start, spawns the map, grass, spawn
 * points, hill flag and both teams, then starts the respawn coroutine and resumes time. Each
 * frame, Update counts the units within 20 units of the hill, gives the hill to the side with more
 * of them, and drains the other side's remaining time. The end-game panel reads blueTime and
 * redTime to pick the winner. respawnUpdate polls every AI slot and the human character, and
 * respawnPlayer recreates a dead one after the delay through placePlayer, which cycles through
 * shuffled spawn points.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;

public class KingOfTheHillGamePanel : MonoBehaviour
{

    [Header("SceneObjects")]
    public TimeController tc;
    public RandomEnvironmentGenerator environmentGenerator;
    public UnitManager unitManager;

    //UI
    [Header("UI")]
    public Slider blueTeamProgressbar;
    public Text blueTeamText;
    public Slider redTeamProgressbar;
    public Text redTeamText;
    public GameObject respawnPanel;
    public Slider respawnProgressbar;
    //Mechanics
    [Header("Mechanics")]
    public Camera respawnCamera;
    public GameObject ownerFlagPrefab;
    public Material neutralFlagMaterial;
    public Material blueFlagMaterial;
    public Material redFlagMaterial;
    /// <summary>
    /// Renderer on the first child of the spawned flag; its material shows the current hill owner.
    /// </summary>
    private SkinnedMeshRenderer ownerFlag;
    public GameObject OwnerFlag
    {
        get
        {
            return ownerFlag.gameObject;
        }
    }
    public GameObject playerWeaponPrefab;

    /// <summary>
    /// World positions of the map's spawn markers, reshuffled whenever placement cycles past the
    /// end.
    /// </summary>
    private Vector3[] spawnPoints_blue;
    private Vector3[] spawnPoints_red;
    private Vector3 hillPoint;
    private const float hillPointRadius = 20f;

    private KingOfTheHillMap currentMap;

    /// <summary>
    /// Next spawn point to hand out for each team. The human character and the blue units share
    /// blueSpawnPointIndex.
    /// </summary>
    private int blueSpawnPointIndex;
    private int redSpawnPointIndex;

    //Team list
    private GameObject[] bluePlayers;
    private GameObject[] redPlayers;

    //Players
    private GameObject[] cbp;
    private bool[] cbpr;
    private GameObject[] crp;
    private bool[] crpr;
    private GameObject player;
    private bool pr;

    //Time
    public float blueTime;
    public float redTime;

    /// <summary>
    /// Starts as None and only changes when one side outnumbers the other; a tie or an empty hill
    /// keeps the last owner.
    /// </summary>
    private HillOwner hillOwner;
    public enum HillOwner : int
    {
        None, Blue, Red,
    }

	// Use this for initialization
	void Start () {
        setUpGame();
    }
	
	// Update is called once per frame
	void Update () {
        // The owner drains the opponent's clock by Time.deltaTime, which is zero while the time
        // scale is zero, so a stopped game also stops the countdown.
        switch (hillOwner)
        {
            case HillOwner.None:
                //Hill Owner stnds for the team which won't loose capture points
                break;
            case HillOwner.Blue:
                redTime -= Time.deltaTime;
                break;
            case HillOwner.Red:
                blueTime -= Time.deltaTime;
                break;
        }

        // The bars show the fraction of time left. With captureTime 5 the full time is 300 s, so
        // 150 s left gives 0.5.
        blueTeamProgressbar.value = (blueTime / (KingOfTheHillData.captureTime * 60));
        blueTeamText.text = Mathf.Round(blueTime).ToString() + "s";
        redTeamProgressbar.value = (redTime / (KingOfTheHillData.captureTime * 60));
        redTeamText.text = Mathf.Round(redTime).ToString() + "s";

        //Calculate Hill owner
        Collider[] colliders = Physics.OverlapSphere(hillPoint, hillPointRadius);

        // The counts come from every collider overlapping the hill sphere that carries a Unit. Any
        // unit type other than Blue is counted for red.
        int countBlue = 0;
        int countRed = 0;
        for (int i = 0; i < colliders.Length; i++)
        {
            //Find player or players
            if (colliders[i].GetComponent<Unit>() != null)
            {
                //Player will be not counted when they are dead
                if (colliders[i].GetComponent<Empty_AI>() != null)
                {
                    continue;
                }

                //Count points
                if (colliders[i].GetComponent<Unit>().unitType == Unit.UnitType.Blue)
                {
                    countBlue++;
                }
                else
                {
                    countRed++;
                }
            }
        }
        //Return Hill Owner
        if (countBlue > countRed)
        {
            this.hillOwner = HillOwner.Blue;
            ownerFlag.sharedMaterial = blueFlagMaterial;
        }
        else if(countRed > countBlue)
        {
            this.hillOwner = HillOwner.Red;
            ownerFlag.sharedMaterial = redFlagMaterial;
        }
    }

    /// <summary>
    /// Setting ups the King Of The Hill game mode
    /// </summary>
    private void setUpGame()
    {
        // Time stays stopped during setup and is resumed with setTimeScale at the end. The early
        // return below leaves it stopped with nothing spawned.
        tc.stopTime();

        // Reseeds Unity's generator from a System.Random value in [-100000, 100000), so unit picks
        // and shuffles differ between matches.
        UnityEngine.Random.seed = new System.Random().Next(-100000, 100000);

        //Setup map
        if(KingOfTheHillData.mapPrefab == null)
        {
            Debug.Log("CRITICAL ERROR WHILE LOADING THE KING OF THE HILL MAP!");
            return;
        }

        // The map is placed at the origin with the prefab's own rotation.
        GameObject map = Instantiate(KingOfTheHillData.mapPrefab, Vector3.zero, KingOfTheHillData.mapPrefab.transform.rotation);
        currentMap = map.GetComponent<KingOfTheHillMap>();

        
        //Set Environment
        environmentGenerator.createGrass(map, 0, false,
            currentMap.terrainType, (int)(map.GetComponent<Collider>().bounds.extents.x * 0.7f),
            (int)(map.GetComponent<Collider>().bounds.extents.z * 0.7f), 1000, new bool[]{true});
         

        //Setup spawnpoints
        spawnPoints_blue = new Vector3[currentMap.spawnPoints_blue.Length];
        spawnPoints_red = new Vector3[currentMap.spawnPoints_red.Length];

        // TransformPoint of the zero vector gives each marker's world position.
        for(int i = 0; i < spawnPoints_blue.Length; i++)
        {
            spawnPoints_blue[i] = currentMap.spawnPoints_blue[i].transform.TransformPoint(Vector3.zero);
        }
        for(int j = 0; j < spawnPoints_red.Length; j++)
        {
            spawnPoints_red[j] = currentMap.spawnPoints_red[j].transform.TransformPoint(Vector3.zero);
        }

        // Shuffling makes the first spawns of each team random; placePlayer reshuffles again on
        // wrap-around.
        spawnPoints_blue = ArrayExtensions.shuffleArray(spawnPoints_blue);
        spawnPoints_red = ArrayExtensions.shuffleArray(spawnPoints_red);

        //Setup hill point
        hillPoint = currentMap.hillPoint.transform.TransformPoint(Vector3.zero);
        // The flag is raised 4 units above the hill point, and its SkinnedMeshRenderer is taken
        // from the first child. It starts neutral until a side takes the hill.
        ownerFlag =  Instantiate(ownerFlagPrefab, new Vector3(hillPoint.x, hillPoint.y + 4f, hillPoint.z),
            ownerFlagPrefab.transform.rotation).transform.GetChild(0).GetComponent<SkinnedMeshRenderer>();
        ownerFlag.sharedMaterial = neutralFlagMaterial;


        //Setup teams
        bluePlayers = new GameObject[KingOfTheHillData.playerPerTeam];
        redPlayers = new GameObject[KingOfTheHillData.playerPerTeam];

        // The database supplies the pools of blue and red units that a team slot can draw from.
        EnemyDatabase enemies = Resources.Load("CustomAssets/EnemyDatabase") as EnemyDatabase;
        if(KingOfTheHillData.fairTeams)
        {
            for(int i = 0; i < KingOfTheHillData.playerPerTeam; i++)
            {
                EnemyDatabase.EnemyDatabaseEnemy blue = enemies.getKingOfTheHillBlueUnits()[UnityEngine.Random.Range(0, enemies.getKingOfTheHillBlueUnits().Length)];
                bluePlayers[i] = blue.prefab;
                // Fair teams mirror each blue pick by replacing Ally with Enemy in the blue
                // prefab's name and looking for a red prefab with exactly that name. If no red
                // prefab matches, a random red unit is used instead.
                string searchString = blue.prefab.name.Replace("Ally", "Enemy");
                EnemyDatabase.EnemyDatabaseEnemy red = Array.Find(enemies.getKingOfTheHillRedUnits(), n => n.prefab.name == searchString);
                if(red == null)
                {
                    red = enemies.getKingOfTheHillRedUnits()[UnityEngine.Random.Range(0, enemies.getKingOfTheHillRedUnits().Length)];
                    redPlayers[i] = red.prefab;
                }
                else
                {
                    redPlayers[i] = red.prefab;
                }
            }
        }
        else
        {
            // Otherwise each side draws independently at random for every slot, so the two teams
            // can differ in make-up.
            for (int i = 0; i < KingOfTheHillData.playerPerTeam; i++)
            {
                EnemyDatabase.EnemyDatabaseEnemy blue = enemies.getKingOfTheHillBlueUnits()[UnityEngine.Random.Range(0, enemies.getKingOfTheHillBlueUnits().Length)];
                bluePlayers[i] = blue.prefab;

                EnemyDatabase.EnemyDatabaseEnemy red = enemies.getKingOfTheHillRedUnits()[UnityEngine.Random.Range(0, enemies.getKingOfTheHillRedUnits().Length)];
                redPlayers[i] = red.prefab;
            }
        }

        //Setup players
        cbp = new GameObject[bluePlayers.Length - 1];
        // Blue gets one AI fewer than playerPerTeam because the human character takes the
        // remaining place on the blue spawn points. Red fills every slot with AI.
        crp = new GameObject[redPlayers.Length];

        //Spawn players
        for (int i = 0; i < cbp.Length; i++)
        {
            // Instances start far away at 10000 on each axis, and placePlayer then moves them onto
            // a spawn point.
            cbp[i] = Instantiate(bluePlayers[i], new Vector3(10000, 10000, 10000), bluePlayers[i].transform.rotation);
            placePlayer(cbp[i]);
        }

        for(int i = 0; i < crp.Length; i++)
        {
            crp[i] = Instantiate(redPlayers[i], new Vector3(10000, 10000, 10000), redPlayers[i].transform.rotation);
            placePlayer(crp[i]);
        }

        // The human character is loaded from Resources rather than picked from the unit database.
        player = Instantiate(Resources.Load("Prefabs/Character") as GameObject, new Vector3(10000, 10000, 10000), Quaternion.identity);
        placePlayer(player);

        //Setup respawnPanel
        respawnCamera.gameObject.SetActive(false);
        respawnPanel.SetActive(false);

        //Capture time
        blueTime = (float)KingOfTheHillData.captureTime * 60;
        // Both clocks start at captureTime minutes converted to seconds, and no side owns the hill
        // yet.
        redTime = (float)KingOfTheHillData.captureTime * 60;
        hillOwner = HillOwner.None;

        // Started only after cbp and crp exist, because the coroutine sizes its pending flags from
        // them.
        StartCoroutine(respawnUpdate());

        tc.setTimeScale(1.0f);

        unitManager.StartWork();
    }

    /// <summary>
    /// Moves a freshly spawned object onto the next spawn point of its side. An object with a
    /// CharacterMovementController is treated as the human character: it goes to a blue point
    /// lifted 0.3 units, turns 90 degrees about the vertical axis, and receives the configured
    /// weapon, shield and armour. Any other object must carry a Unit, whose unitType picks blue or
    /// red points. Each placement advances that side's index; with 3 points, the fourth placement
    /// reshuffles and uses index 0 again.
    /// </summary>
    private void placePlayer(GameObject player)
    {
        if (player.GetComponent<CharacterMovementController>() != null)
        {
            //Player
            player.transform.position = new Vector3(spawnPoints_blue[blueSpawnPointIndex].x, spawnPoints_blue[blueSpawnPointIndex].y + 0.3f, spawnPoints_blue[blueSpawnPointIndex].z);
            player.transform.Rotate(0, 90, 0);

            //Weapon
            if (player.GetComponent<CharacterMovementController>().currentWeapon == null && KingOfTheHillData.weaponPrefab != null)
            {
                //Graphics
                GameObject swordGO = Instantiate(KingOfTheHillData.weaponPrefab);
                // The weapon instance is scaled by 100 before it is handed to pickupWeapon.
                swordGO.transform.localScale = new Vector3(100f, 100f, 100f);

                //Add to c
                player.GetComponent<CharacterMovementController>().pickupWeapon(swordGO.GetComponent<Weapon>());
            }
                 
            //Shield
            if (player.GetComponent<CharacterMovementController>().selectedShield == null && KingOfTheHillData.shieldPrefab != null)
            {
                GameObject shield = Instantiate(KingOfTheHillData.shieldPrefab);
                player.GetComponent<CharacterMovementController>().pickupShield(shield.GetComponent<Shield>());
            }


            // Armour prefabs are read by fixed position: 0 helmet, 1 chest plate, 2 heavy chest
            // plate, 3 and 4 right and left arm plates, 5 and 6 right and left leg plates. Each is
            // parented to the matching bone from CharacterArmorBones and set to its Armor default
            // local pose at unit scale.
            GameObject[] equipment = (Resources.Load("CustomAssets/ArmorDatabase") as GameObjectDatabase).objects;

            //Armor
            if (KingOfTheHillData.useHelmet)
            {
                GameObject armor = Instantiate(equipment[0]);
                armor.transform.SetParent(player.GetComponent<CharacterArmorBones>().head_end.transform);
                armor.transform.localPosition = armor.GetComponent<Armor>().defaultPosition;
                armor.transform.localRotation = Quaternion.Euler(armor.GetComponent<Armor>().defaultRotation);
                armor.transform.localScale = new Vector3(1f, 1f, 1f);
            }
            if (KingOfTheHillData.useChestPlate)
            {
                GameObject armor = Instantiate(equipment[1]);
                armor.transform.SetParent(player.GetComponent<CharacterArmorBones>().middle.transform);
                armor.transform.localPosition = armor.GetComponent<Armor>().defaultPosition;
                armor.transform.localRotation = Quaternion.Euler(armor.GetComponent<Armor>().defaultRotation);
                armor.transform.localScale = new Vector3(1f, 1f, 1f);
            }
            // The chest plate and the heavy chest plate both attach to the middle bone, so
            // enabling both puts two pieces there.
            if (KingOfTheHillData.useHeavyChestPlate)
            {
                GameObject armor = Instantiate(equipment[2]);
                armor.transform.SetParent(player.GetComponent<CharacterArmorBones>().middle.transform);
                armor.transform.localPosition = armor.GetComponent<Armor>().defaultPosition;
                armor.transform.localRotation = Quaternion.Euler(armor.GetComponent<Armor>().defaultRotation);
                armor.transform.localScale = new Vector3(1f, 1f, 1f);
            }
            if (KingOfTheHillData.useArmPlate)
            {
                GameObject rightArmplate = Instantiate(equipment[3]);
                rightArmplate.transform.SetParent(player.GetComponent<CharacterArmorBones>().rightArm.transform);
                rightArmplate.transform.localPosition = rightArmplate.GetComponent<Armor>().defaultPosition;
                rightArmplate.transform.localRotation = Quaternion.Euler(rightArmplate.GetComponent<Armor>().defaultRotation);
                rightArmplate.transform.localScale = new Vector3(1f, 1f, 1f);

                GameObject leftArmplate = Instantiate(equipment[4]);
                leftArmplate.transform.SetParent(player.GetComponent<CharacterArmorBones>().leftArm.transform);
                leftArmplate.transform.localPosition = leftArmplate.GetComponent<Armor>().defaultPosition;
                leftArmplate.transform.localRotation = Quaternion.Euler(leftArmplate.GetComponent<Armor>().defaultRotation);
                leftArmplate.transform.localScale = new Vector3(1f, 1f, 1f);
            }

            if (KingOfTheHillData.useLegPlate)
            {
                GameObject rightLegPlate = Instantiate(equipment[5]);
                rightLegPlate.transform.SetParent(player.GetComponent<CharacterArmorBones>().rightLeg.transform);
                rightLegPlate.transform.localPosition = rightLegPlate.GetComponent<Armor>().defaultPosition;
                rightLegPlate.transform.localRotation = Quaternion.Euler(rightLegPlate.GetComponent<Armor>().defaultRotation);
                rightLegPlate.transform.localScale = new Vector3(1f, 1f, 1f);

                GameObject leftLegPlate = Instantiate(equipment[6]);
                leftLegPlate.transform.SetParent(player.GetComponent<CharacterArmorBones>().leftLeg.transform);
                leftLegPlate.transform.localPosition = leftLegPlate.GetComponent<Armor>().defaultPosition;
                leftLegPlate.transform.localRotation = Quaternion.Euler(leftLegPlate.GetComponent<Armor>().defaultRotation);
                leftLegPlate.transform.localScale = new Vector3(1f, 1f, 1f);
            }

            //At end of function
            blueSpawnPointIndex++;

            // The shared blue index moves on after the human spawns, so the next blue unit takes
            // the following point.
            if (blueSpawnPointIndex >= spawnPoints_blue.Length)
            {
                spawnPoints_blue = ArrayExtensions.shuffleArray(spawnPoints_blue);
                blueSpawnPointIndex = 0;
            }
        }
        else
        {
            //Unit
            if (player.GetComponent<Unit>().unitType == Unit.UnitType.Blue)
            {
                //Place player
                player.transform.position = spawnPoints_blue[blueSpawnPointIndex];

                //At end of function
                blueSpawnPointIndex++;

                if (blueSpawnPointIndex >= spawnPoints_blue.Length)
                {
                    spawnPoints_blue = ArrayExtensions.shuffleArray(spawnPoints_blue);
                    blueSpawnPointIndex = 0;
                }
            }
            else
            {
                //Place player
                player.transform.position = spawnPoints_red[redSpawnPointIndex];

                //At end of function
                redSpawnPointIndex++;

                // Red keeps its own index and reshuffles independently of blue.
                if (redSpawnPointIndex >= spawnPoints_red.Length)
                {
                    spawnPoints_red = ArrayExtensions.shuffleArray(spawnPoints_red);
                    redSpawnPointIndex = 0;
                }
            }
        }

    }

    //All arrays startes locked!

    IEnumerator respawnUpdate()
    {
        // The poll loops forever and waits until the end of the frame after each AI slot, so a
        // full pass over N slots takes about N frames. A slot counts as dead once its object is
        // destroyed or its Unit is removed. The human counts as dead once the character or its
        // CharacterMovementController is gone. The pending flag, set here and cleared by
        // respawnPlayer, stops a second respawn from starting for a slot that is already waiting.
        cbpr = new bool[cbp.Length];
        crpr = new bool[crp.Length];
        pr = false;

        while(true)
        {
            //blue players
            for(int i = 0; i < cbp.Length; i++)
            {
                if(cbp[i] == null || cbp[i].GetComponent<Unit>() == null)
                {
                    if(!cbpr[i])
                    {
                        cbpr[i] = true;
                        StartCoroutine(respawnPlayer(true, i, false));
                    }
                }

                yield return new WaitForEndOfFrame();
            }
            //red players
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

            //player
            if (player == null || player.GetComponent<CharacterMovementController>() == null)
            {
                if (!pr)
                {
                    pr = true;

                    StartCoroutine(respawnPlayer(false, -1, true));

                    respawnPanel.SetActive(true);
                    // The progress bar lerps over the same respawnTime that respawnPlayer waits.
                    respawnProgressbar.GetComponent<ProgressbarLerp>().StartLerp(KingOfTheHillData.respawnTime, respawnPanel);

                    yield return new WaitForEndOfFrame();
                }
            }
        }// end while
    }//end method

    /// <summary>
    /// Waits the respawn delay, then rebuilds the slot. For the human, it destroys the current main
    /// camera's GameObject before spawning a new character. For an AI, it spawns that slot's prefab
    /// again into the chosen team at the same index. The pending flag is cleared only after
    /// placement, so the poll cannot start another respawn in between.
    /// </summary>
    IEnumerator respawnPlayer(bool blue, int index, bool player)
    {
        // WaitForSeconds runs on scaled time, so the delay pauses while time is stopped.
        yield return new WaitForSeconds(KingOfTheHillData.respawnTime);

        if(player)
        {
            Destroy(Camera.main.gameObject);

            this.player = Instantiate(Resources.Load("Prefabs/Character") as GameObject, new Vector3(10000, 10000, 10000), Quaternion.identity);
            placePlayer(this.player);
            pr = false;
        }
        else
        {
            if (blue)
            {
                cbp[index] = Instantiate(bluePlayers[index], new Vector3(10000, 10000, 10000), bluePlayers[index].transform.rotation);
                placePlayer(cbp[index]);
                cbpr[index] = false;
            }
            else
            {
                crp[index] = Instantiate(redPlayers[index], new Vector3(10000, 10000, 10000), redPlayers[index].transform.rotation);
                placePlayer(crp[index]);
                crpr[index] = false;
            }
        }
    }
}//fin
