/*
 * Builds a seeded battlefield. The base is a 100 by 100 vertex grid, either flat or lifted by
 * Perlin noise, scaled threefold to about 297 by 297 units, with a collider on the TerrainPlane
 * layer. Grass, stones, trees and weather can be added as children of it. The terrain must exist
 * before anything is placed, because non-flat placement in createGrass, createTrees and
 * createSmallStones raycasts down onto that layer to find ground height. Each placement method
 * reseeds Random with its own offset (seed, seed + 1, seed + 2), so each layer comes out the same
 * whether or not the others are enabled. Grass and stones are merged into combined meshes, while
 * trees stay as separate tagged children.
 */
using System.Collections.Generic;
using UnityEngine;

public class RandomEnvironmentGenerator : MonoBehaviour
{
    /// <summary>
    /// Pool of placeable objects. Grass always comes from here, and trees and small stones come
    /// from here for every terrain type except Desert and RedKingdom.
    /// </summary>
    public EnvironmentObject[] environmentObjects;
    public Material grasslandTerrainMaterial;
    public Material desertTerrainMaterial;
    public Material snowTerrainMaterial;
    public Material redKingdomTerrainMaterial;
    /// <summary>
    /// Picked by terrain type in createGrass. The grass prefabs' own materials are not carried into
    /// the combined meshes, so these are the only grass materials shown.
    /// </summary>
    public Material grasslandGrassMaterial;
    public Material desertGrassMaterial;
    public Material snowGrassMaterial;
    public Material redKingdomGrassMaterial;
    /// <summary>
    /// Assigned to every tree on Snow terrain, replacing the prefab's material.
    /// </summary>
    public Material snowTreeMaterial;

    /// <summary>
    /// Tree and SmallStone entries used instead of environmentObjects on Desert terrain. Grass
    /// entries in this array are never read.
    /// </summary>
    public EnvironmentObject[] desertObjectReplacement;

    /// <summary>
    /// Same role as desertObjectReplacement, for RedKingdom terrain.
    /// </summary>
    public EnvironmentObject[] redKingdomObjectReplacement;

    /// <summary>
    /// Vertices per side of the terrain grid. With planeScale 3 the grid spans 0 to 99 * 3 = 297
    /// world units on x and z.
    /// </summary>
    public const int size = 100;
    /// <summary>
    /// Multiplies (coordinate + seed) before the value is sampled with Mathf.PerlinNoise.
    /// </summary>
    public const float scale = 242.1f;
    /// <summary>
    /// Noise lies roughly in 0..1, so terrain heights stay within about 0..3 units.
    /// </summary>
    public const float amplitude = 3;
    /// <summary>
    /// Scale of the terrain object. Placement ranges multiply their sizes by its x and z.
    /// </summary>
    public readonly Vector3 planeScale = new Vector3(3f, 1f, 3f);

    /// <summary>
    /// Instantiated under the terrain for Grassland weather, while snowPrefab is used for Snow.
    /// </summary>
    public GameObject rainPrefab;
    public GameObject sandStormPrefab;
    public GameObject snowPrefab;
    public GameObject dustPrefab;

    /// <summary>
    /// Number of instances each call of createGrass, createTrees and createSmallStones produces.
    /// Hidden from the Inspector but still public, so code can change them.
    /// </summary>
    [HideInInspector] public int grassAmount = 2500;
    [HideInInspector] public int treeAmount = 100;
    [HideInInspector] public int smallStoneAmount = 200;

    private void Start()
    {
    }

    /// <summary>
    /// Builds the mesh, assigns material and collider, then runs the placers in the order grass,
    /// stones, trees, adds weather, and returns the root object. With flat set, the placers skip
    /// raycasts and use height 0 plus their own lift.
    /// </summary>
    public GameObject createEnvironment(bool flat, bool placeGrass, bool placeRocks, bool placeTrees, CustomBattleData.CustomTerrainData.TerrainType type, int seed, bool weather)
    {
        Random.seed = seed;
        MeshData meshData = new MeshData();

        // Vertices are added x-major, so vertex (x, z) sits at index x * size + z, which the
        // triangle loop depends on.
        for (int x = 0; x < size; x++)
        {
            for (int z = 0; z < size; z++)
            {
                if (flat)
                {
                    meshData.vertices.Add(new Vector3(x, 0, z));
                }
                else
                {
                    // Offsetting both coordinates by seed shifts the sampled noise window, so
                    // different seeds give different hills. Height is the noise value times 3.
                    meshData.vertices.Add(new Vector3(x, Mathf.PerlinNoise((x + seed) * scale, (z + seed) * scale) * amplitude, z));
                }

                // Normals stay straight up whatever the vertex height.
                meshData.normals.Add(Vector3.up);
            }
        }

        // Vertex index is x * size + z. Each l emits two triangles toward the next column; the
        // last row index of a column is skipped, so no quad wraps into the next column.
        for (int l = 0; l < meshData.vertices.Count - size - 1; l++)
        {
            if ((l + 1) % size == 0)
                continue;
            // Example with size 100: l = 0 gives triangles (0, 1, 100) and (101, 100, 1), which
            // cover the quad between grid points (0,0), (0,1), (1,0) and (1,1).
            meshData.triangles.Add(l);
            meshData.triangles.Add(l + 1);
            meshData.triangles.Add(l + size);
            meshData.triangles.Add(l + 1 + size);
            meshData.triangles.Add(l + size);
            meshData.triangles.Add(l + 1);
        }

        GameObject plane = new GameObject("Terrain");
        plane.transform.localScale = planeScale;
        plane.transform.position = new Vector3(0, 0, 0);

        Mesh m = meshData.ToMesh();
        plane.AddComponent<MeshFilter>().mesh = m;

        // A terrain type outside these four cases leaves the plane without a MeshRenderer.
        switch (type)
        {
            case CustomBattleData.CustomTerrainData.TerrainType.Grassland:
                plane.AddComponent<MeshRenderer>().sharedMaterial = grasslandTerrainMaterial;
                break;
            case CustomBattleData.CustomTerrainData.TerrainType.Desert:
                plane.AddComponent<MeshRenderer>().sharedMaterial = desertTerrainMaterial;
                break;
            case CustomBattleData.CustomTerrainData.TerrainType.Snow:
                plane.AddComponent<MeshRenderer>().sharedMaterial = snowTerrainMaterial;
                break;
            case CustomBattleData.CustomTerrainData.TerrainType.RedKingdom:
                plane.AddComponent<MeshRenderer>().sharedMaterial = redKingdomTerrainMaterial;
                break;
        }

        // The collider reuses the rendered mesh. Together with the layer set next, it is what the
        // placement raycasts below look for.
        plane.AddComponent<MeshCollider>().sharedMesh = m;
        plane.layer = LayerMask.NameToLayer("TerrainPlane");

        if (placeGrass)
        {
            // Sizes of 100 give placement ranges of 0..300 on x and z, slightly past the 297 edge.
            // Non-flat points beyond the edge get no raycast hit and end up at height 0.
            createGrass(plane, seed, flat, type, size, size, 1000);
        }

        if (placeRocks)
        {
            // Stones use seed + 1 and a split limit of 200, which is halved to 100 on Desert and
            // RedKingdom.
            createSmallStones(plane, seed + 1, flat, type, size, size, 200);
        }

        if (placeTrees)
        {
           // Trees use seed + 2 and are placed last.
           createTrees(plane, seed + 2, flat, type,20);
        }

        // Only Grassland (rain) and Snow get a weather object. The Desert and RedKingdom cases add
        // nothing.
        if (weather)
        {
            switch (type)
            {
                case CustomBattleData.CustomTerrainData.TerrainType.Grassland:
                    //rain
                    GameObject currentWeather = Instantiate(rainPrefab);
                    currentWeather.transform.SetParent(plane.transform);
                    // Local scale 1 under the plane's scale of 3 gives the effect a world scale of
                    // 3. Local (50, 100, 50) lands at world (150, 300, 150), above the middle of
                    // the terrain.
                    currentWeather.transform.localScale = new Vector3(1, 1, 1);
                    currentWeather.transform.localPosition = new Vector3(50f, 100f, 50f);
                    break;
                case CustomBattleData.CustomTerrainData.TerrainType.Desert:
                    break;
                case CustomBattleData.CustomTerrainData.TerrainType.Snow:
                    //snow
                    GameObject currentWeather2 = Instantiate(snowPrefab);
                    currentWeather2.transform.SetParent(plane.transform);
                    currentWeather2.transform.localScale = new Vector3(1, 1, 1);
                    currentWeather2.transform.localPosition = new Vector3(50f, 100f, 50f);
                    break;
                case CustomBattleData.CustomTerrainData.TerrainType.RedKingdom:
                    break;
            }
        }

        return plane;
    }

    /// <summary>
    /// Instanciates Grass and combines it to a single mesh. Withouth special weight in the current implementation
    /// </summary>
    /// <param name="plane">Parent of the created Grass object</param>
    /// <param name="seed">seed for random</param>
    /// <param name="flat">should placement be flat or on terrain</param>
    /// <param name="type">Terrain Type</param>
    /// <param name="sizeX">size between 0 and sizeX for x coord</param>
    /// <param name="sizeZ">size between 0 and sizeZ for z coord</param>
    /// <param name="combinedMeshSplitLimit">Limit of how many meshes after combining are in one mesh</param>
    /// <param name="midPointTerrain">dpes the terrain go from -x to sizeX and -z to sizeZ, else sizeX and sizeZ  to be empty</param>
    public void createGrass(GameObject plane, int seed, bool flat, CustomBattleData.CustomTerrainData.TerrainType type, int sizeX, int sizeZ, int combinedMeshSplitLimit = 1000, params bool[] midPointTerrain)
    {
        // Reseeding here makes grass placement depend only on seed, sizes and grassAmount, not on
        // earlier Random calls.
        Random.seed = seed;
        List<EnvironmentObject> types = new List<EnvironmentObject>();

        // Only Grass entries of environmentObjects are candidates, on every terrain type. At least
        // one is needed: Random.Range(0, 0) returns 0, and types[0] would then be out of range.
        for (int i = 0; i < environmentObjects.Length; i++)
        {
            if (environmentObjects[i].type == EnvironmentObject.EnvironmentObjectType.Grass)
            {
                types.Add(environmentObjects[i]);
            }
        }

        List<CombineInstance> combine = new List<CombineInstance>();

        //placement

        //random rotation
        for (int i = 0; i < grassAmount; i++)
        {
            // Integer Random.Range excludes its upper bound, so each grass type is equally likely
            // to be picked.
            GameObject o = Instantiate(types[Random.Range(0, types.Count)].prefab);
            float x = 0;
            float z = 0;
            // With no flag, or a false first flag, positions fill 0..sizeX * 3 by 0..sizeZ * 3. A
            // true first flag centres them instead, so sizeX 100 gives x in -150..150.
            if (midPointTerrain == null || midPointTerrain.Length == 0)
            {
                x = Random.Range(0, sizeX * planeScale.x);
                z = Random.Range(0, sizeZ * planeScale.z);
            }
            else if (!midPointTerrain[0])
            {
                x = Random.Range(0, sizeX * planeScale.x);
                z = Random.Range(0, sizeZ * planeScale.z);
            }
            else
            {
                x = Random.Range(-sizeX * planeScale.x * 0.5f, sizeX * planeScale.x * 0.5f);
                z = Random.Range(-sizeZ * planeScale.z * 0.5f, sizeZ * planeScale.z * 0.5f);
            }

            if (flat)
            {
                o.transform.position = new Vector3(x, 0, z);
            }
            else
            {
                RaycastHit hit;
                // Rays start at height 1000 and only hit the TerrainPlane layer, so other objects
                // never lift the grass. A miss leaves the grass at height 0.
                bool didHit = Physics.Raycast(new Vector3(x, 1000, z), Vector3.down, out hit, Mathf.Infinity, LayerMask.GetMask("TerrainPlane"));
                float y = 0;
                if (didHit)
                {
                    y = hit.point.y;
                }
                o.transform.position = new Vector3(x, y, z);
            }

            // Keeps the prefab's own x and z tilt and randomises only the yaw.
            o.transform.rotation = Quaternion.Euler(o.transform.rotation.eulerAngles.x, Random.Range(0f, 360f), o.transform.rotation.eulerAngles.z);

            CombineInstance instance = new CombineInstance();
            // The mesh and world matrix are captured before Destroy, so the combined mesh keeps
            // this placement after the temporary object is gone.
            instance.mesh = o.GetComponent<MeshFilter>().sharedMesh;
            instance.transform = o.transform.localToWorldMatrix;

            combine.Add(instance);
            Destroy(o);
        }

        List<List<CombineInstance>> splitMeshes = new List<List<CombineInstance>>();

        // Takes chunks of exactly combinedMeshSplitLimit from the end of the list, and the
        // remainder becomes the last chunk. With 2500 grass and a limit of 1000 this gives chunks
        // of 1000, 1000 and 500, so three combined objects.
        while (combine.Count > combinedMeshSplitLimit)
        {
            int counter = 0;
            List<CombineInstance> lastList = new List<CombineInstance>();

            for (int i = combine.Count - 1; i >= 0; i--)
            {
                lastList.Add(combine[i]);
                combine.RemoveAt(i);
                counter++;

                if (counter == combinedMeshSplitLimit)
                {
                    break;
                }
            }

            splitMeshes.Add(lastList);
        }

        splitMeshes.Add(combine);

        for (int i = 0; i < splitMeshes.Count; i++)
        {
            // Each chunk becomes its own child object with one grass material chosen by terrain
            // type. Unlike the stone chunks, these have no collider.
            GameObject o = new GameObject("CombinedGrassMesh_" + i.ToString());
            o.AddComponent<MeshFilter>().mesh = new Mesh();
            // CombineMeshes bakes each instance's world matrix into the vertices, so the new
            // object itself needs no offset.
            o.GetComponent<MeshFilter>().mesh.CombineMeshes(splitMeshes[i].ToArray());

            switch (type)
            {
                case CustomBattleData.CustomTerrainData.TerrainType.Grassland:
                    o.AddComponent<MeshRenderer>().sharedMaterial = grasslandGrassMaterial;
                    break;
                case CustomBattleData.CustomTerrainData.TerrainType.Desert:
                    o.AddComponent<MeshRenderer>().sharedMaterial = desertGrassMaterial;
                    break;
                case CustomBattleData.CustomTerrainData.TerrainType.Snow:
                    o.AddComponent<MeshRenderer>().sharedMaterial = snowGrassMaterial;
                    break;
                case CustomBattleData.CustomTerrainData.TerrainType.RedKingdom:
                    o.AddComponent<MeshRenderer>().sharedMaterial = redKingdomGrassMaterial;
                    break;
            }
            // SetParent keeps the world pose, so the baked vertices stay where they were placed
            // despite the plane's scale of 3.
            o.transform.SetParent(plane.transform);
        }
    }

    /// <summary>
    /// Instanciates Trees as children of the plane. Withouth special weight in the current implementation
    /// </summary>
    /// <param name="plane">Parent of the created Tree objects</param>
    /// <param name="seed">seed for random</param> 
    /// <param name="flat">should placement be flat or on terrain</param>
    /// <param name="type">Terrain Type</param>
    /// <param name="combinedMeshSplitLimit">not used in the current implementation</param>
    public void createTrees(GameObject plane, int seed, bool flat, CustomBattleData.CustomTerrainData.TerrainType type, int combinedMeshSplitLimit = 20)
    {
        // Desert and RedKingdom take Tree entries from their replacement arrays, and every other
        // type takes them from environmentObjects. The chosen list must not be empty.
        Random.seed = seed;
        List<EnvironmentObject> types = new List<EnvironmentObject>();

        if (type != CustomBattleData.CustomTerrainData.TerrainType.Desert && type != CustomBattleData.CustomTerrainData.TerrainType.RedKingdom)
        {
            for (int i = 0; i < environmentObjects.Length; i++)
            {
                if (environmentObjects[i].type == EnvironmentObject.EnvironmentObjectType.Tree)
                {
                    types.Add(environmentObjects[i]);
                }
            }
        }
        else if (type == CustomBattleData.CustomTerrainData.TerrainType.RedKingdom)
        {
            for (int i = 0; i < redKingdomObjectReplacement.Length; i++)
            {
                if (redKingdomObjectReplacement[i].type == EnvironmentObject.EnvironmentObjectType.Tree)
                {
                    types.Add(redKingdomObjectReplacement[i]);
                }
            }
        }
        else
        {
            for (int i = 0; i < desertObjectReplacement.Length; i++)
            {
                if (desertObjectReplacement[i].type == EnvironmentObject.EnvironmentObjectType.Tree)
                {
                    types.Add(desertObjectReplacement[i]);
                }
            }
        }

        List<MeshFilter> meshFilters = new List<MeshFilter>();

        for (int i = 0; i < treeAmount; i++)
        {
            EnvironmentObject o = types[Random.Range(0, types.Count)];
            GameObject current = Instantiate(o.prefab);
            // Trees always cover 0..size * 3 from the origin, since this method takes no size or
            // centring arguments.
            float x = Random.Range(0, size * planeScale.x);
            float z = Random.Range(0, size * planeScale.z);

            if (flat)
            {
                // Lifts the tree by its renderer's half height, measured before the random scale
                // below is applied. For example, extents.y of 1 puts its centre at height 1.
                current.transform.position = new Vector3(x, current.GetComponent<MeshRenderer>().bounds.extents.y, z);
            }
            else
            {
                RaycastHit hit;
                // Rays start at height 100 and reach 300 units down, well past the 0..3 terrain
                // heights.
                bool didHit = Physics.Raycast(new Vector3(x, 100, z), Vector3.down, out hit, 300f, LayerMask.GetMask("TerrainPlane"));
                float y = 0;
                if (didHit)
                {
                    y = hit.point.y;
                }
                current.transform.position = new Vector3(x, y + current.GetComponent<MeshRenderer>().bounds.extents.y, z);
            }

            current.transform.rotation = Quaternion.Euler(current.transform.rotation.eulerAngles.x, Random.Range(0f, 360f), current.transform.rotation.eulerAngles.z);

            // Each axis is scaled independently within scaleMin..scaleMax and then multiplied by
            // 100. A range of 0.8..1.2 gives a local scale of 80..120.
            Vector3 realScale = new Vector3(0f,0f,0f);
            realScale.x = Random.Range(o.scaleMin.x, o.scaleMax.x);
            realScale.x *= 100f;
            realScale.y = Random.Range(o.scaleMin.y, o.scaleMax.y);
            realScale.y *= 100f;
            realScale.z = Random.Range(o.scaleMin.z, o.scaleMax.z);
            realScale.z *= 100f;
            current.transform.localScale = realScale;

            // SetParent keeps the world pose, so under the plane's scale of 3 the local values are
            // adjusted to preserve the world position and size.
            current.transform.SetParent(plane.transform);
            // The Tree tag must exist in the project's tag list.
            current.tag = "Tree";

            // Only Snow swaps the material. All other types keep the prefab's own material.
            switch (type)
            {
                case CustomBattleData.CustomTerrainData.TerrainType.Grassland:
                    break;
                case CustomBattleData.CustomTerrainData.TerrainType.Desert:
                    break;
                case CustomBattleData.CustomTerrainData.TerrainType.Snow:
                    current.GetComponent<MeshRenderer>().sharedMaterial = snowTreeMaterial;
                    break;
                case CustomBattleData.CustomTerrainData.TerrainType.RedKingdom:
                    break;
            }

            meshFilters.Add(current.GetComponent<MeshFilter>());
        }
    }

    /// <summary>
    /// Same flow as createGrass, except stones come from the pool for the terrain type and each
    /// combined chunk also gets a MeshCollider on the default layer. Because of that layer, later
    /// terrain raycasts ignore the stones.
    /// </summary>
    public void createSmallStones(GameObject plane, int seed, bool flat, CustomBattleData.CustomTerrainData.TerrainType type, int sizeX, int sizeZ, int combinedMeshSplitLimit = 200, params bool[] midPointTerrain)
    {
        Random.seed = seed;
        List<EnvironmentObject> types = new List<EnvironmentObject>();

        if (type != CustomBattleData.CustomTerrainData.TerrainType.Desert && type != CustomBattleData.CustomTerrainData.TerrainType.RedKingdom)
        {
            for (int i = 0; i < environmentObjects.Length; i++)
            {
                if (environmentObjects[i].type == EnvironmentObject.EnvironmentObjectType.SmallStone)
                {
                    types.Add(environmentObjects[i]);
                }
            }
        }
        else if (type == CustomBattleData.CustomTerrainData.TerrainType.RedKingdom)
        {
            // Desert and RedKingdom halve the split limit, so 200 becomes 100 and 200 stones
            // produce two combined objects instead of one.
            combinedMeshSplitLimit /= 2;

            for (int i = 0; i < redKingdomObjectReplacement.Length; i++)
            {
                if (redKingdomObjectReplacement[i].type == EnvironmentObject.EnvironmentObjectType.SmallStone)
                {
                    types.Add(redKingdomObjectReplacement[i]);
                }
            }
        }
        else
        {
            combinedMeshSplitLimit /= 2;

            for (int i = 0; i < desertObjectReplacement.Length; i++)
            {
                if (desertObjectReplacement[i].type == EnvironmentObject.EnvironmentObjectType.SmallStone)
                {
                    types.Add(desertObjectReplacement[i]);
                }
            }
        }

        List<CombineInstance> combine = new List<CombineInstance>();

        for (int i = 0; i < smallStoneAmount; i++)
        {
            EnvironmentObject o = types[Random.Range(0, types.Count)];
            GameObject current = Instantiate(o.prefab);
            float x = 0;
            float z = 0;
            if (midPointTerrain == null || midPointTerrain.Length == 0)
            {
                x = Random.Range(0, sizeX * planeScale.x);
                z = Random.Range(0, sizeZ * planeScale.z);
            }
            else if (!midPointTerrain[0])
            {
                x = Random.Range(0, sizeX * planeScale.x);
                z = Random.Range(0, sizeZ * planeScale.z);
            }
            else
            {
                x = Random.Range(-sizeX * planeScale.x * 0.5f, sizeX * planeScale.x * 0.5f);
                z = Random.Range(-sizeZ * planeScale.z * 0.5f, sizeZ * planeScale.z * 0.5f);
            }

            if (flat)
            {
                // On Grassland and RedKingdom stones are raised by only half their half height, so
                // they sit partly sunk. On other types they rest at their full extents.
                if (type == CustomBattleData.CustomTerrainData.TerrainType.Grassland || type == CustomBattleData.CustomTerrainData.TerrainType.RedKingdom)
                {
                    current.transform.position = new Vector3(x, current.GetComponent<MeshRenderer>().bounds.extents.y * 0.5f, z);
                }
                else
                {
                    current.transform.position = new Vector3(x, current.GetComponent<MeshRenderer>().bounds.extents.y, z);
                }
            }
            else
            {
                RaycastHit hit;
                bool didHit = Physics.Raycast(new Vector3(x, 100, z), Vector3.down, out hit, 300f, LayerMask.GetMask("TerrainPlane"));
                float y = 0;
                if (didHit)
                {
                    y = hit.point.y;
                }

                if (type == CustomBattleData.CustomTerrainData.TerrainType.Grassland || type == CustomBattleData.CustomTerrainData.TerrainType.RedKingdom)
                {
                    current.transform.position = new Vector3(x, y + current.GetComponent<MeshRenderer>().bounds.extents.y * 0.5f, z);
                }
                else
                {
                    current.transform.position = new Vector3(x, y + current.GetComponent<MeshRenderer>().bounds.extents.y, z);
                }
            }

            current.transform.rotation = Quaternion.Euler(current.transform.rotation.eulerAngles.x, Random.Range(0f, 360f), current.transform.rotation.eulerAngles.z);

            CombineInstance instance = new CombineInstance();
            instance.mesh = current.GetComponent<MeshFilter>().sharedMesh;
            instance.transform = current.transform.localToWorldMatrix;

            combine.Add(instance);
            Destroy(current);
        }

        List<List<CombineInstance>> splitMeshes = new List<List<CombineInstance>>();

        while (combine.Count > combinedMeshSplitLimit)
        {
            int counter = 0;
            List<CombineInstance> lastList = new List<CombineInstance>();

            for (int i = combine.Count - 1; i >= 0; i--)
            {
                lastList.Add(combine[i]);
                combine.RemoveAt(i);
                counter++;

                if (counter == combinedMeshSplitLimit)
                {
                    break;
                }
            }

            splitMeshes.Add(lastList);
        }

        splitMeshes.Add(combine);

        for (int i = 0; i < splitMeshes.Count; i++)
        {
            GameObject o = new GameObject("CombinedSmallStoneMesh_" + i.ToString());
            o.AddComponent<MeshFilter>().mesh = new Mesh();
            o.GetComponent<MeshFilter>().mesh.CombineMeshes(splitMeshes[i].ToArray());
            // Every chunk takes the materials of the first candidate prefab, whichever prefabs its
            // instances came from.
            o.AddComponent<MeshRenderer>().sharedMaterials = types[0].prefab.GetComponent<MeshRenderer>().sharedMaterials;

            // The collider gets its own combined mesh built from the same instances, so it matches
            // the rendered stones.
            o.AddComponent<MeshCollider>().sharedMesh = new Mesh();
            o.GetComponent<MeshCollider>().sharedMesh.CombineMeshes(splitMeshes[i].ToArray());

            o.transform.SetParent(plane.transform);
        }
    }
}

/// <summary>
/// One placeable prefab with its category and a per-axis scale range, which createTrees reads.
/// Marked serializable so arrays of these can be edited on RandomEnvironmentGenerator.
/// </summary>
[System.Serializable]
public class EnvironmentObject
{
    public GameObject prefab;
    public bool randomXRotation;
    public bool randomYRotation;
    public bool randomZRotation;
    public bool randomScale;
    public Vector3 scaleMin;
    public Vector3 scaleMax;

    public EnvironmentObjectType type;

    public EnvironmentObject(GameObject prefab, bool randomXRotation, bool randomYRotation, bool randomZRotation, bool randomScale, Vector3 scaleMin, Vector3 scaleMax, EnvironmentObjectType type)
    {
        this.prefab = prefab;
        this.randomXRotation = randomXRotation;
        this.randomYRotation = randomYRotation;
        this.randomZRotation = randomZRotation;
        this.randomScale = randomScale;
        this.scaleMin = scaleMin;
        this.scaleMax = scaleMax;

        this.type = type;
    }

    public EnvironmentObject()
    {

    }

    /// <summary>
    /// Category the placers use to filter the object pools.
    /// </summary>
    public enum EnvironmentObjectType
    {
        Grass,
        SmallStone,
        Tree,
    }
}
