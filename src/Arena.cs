/*
 * Builds an arena scene once at start, then keeps spawning enemy units for as long as it runs.
 * Start starts the UnitManager and fills unitPrefabs from the enemy database. It then scatters
 * fans over the vertices of one mesh and calls placeDecoration and placeConfetti, which scatter
 * flags and confetti over the vertices of a second mesh. Within one pass, each vertex entry is
 * used at most once. After that, Update runs a countdown that spawns a unit at a random spawn
 * point, avoiding the previous point when more than one exists, and the interval between spawns
 * shrinks over time.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

public class Arena : MonoBehaviour {

    [Header("Fans")]
    /// <summary>
    /// Our arena object.
    /// </summary>
    public GameObject arenaObject;
    /// <summary>
    /// The amount of fans spawned.
    /// </summary>
    public int characterFanAmount;
    /// <summary>
    /// Possible fan materials.
    /// </summary>
    public Material[] characterFanMaterials;
    /// <summary>
    /// Possible fan prefabs.
    /// </summary>
    public GameObject[] characterFanPrefabs;
    /// <summary>
    /// The mesh inside the arean that descripes the possible points for a fan.
    /// </summary>
    public MeshFilter possibleUnitPointsMeshFilter;

    [Header("Decoration")]
    /// <summary>
    /// The amount of flag objects spawned.
    /// </summary>
    public int flagAmount;
    /// <summary>
    /// Possible flag materials.
    /// </summary>
    public Material[] flagMaterials;
    /// <summary>
    /// Possible flag prefabs.
    /// </summary>
    public GameObject[] flagPrefabs;
    /// <summary>
    /// The mesh inside the arena that descrieps the possible points for flag objects.
    /// </summary>
    public MeshFilter possibleFlagPointsMeshFilter;

    [Header("Other")]
    /// <summary>
    /// Our red confetti particle object.
    /// </summary>
    public GameObject confetti_red;
    /// <summary>
    /// The amount of confetti particle objects to be spawned.
    /// </summary>
    public int confettiAmount = 50;
    /// <summary>
    /// Our blue confetti particle object.
    /// </summary>
    public GameObject confetti_blue;

    [Header("Unit Spawn")]
    /// <summary>
    /// The possible spawn points that descride the footprint of where enemy units should spawn.
    /// </summary>
    public GameObject[] spawnPoints;
    /// <summary>
    /// Possible enemy unit prefabs.
    /// </summary>
    public GameObject[] unitPrefabs;
    /// <summary>
    /// The last spawn point the last unit spawned at.
    /// </summary>
    int lastSpawnPoint;
    /// <summary>
    /// Controls how often a unit spawns.
    /// </summary>
    float spawnTimer;
    /// <summary>
    /// The current spawn rate in seconds.
    /// </summary>
    float currentSpawnRate = 3f;

    private void Start() {
        UnitManager unitManager = FindObjectOfType<UnitManager>();
        unitManager.StartWork();
        // Only red units with allowInArena set are kept, and the result replaces whatever
        // unitPrefabs held from the inspector.
        EnemyDatabase.EnemyDatabaseEnemy[] enemyDatabaseEnemies = Resources.Load<EnemyDatabase>("CustomAssets/EnemyDatabase").getRedUnits().Where(n => n.allowInArena == true).ToArray();
        unitPrefabs = new GameObject[enemyDatabaseEnemies.Length];

        for (int i = 0; i < unitPrefabs.Length; i++) {
            unitPrefabs[i] = enemyDatabaseEnemies[i].prefab;
        }

        #region Characters
        Mesh characterPossiblePositions = possibleUnitPointsMeshFilter.mesh;
        List<Vector3> characterPossibleVectors = new List<Vector3>();

        // Mesh vertices are in the filter's local space, so each one is moved into world space
        // through the filter's localToWorldMatrix before it becomes a fan point.
        for (int i = 0; i < characterPossiblePositions.vertices.Length; i++) {
            characterPossibleVectors.Add(possibleUnitPointsMeshFilter.transform.localToWorldMatrix.MultiplyPoint3x4(characterPossiblePositions.vertices[i]));
        }

        // characterFanAmount may exceed the number of points; once the list is empty, the
        // remaining iterations do nothing. Removing the chosen point keeps two fans from sharing
        // one.
        for (int i = 0; i < characterFanAmount; i++) {
            if (characterPossibleVectors.Count > 0) {
                int randomVectorIndex = UnityEngine.Random.Range(0, characterPossibleVectors.Count);
                Vector3 pos = characterPossibleVectors[randomVectorIndex];
                // Jitters the point by up to 0.2 on x and z so fans don't sit exactly on the
                // vertex grid.
                pos.x += UnityEngine.Random.Range(-0.2f, 0.2f);
                pos.z += UnityEngine.Random.Range(-0.2f, 0.2f);
                GameObject characterObject = Instantiate(characterFanPrefabs[UnityEngine.Random.Range(0, characterFanPrefabs.Length)], pos, Quaternion.identity);
                characterPossibleVectors.RemoveAt(randomVectorIndex);

                characterObject.transform.LookAt(gameObject.transform.position);
                // LookAt aims the fan at the arena's origin. The code then keeps that yaw plus 90
                // degrees and forces the X angle to -90. For example, a yaw of 30 after LookAt
                // becomes 120 with pitch -90.
                characterObject.transform.rotation = Quaternion.Euler(-90, characterObject.transform.rotation.eulerAngles.y + 90, characterObject.transform.rotation.eulerAngles.z);
                characterObject.GetComponent<MeshRenderer>().sharedMaterial = characterFanMaterials[UnityEngine.Random.Range(0, characterFanMaterials.Length)];

                // A fan with an Animation component is wrapped in an empty parent placed at its
                // position, so its transform curves act relative to that parent. A fan without one
                // gets CharacterFanAnimation instead.
                if (characterObject.GetComponent<Animation>() != null) {
                    GameObject parentObject = new GameObject(characterObject.name);
                    parentObject.transform.position = characterObject.transform.position;
                    characterObject.transform.SetParent(parentObject.transform);
                    characterObject.GetComponent<Animation>().enabled = true;
                } else {
                    characterObject.AddComponent<CharacterFanAnimation>();
                }

                // Every child renderer copies the root's randomly chosen material, so one fan
                // shows a single material throughout.
                foreach (MeshRenderer mr in characterObject.GetComponentsInChildren<MeshRenderer>()) {
                    mr.sharedMaterial = characterObject.GetComponent<Renderer>().sharedMaterial;
                }
            }
        }
        #endregion

        placeDecoration();
        placeConfetti();
    }

    void placeDecoration() {
        #region Flags
        // Flags can use every vertex of the flag mesh, while confetti keeps only the lower ones.
        // The two lists are built separately, so confetti may land on points that flags also used.
        Mesh flagPossiblePositions = possibleFlagPointsMeshFilter.mesh;
        List<Vector3> flagPossibleVectors = new List<Vector3>();

        for (int i = 0; i < flagPossiblePositions.vertices.Length; i++) {
            flagPossibleVectors.Add(possibleFlagPointsMeshFilter.transform.localToWorldMatrix.MultiplyPoint3x4(flagPossiblePositions.vertices[i]));
        }

        for (int i = 0; i < flagAmount; i++) {
            if (flagPossibleVectors.Count > 0) {
                int randomVectorIndex = UnityEngine.Random.Range(0, flagPossibleVectors.Count);
                GameObject flagObject = Instantiate(flagPrefabs[UnityEngine.Random.Range(0, flagPrefabs.Length)], flagPossibleVectors[randomVectorIndex], Quaternion.identity);
                flagPossibleVectors.RemoveAt(randomVectorIndex);

                Vector3 pos = flagObject.transform.position;
                // Lifts each flag 4 units above its vertex, then gives it a random yaw from 0 to
                // 360 and adds 90 degrees to its Z angle.
                pos.y += 4;
                flagObject.transform.position = pos;
                flagObject.transform.rotation = Quaternion.Euler(flagObject.transform.rotation.eulerAngles.x, UnityEngine.Random.Range(0f, 360f), flagObject.transform.rotation.eulerAngles.z + 90);

                // The material goes on the first child's Renderer, so each flag prefab needs a
                // child at index 0 with a Renderer.
                flagObject.transform.GetChild(0).GetComponent<Renderer>().sharedMaterial = flagMaterials[UnityEngine.Random.Range(0, flagMaterials.Length)];
            }
        }
        #endregion
    }

    void placeConfetti() {
        #region Confetti
        Mesh flagPossiblePositions = possibleFlagPointsMeshFilter.mesh;
        List<Vector3> flagPossibleVectors = new List<Vector3>();

        for (int i = 0; i < flagPossiblePositions.vertices.Length; i++) {
            // Only points whose world y is below 40 are eligible for confetti.
            if (possibleFlagPointsMeshFilter.transform.localToWorldMatrix.MultiplyPoint3x4(flagPossiblePositions.vertices[i]).y < 40f)
                flagPossibleVectors.Add(possibleFlagPointsMeshFilter.transform.localToWorldMatrix.MultiplyPoint3x4(flagPossiblePositions.vertices[i]));
        }

        // Stops when no eligible point is left, as each pass removes the one it used.
        for (int i = 0; i < confettiAmount; i++) {
            if (flagPossibleVectors.Count == 0)
                break;

            if (flagPossibleVectors.Count > 0) {
                int randomVectorIndex = UnityEngine.Random.Range(0, flagPossibleVectors.Count);
                // Random.value of 0.5 or more picks blue, otherwise red, so each color comes up
                // about half the time.
                GameObject confettiParticleObject = Instantiate((UnityEngine.Random.value >= 0.5f) ? confetti_blue : confetti_red, flagPossibleVectors[randomVectorIndex], Quaternion.Euler(-90f, 0, 0));
                flagPossibleVectors.RemoveAt(randomVectorIndex);

                // Autoplay and looping are switched off, and playback is left to the
                // RandomParticleInvoker added below.
                confettiParticleObject.GetComponent<ParticleSystem>().playOnAwake = false;
                confettiParticleObject.GetComponent<ParticleSystem>().loop = false;
                confettiParticleObject.AddComponent<RandomParticleInvoker>().Init(5, 30);
            }
        }
        #endregion
    }

    private void Update() {
        spawnUpdate();
    }

    void spawnUpdate() {
        // spawnTimer starts at 0, so the first unit spawns on the first frame. Each time the timer
        // runs out, it resets to the current rate, and the rate then drops by that frame's
        // deltaTime while it is above 0.5. At 60 frames per second, the rate falls by about 0.0167
        // per spawn, so going from 3 to 0.5 takes roughly 150 spawns. The last subtraction can
        // leave the rate slightly below 0.5.
        spawnTimer -= UnityEngine.Time.deltaTime;
        if (spawnTimer <= 0) {
            spawnTimer = currentSpawnRate;
            if (currentSpawnRate > .5f) {
                currentSpawnRate -= UnityEngine.Time.deltaTime;
            }
            spawn();
        }
    }

    void spawn() {
        int rndSpawnPointIndex = UnityEngine.Random.Range(0, spawnPoints.Length);

        // With two or more spawn points, the index is redrawn until it differs from the previous
        // one. Because lastSpawnPoint starts at 0, the very first spawn never uses point 0 in that
        // case.
        while (spawnPoints.Length > 1 && rndSpawnPointIndex == lastSpawnPoint) {
            rndSpawnPointIndex = UnityEngine.Random.Range(0, spawnPoints.Length);
        }

        lastSpawnPoint = rndSpawnPointIndex;

        // TransformPoint(Vector3.zero) gives the spawn point's world position.
        GameObject enemyObject = Instantiate(unitPrefabs[UnityEngine.Random.Range(0, unitPrefabs.Length)], spawnPoints[rndSpawnPointIndex].transform.TransformPoint(Vector3.zero), Quaternion.identity);


        // Every unit prefab must carry an AI component, because followDistance is set on it right
        // after spawning.
        enemyObject.GetComponent<AI>().followDistance = 200;
    }
}
