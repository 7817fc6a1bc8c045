/*
 * Runs a destructible castle built from chunks. At start it sizes each placement area from its
 * BoxCollider, merges each chunk's parts into one wood mesh and one stone mesh while hiding the
 * originals, and changes the AI of units standing on those areas. addDamage finds the chunk that
 * owns a hit part and lowers its health; destroyChunk then removes the merged meshes, turns the
 * real parts into falling rigidbodies, may break the last chunk too, knocks down units and siege
 * weapons on that chunk's areas, and plays a break sound.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class Castle : MonoBehaviour {
    /// <summary>
    /// One breakable section: hits on any of its parts count against health. combinedObject1 holds
    /// the merged wood mesh and combinedObject2 the merged stone mesh; either stays unset when the
    /// chunk has no parts of that kind. destroyed is not serialized, so it starts false each run.
    /// </summary>
    [System.Serializable]
    public class CastleChunk
    {
        public GameObject[] parts;
        public float health;

        public GameObject combinedObject1;
        public GameObject combinedObject2;

        public UnitPositionCollider[] unitPlacementAreas;

        [System.NonSerialized]
        public bool destroyed;
    }

    /// <summary>
    /// A rectangle on top of a chunk where units stand. xWidth and zWidth are half-widths measured
    /// from the position object's origin, and Start replaces them with the collider's extents.
    /// </summary>
    [System.Serializable]
    public class UnitPositionCollider
    {
        public GameObject positionObject;

        public float xWidth = 3f;
        public float zWidth = 3f;
        //Default Size;

        public bool flatRegionCheck(Vector3 pos)
        {
            Vector3 objectPos = positionObject.transform.TransformPoint(Vector3.zero);

            if (Mathf.Abs(objectPos.x - pos.x) <= xWidth && Mathf.Abs(objectPos.z - pos.z) <= zWidth)
                return true;

            return false;
        }
    }

    public CastleChunk[] chunks;

    public Material castleWoodMaterial;
    public Material castleStoneMaterial;

    // Use this for initialization
    void Start() {
        //For every chunk generate their combinedMesh.
        foreach (CastleChunk chunk in chunks) {

            for (int i = 0; i < chunk.unitPlacementAreas.Length; i++)
            {
                if (chunk.unitPlacementAreas[i].positionObject != null)
                {
                    // bounds.extents are world-space half sizes, matching the half-width test
                    // above; the result is used directly, so each positionObject needs a
                    // BoxCollider.
                    chunk.unitPlacementAreas[i].xWidth = chunk.unitPlacementAreas[i].positionObject.GetComponent<BoxCollider>().bounds.extents.x;
                    chunk.unitPlacementAreas[i].zWidth = chunk.unitPlacementAreas[i].positionObject.GetComponent<BoxCollider>().bounds.extents.z;
                }
            }

            //Seperate Woodmaterial objects from stone ones.
            List<MeshRenderer> woodObjects = new List<MeshRenderer>();
            List<MeshRenderer> stoneObjects = new List<MeshRenderer>();
            // Parts without a Renderer stay out of both meshes. Any material other than
            // castleWoodMaterial counts as stone, and a part with a Renderer must also carry a
            // MeshRenderer and MeshFilter, which the loops below read.
            foreach (GameObject part in chunk.parts) {
                if (part.GetComponent<Renderer>() != null) {
                    if (part.GetComponent<Renderer>().sharedMaterial == castleWoodMaterial) {
                        woodObjects.Add(part.GetComponent<MeshRenderer>());
                    }
                    else {
                        stoneObjects.Add(part.GetComponent<MeshRenderer>());
                    }
                }
            }

            //WoodParts
            if (woodObjects.Count > 0) {
                CombineInstance[] combine = new CombineInstance[woodObjects.Count];
                for (int i = 0; i < woodObjects.Count; i++) {
                    combine[i] = new CombineInstance();
                    combine[i].mesh = woodObjects[i].GetComponent<MeshFilter>().sharedMesh;
                    // Moves each part's vertices from its own space into the castle's local space,
                    // which is why the merged object is placed at the castle's origin with no
                    // rotation and unit scale.
                    combine[i].transform = transform.worldToLocalMatrix * woodObjects[i].transform.localToWorldMatrix;

                    //Disable the renderer of the part that are combined
                    woodObjects[i].enabled = false;
                }

                //Create a new gameobject for the combined woodparts and give it the material
                GameObject combinedObject = new GameObject("CombinedObject");
                combinedObject.transform.SetParent(gameObject.transform);
                combinedObject.transform.localScale = new Vector3(1f, 1f, 1f);
                combinedObject.transform.localPosition = new Vector3(0, 0, 0);
                combinedObject.transform.localRotation = Quaternion.Euler(0, 0, 0);
                // Each chunk gets its own new Mesh per material. CombineMeshes merges submeshes by
                // default, so the single material covers the whole result.
                combinedObject.AddComponent<MeshFilter>().sharedMesh = new Mesh();
                combinedObject.GetComponent<MeshFilter>().sharedMesh.CombineMeshes(combine);
                combinedObject.AddComponent<MeshRenderer>().sharedMaterial = castleWoodMaterial;

                // Kept so destroyChunk can remove the merged wood mesh when the chunk breaks.
                chunk.combinedObject1 = combinedObject;
            }

            //StoneParts
            if (stoneObjects.Count > 0) {
                // Same steps as the wood parts, using the stone material and stored in
                // combinedObject2.
                CombineInstance[] combine = new CombineInstance[stoneObjects.Count];
                for (int i = 0; i < stoneObjects.Count; i++) {
                    combine[i] = new CombineInstance();
                    combine[i].mesh = stoneObjects[i].GetComponent<MeshFilter>().sharedMesh;
                    combine[i].transform = transform.worldToLocalMatrix * stoneObjects[i].transform.localToWorldMatrix;

                    //Disable the renderer of the part that are combined
                    stoneObjects[i].enabled = false;
                }

                //Create a new gameobject for the combined stoneparts and give it the material
                GameObject combinedObject = new GameObject("CombinedObject");
                combinedObject.transform.SetParent(gameObject.transform);
                combinedObject.transform.localScale = new Vector3(1f, 1f, 1f);
                combinedObject.transform.localPosition = new Vector3(0, 0, 0);
                combinedObject.transform.localRotation = Quaternion.Euler(0, 0, 0);
                combinedObject.AddComponent<MeshFilter>().sharedMesh = new Mesh();
                combinedObject.GetComponent<MeshFilter>().sharedMesh.CombineMeshes(combine);
                combinedObject.AddComponent<MeshRenderer>().sharedMaterial = castleStoneMaterial;

                chunk.combinedObject2 = combinedObject;
            }
        }

        //Adjust the AI of units standing on the castle platforms
        Unit[] allUnits = FindObjectsOfType<Unit>();
        // Runs once at start, so units placed on walls later keep their ground settings. A unit
        // inside two overlapping areas gets its multipliers from the first one only.
        for(int u = 0; u < allUnits.Length; u++)
        {
            for (int i = 0; i < chunks.Length; i++)
            {
                for (int k = 0; k < chunks[i].unitPlacementAreas.Length; k++)
                {
                    // Placement areas without a positionObject are skipped, as in the size setup above.
                    if (allUnits[u] != null && chunks[i].unitPlacementAreas[k].positionObject != null)
                    {
                        // A unit counts as standing on an area when its height is within 1 unit of
                        // the area's origin and its x and z lie inside the rectangle.
                        if (Mathf.Abs(allUnits[u].transform.position.y - chunks[i].unitPlacementAreas[k].positionObject.transform.TransformPoint(Vector3.zero).y) <= 1f &&
                            chunks[i].unitPlacementAreas[k].flatRegionCheck(allUnits[u].transform.position))
                        {
                            // Because isOnPlatform is tested before it is set, the multipliers
                            // below cannot stack on a unit that has already been changed.
                            if (allUnits[u].GetComponent<AI>() != null && !allUnits[u].GetComponent<AI>().isOnPlatform)
                            {
                                allUnits[u].GetComponent<AI>().isOnPlatform = true;
                                allUnits[u].GetComponent<AI>().moveSlowlyTowardsFarTargets = false;       

                                if (allUnits[u].GetComponent<Distance_AI>() != null)
                                {
                                    // k is the area's position in its chunk's array. The area at
                                    // index 1 gives ranged units 1.5 times their range and a
                                    // minimum attack distance of 15, while every other area
                                    // doubles the range with a minimum of 7. Example:
                                    // attackDistance 20 becomes 30 on area 1 and 40 elsewhere.
                                    if (k == 1)
                                    {
                                        allUnits[u].GetComponent<Distance_AI>().attackDistance *= 1.5f;
                                        allUnits[u].GetComponent<Distance_AI>().followDistance *= 1.5f;
                                        allUnits[u].GetComponent<Distance_AI>().minAttackDistance = 15f;
                                    }
                                    else
                                    {
                                        allUnits[u].GetComponent<Distance_AI>().attackDistance *= 2f;
                                        allUnits[u].GetComponent<Distance_AI>().followDistance *= 2f;
                                         allUnits[u].GetComponent<Distance_AI>().minAttackDistance = 7f;
                                    }
                                }
                                else
                                {
                                    // Other non-siege units keep a tenth of their follow distance,
                                    // so 10 becomes 1; the three siege weapon AIs keep theirs
                                    // unchanged.
                                    if(allUnits[u].GetComponent<Ballista_AI>() == null && allUnits[u].GetComponent<Catapult_AI>() == null && allUnits[u].GetComponent<Hwacha_AI>() == null)
                                        allUnits[u].GetComponent<AI>().followDistance *= 0.1f;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses the first chunk whose parts array contains the exact hit object; a hit on a child of a
    /// part, or on an object outside every chunk, is ignored. Example: a chunk at 100 health hit
    /// twice for 60 drops to -20 and breaks on the second hit.
    /// </summary>
    public void addDamage(GameObject hitGameObject, float damage) {
        CastleChunk chunk = chunks.FirstOrDefault(n => System.Array.IndexOf(n.parts, hitGameObject) != -1);
        if (chunk == null) return;

        chunk.health -= damage;
        // Health keeps dropping after a chunk is destroyed, so every later hit on a part of that
        // chunk calls destroyChunk again, which then does nothing.
        if (chunk.health <= 0f)
            destroyChunk(chunk);
    }

    /// <summary>
    /// The flag is set before anything else, so the cascading call below and repeated calls from
    /// addDamage return at once.
    /// </summary>
    public void destroyChunk(CastleChunk chunk) {
        if (chunk.destroyed) return;
        chunk.destroyed = true;

        //Cascading Chunks;
        for(int i = 0; i < chunks.Length; i++) {
            if(chunks[i] == chunk) {
                // Breaking the chunk at index 0 or 3 also breaks the last chunk in the array; when
                // the last chunk is itself at index 0 or 3, the flag above ends the recursion.
                if(i == 0 || i == 3) destroyChunk(chunks[chunks.Length-1]);
                break;
            }
        }

        //Remove the combined meshes
        Destroy(chunk.combinedObject1);
        Destroy(chunk.combinedObject2);

        //Create Ragdoolparts for the actual meshes.
        for (int i = 0; i < chunk.parts.Length; i++) {
            if (chunk.parts[i] != null) {
                if (chunk.parts[i].GetComponent<MeshRenderer>() != null)
                    chunk.parts[i].GetComponent<MeshRenderer>().enabled = true;

                if (chunk.parts[i].GetComponent<Rigidbody>() == null) {
                    chunk.parts[i].AddComponent<Rigidbody>();
                }
                chunk.parts[i].GetComponent<Rigidbody>().useGravity = true;
                chunk.parts[i].GetComponent<Rigidbody>().isKinematic = false;
                chunk.parts[i].GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
                chunk.parts[i].GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.Continuous;

                // Falling parts are removed after 40 to 50 seconds.
                Destroy(chunk.parts[i], UnityEngine.Random.Range(40f, 50f));
            }
        }

        //Destroy any weapons that are standing there.
        Unit[] allUnits = FindObjectsOfType<Unit>();
        for(int u = 0; u < allUnits.Length; u++)
        {
            if (allUnits[u] != null)
            {
                for (int i = 0; i < chunk.unitPlacementAreas.Length; i++)
                {
                    // Uses the same 1-unit height and x, z rectangle test as Start.
                    if (chunk.unitPlacementAreas[i].positionObject != null &&
                        Mathf.Abs(allUnits[u].transform.position.y - chunk.unitPlacementAreas[i].positionObject.transform.TransformPoint(Vector3.zero).y) <= 1f &&
                        chunk.unitPlacementAreas[i].flatRegionCheck(allUnits[u].transform.position))
                    {
                        // Characters become full ragdolls. Otherwise each siege weapon AI found
                        // turns its object into a physics body that is removed after 10 to 15
                        // seconds, and a set controlUnit that has CharacterBodyParts is ragdolled
                        // as well.
                        if (allUnits[u].GetComponent<CharacterBodyParts>() != null)
                        {
                            allUnits[u].GetComponent<CharacterBodyParts>().createCompleteRagdoll();
                        }
                        else
                        {
                            if (allUnits[u].GetComponent<Catapult_AI>() != null)
                            {
                                // AddComponent fails if a Rigidbody is already present, so a
                                // weapon standing in two areas only receives a body once.
                                allUnits[u].gameObject.AddComponent<Rigidbody>();
                                // Mesh colliders are made convex, as Unity requires on an object
                                // with a non-kinematic Rigidbody.
                                foreach(MeshCollider c in allUnits[u].GetComponentsInChildren<MeshCollider>())
                                {
                                    c.convex = true;
                                }
                                Destroy(allUnits[u].gameObject, UnityEngine.Random.Range(10f, 15f));

                                if(allUnits[u].GetComponent<Catapult_AI>().controlUnit != null &&
                                    allUnits[u].GetComponent<Catapult_AI>().controlUnit.GetComponent<CharacterBodyParts>() != null)
                                    allUnits[u].GetComponent<Catapult_AI>().controlUnit.GetComponent<CharacterBodyParts>().createCompleteRagdoll();
                            }
                            if (allUnits[u].GetComponent<Ballista_AI>() != null)
                            {
                                allUnits[u].gameObject.AddComponent<Rigidbody>();
                                foreach (MeshCollider c in allUnits[u].GetComponentsInChildren<MeshCollider>())
                                {
                                    c.convex = true;
                                }
                                Destroy(allUnits[u].gameObject, UnityEngine.Random.Range(10f, 15f));

                                if (allUnits[u].GetComponent<Ballista_AI>().controlUnit != null &&
                                    allUnits[u].GetComponent<Ballista_AI>().controlUnit.GetComponent<CharacterBodyParts>() != null)
                                    allUnits[u].GetComponent<Ballista_AI>().controlUnit.GetComponent<CharacterBodyParts>().createCompleteRagdoll();
                            }
                            if (allUnits[u].GetComponent<Hwacha_AI>() != null)
                            {
                                // Unlike the two weapons above, its mesh colliders are not made
                                // convex.
                                allUnits[u].gameObject.AddComponent<Rigidbody>();
                                Destroy(allUnits[u].gameObject, UnityEngine.Random.Range(10f, 15f));

                                if (allUnits[u].GetComponent<Hwacha_AI>().controlUnit != null &&
                                    allUnits[u].GetComponent<Hwacha_AI>().controlUnit.GetComponent<CharacterBodyParts>() != null)
                                    allUnits[u].GetComponent<Hwacha_AI>().controlUnit.GetComponent<CharacterBodyParts>().createCompleteRagdoll();
                            }
                        }
                    }
                }
            }
        }

        // The sound plays at the first part's world position. A cascaded chunk plays its own sound
        // first, because its call ran earlier in this method.
        SoundEffectController.playSoundEffect(SoundEffectController.EffectType.castle_break, chunk.parts[0].transform.TransformPoint(Vector3.zero), 1f);
    }
}
