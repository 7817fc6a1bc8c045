/*
 * Models a destructible tower whose top platforms carry units. Start can merge all child meshes
 * that share a material into one combined child per material, hiding the originals. A tenth of a
 * second later it records the units standing on the platforms and adjusts their AI. DestroyTower
 * runs when addDamage brings health to zero or the H key is pressed. It turns every part into a
 * falling rigidbody, removes the combined meshes and platform markers, ragdolls the recorded units
 * and plays a wood or stone break sound. The destroyed flag makes this happen only once.
 */
using UnityEngine;
using System.Collections.Generic;

public class Tower : MonoBehaviour
{

    /// <summary>
    /// Pieces that fall on destruction; every entry must be non-null when DestroyTower runs.
    /// </summary>
    public GameObject[] parts;
    /// <summary>
    /// Filled only by checkUnitsOnMe; DestroyTower ragdolls whatever it holds.
    /// </summary>
    public List<Unit> unitsOnTop = new List<Unit>();

    public GameObject unitSpawnMiddle;
    public GameObject unitSpawnMiddle2;
    /// <summary>
    /// Half-width, in x and z, of the square footprint around unitSpawnMiddle; distance2 plays the
    /// same role for unitSpawnMiddle2.
    /// </summary>
    public float distance = 3;
    public float distance2 = 3;
    public float health = 200;
    public bool wood = true;
    public bool combineMeshes = false;

    private GameObject[] combinedMeshes;
    private bool destroyed;

    void Start()
    {
        if (combineMeshes)
        {
            List<List<GameObject>> sortedByMats = new List<List<GameObject>>();
            MeshRenderer[] renders = gameObject.GetComponentsInChildren<MeshRenderer>();
            List<Material> materials = new List<Material>();
            // The first pass collects distinct shared materials and gives each one an empty list
            // at the same index.
            for (int i = 0; i < renders.Length; i++)
            {
                if (!materials.Contains(renders[i].sharedMaterial))
                {
                    materials.Add(renders[i].sharedMaterial);
                    sortedByMats.Add(new List<GameObject>());
                }

            }
            for (int i = 0; i < renders.Length; i++)
            {
                // The second pass puts each renderer's object into the list whose index matches
                // its material; renderers using materials A, B, A give list 0 two objects and list
                // 1 one.
                int index = System.Array.IndexOf(materials.ToArray(), renders[i].sharedMaterial);
                sortedByMats[index].Add(renders[i].gameObject);
            }
            combinedMeshes = new GameObject[sortedByMats.Count];
            for (int i = 0; i < sortedByMats.Count; i++)
            {
                CombineInstance[] combine = new CombineInstance[sortedByMats[i].Count];
                for (int j = 0; j < sortedByMats[i].Count; j++)
                {
                    combine[j] = new CombineInstance();
                    combine[j].mesh = sortedByMats[i][j].GetComponent<MeshFilter>().sharedMesh;
                    // The child's world matrix is expressed in the tower's local space, so the
                    // combined mesh, placed as a child at identity, draws where the originals
                    // stood.
                    combine[j].transform = gameObject.transform.worldToLocalMatrix * sortedByMats[i][j].transform.localToWorldMatrix;
                    // The original renderer is only hidden; DestroyTower shows it again when the
                    // parts fall.
                    sortedByMats[i][j].GetComponent<MeshRenderer>().enabled = false;
                }
                GameObject combinedGameObject = new GameObject("CombinedObject_" + i);
                combinedGameObject.transform.SetParent(gameObject.transform);
                combinedGameObject.transform.localScale = new Vector3(1, 1, 1);
                combinedGameObject.transform.localPosition = new Vector3(0, 0, 0);
                combinedGameObject.transform.localRotation = Quaternion.Euler(0, 0, 0);
                combinedGameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh();
                combinedGameObject.GetComponent<MeshFilter>().sharedMesh.CombineMeshes(combine);
                combinedGameObject.AddComponent<MeshRenderer>().sharedMaterial = materials[i];
                combinedMeshes[i] = combinedGameObject;

            }


        }
        // The platform check runs once, 0.1 seconds after Start, not every frame.
        Invoke("checkUnitsOnMe", 0.1f);
    }

    void checkUnitsOnMe()
    {
        unitsOnTop.Clear();
        Unit[] units = FindObjectsOfType<Unit>();
        for (int i = 0; i < units.Length; i++)
        {
            if (units[i] != null)
            {
                // A unit counts as on top when its height is within 1 of the marker's and it
                // passes the square footprint check.
                if (Mathf.Abs(units[i].transform.position.y - unitSpawnMiddle.transform.TransformPoint(Vector3.zero).y) <= 1f)
                {
                    if (flatDistanceCheck(unitSpawnMiddle.transform.TransformPoint(Vector3.zero), units[i].transform.position, distance))
                    {
                        unitsOnTop.Add(units[i]);
                        if (units[i].GetComponent<AI>() != null)
                        {
                            units[i].GetComponent<AI>().isOnPlatform = true;
                            units[i].GetComponent<AI>().moveSlowlyTowardsFarTargets = false;
                            if (units[i].GetComponent<Distance_AI>() != null)
                            {
                                // Ranged units get a fixed minimum attack distance of 7 and half
                                // again their reach, so 20 becomes 30; other AIs have
                                // followDistance cut to a tenth, so 10 becomes 1.
                                units[i].GetComponent<Distance_AI>().minAttackDistance = 7f;
                                units[i].GetComponent<Distance_AI>().attackDistance *= 1.5f;
                                units[i].GetComponent<Distance_AI>().followDistance *= 1.5f;
                            }
                            else
                            {
                                units[i].GetComponent<AI>().followDistance *= 0.1f;
                            }
                        }
                    }
                }
            }
        }
        // The second platform uses its own footprint, distance2.
        if (unitSpawnMiddle2 != null)
        {
            for (int i = 0; i < units.Length; i++)
            {
                if (units[i] != null)
                {
                    if (Mathf.Abs(units[i].transform.position.y - unitSpawnMiddle2.transform.TransformPoint(Vector3.zero).y) <= 1f)
                    {
                        if (flatDistanceCheck(unitSpawnMiddle2.transform.TransformPoint(Vector3.zero), units[i].transform.position, distance2))
                        {
                            // A unit that passes both platform tests is listed twice and has its
                            // distance changes applied twice.
                            unitsOnTop.Add(units[i]);
                            if (units[i].GetComponent<AI>() != null)
                            {
                                units[i].GetComponent<AI>().isOnPlatform = true;
                                units[i].GetComponent<AI>().moveSlowlyTowardsFarTargets = false;
                                if (units[i].GetComponent<Distance_AI>() != null)
                                {
                                    units[i].GetComponent<Distance_AI>().minAttackDistance = 7f;
                                    units[i].GetComponent<Distance_AI>().attackDistance *= 1.5f;
                                    units[i].GetComponent<Distance_AI>().followDistance *= 1.5f;

                                }
                                else
                                {
                                    units[i].GetComponent<AI>().followDistance *= 0.1f;
                                }
                            }
                        }
                    }
                }
            }

        }
    }

    /// <summary>
    /// x and z are compared separately, so the footprint is a square of side 2*distance and height
    /// is ignored. With midPos (0,0,0) and distance 3, (3, 5, -3) passes and (3.1, 0, 0) fails.
    /// </summary>
    bool flatDistanceCheck(Vector3 midPos, Vector3 pos, float distance)
    {
        if (Mathf.Abs(midPos.x - pos.x) <= distance && Mathf.Abs(midPos.z - pos.z) <= distance)
        {
            return true;
        }
        return false;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.H))
        {
            DestroyTower();
        }
    }

    public void DestroyTower()
    {
        // Later calls return here, so parts never get a second rigidbody setup or destruction
        // timer.
        if (destroyed) return;
        destroyed = true;
        for (int i = 0; i < parts.Length; i++)
        {
            if (parts[i].GetComponent<Rigidbody>() == null)
            {
                parts[i].AddComponent<Rigidbody>();
            }
            parts[i].GetComponent<Rigidbody>().useGravity = true;
            parts[i].GetComponent<Rigidbody>().isKinematic = false;
            parts[i].GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
            parts[i].GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            if (combineMeshes && parts[i].GetComponent<MeshRenderer>() != null)
            {
                parts[i].GetComponent<MeshRenderer>().enabled = true;
            }
            // Each part is removed after a random delay of 15 to 20 seconds.
            Destroy(parts[i], Random.Range(15, 20f));
        }
        if (unitSpawnMiddle != null)
        {
            Destroy(unitSpawnMiddle);
        }
        if (unitSpawnMiddle2 != null)
        {
            Destroy(unitSpawnMiddle2);
        }
        if (combinedMeshes != null)
        {
            if (combineMeshes)
            {
                for (int i = 0; i < combinedMeshes.Length; i++)
                {
                    // The mesh built in Start is destroyed explicitly, because destroying its
                    // GameObject does not free a Mesh created with new.
                    Destroy(combinedMeshes[i].GetComponent<MeshFilter>().sharedMesh);
                    Destroy(combinedMeshes[i]);

                }
            }
        }
        // Units without CharacterBodyParts (siege engines) have no ragdoll and are skipped.
        for (int i = 0; i < unitsOnTop.Count; i++)
        {
            if (unitsOnTop[i] != null && unitsOnTop[i].GetComponent<CharacterBodyParts>() != null)
            {
                unitsOnTop[i].GetComponent<CharacterBodyParts>().createCompleteRagdoll();
            }
        }
        if (wood)
        {
            SoundEffectController.playSoundEffect(SoundEffectController.EffectType.tower_break, this.gameObject.transform.position, 1f);
        }
        else
        {
            SoundEffectController.playSoundEffect(SoundEffectController.EffectType.castle_break, this.gameObject.transform.position, 1f);
        }
    }

    /// <summary>
    /// Repeated damage after health reaches zero calls DestroyTower again, which then does nothing.
    /// </summary>
    public void addDamage(float value)
    {
        // With health 200, a hit of 250 leaves -50, which triggers DestroyTower.
        health -= value;
        if (health <= 0)
        {
            DestroyTower();
        }
    }
}
