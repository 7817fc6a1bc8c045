/*
 * Photographs each unit in the scene one at a time and saves each picture as a PNG named after the
 * unit's GameObject. Awake first disables every Weapon and removes all CharacterBodyParts and
 * HealthComponent components. Start then gathers every Unit and runs a coroutine over them. For
 * each unit the coroutine moves it to unitPos, waits a few frames, renders the main camera and
 * reads the result from iconRenderTexture, then parks the unit out of view before moving on to the
 * next one.
 */
using UnityEngine;
using System.Collections;

public class IconGenerator : MonoBehaviour
{

    public Unit[] units;
    public Vector3 unitPos;
    public RenderTexture iconRenderTexture;

    [Header("Settings")]
    public Vector3 unitCameraPosition;
    public Vector3 unitCameraRotation;

    void Awake()
    {
        Weapon[] weapons = FindObjectsOfType<Weapon>();
        foreach (Weapon weapon in weapons)
        {
            // Start is requested through Invoke before the component is disabled, so the weapon's
            // Update no longer runs.
            weapon.Invoke("Start", 0);
            weapon.enabled = false;
        }
        CharacterBodyParts[] bodyParts = FindObjectsOfType<CharacterBodyParts>();
        foreach (CharacterBodyParts parts in bodyParts)
        {
            Destroy(parts);
        }
        HealthComponent[] healthComponents = FindObjectsOfType<HealthComponent>();
        foreach (HealthComponent health in healthComponents)
        {
            Destroy(health);
        }
    }

    // Use this for initialization
    void Start()
    {
        units = FindObjectsOfType<Unit>();
        StartCoroutine(takeScreenshots());

    }


    private IEnumerator takeScreenshots()
    {
        yield return new WaitForSeconds(1f);
        for (int i = 0; i < units.Length; i++)
        {
            if (units[i] != null)
            {
                units[i].transform.position = unitPos;
                if (units[i].GetComponent<Horse_AI>() != null)
                {
                    // The AI's Update is called directly once after the move, so its per-frame
                    // logic runs with the unit at unitPos.
                    units[i].GetComponent<Horse_AI>().Update();
                }
                if (units[i].GetComponent<Elephant_AI>() != null)
                {
                    units[i].GetComponent<Elephant_AI>().Update();
                    units[i].GetComponent<Elephant_AI>().rider.transform.position = units[i].GetComponent<Elephant_AI>().riderSpawnPos.transform.TransformPoint(Vector3.zero);

                }
                if (units[i].GetComponent<KingOfTheHillMap>() != null)
                {
                    print(1);
                    RandomEnvironmentGenerator environmentGenerator = FindObjectOfType<RandomEnvironmentGenerator>();
                    // Grass covers 70% of the collider's half-extents on x and z, truncated to
                    // int; an extents.x of 20 gives 14.
                    environmentGenerator.createGrass(units[i].gameObject, 0, false, units[i].GetComponent<KingOfTheHillMap>().terrainType, (int)(units[i].GetComponent<Collider>().bounds.extents.x*0.7f),(int)(units[i].GetComponent<Collider>().bounds.extents.z*0.7f), 1000, new bool[] { true });
                }
                // Three frames pass after the unit is placed and before the capture, and three
                // more after it is parked at (1000, 1000, 1000) before the next unit is handled.
                yield return null;
                yield return null;
                yield return null;
                takeScreenshot(units[i].gameObject.name);
                yield return new WaitForEndOfFrame();
                units[i].transform.position = new Vector3(1000, 1000, 1000);
                yield return null;
                yield return null;
                yield return null;
                print("Screenshot " + i + " finished");
            }
        }
        Debug.Log("Finished Screenshots");
    }

    void takeScreenshot(string name)
    {
        Camera.main.Render();
        RenderTexture.active = iconRenderTexture;
        Texture2D image = new Texture2D(512, 512, TextureFormat.ARGB32, false);
        // ReadPixels copies a 512 by 512 block from RenderTexture.active, which is set to
        // iconRenderTexture just above.
        image.ReadPixels(new Rect(0, 0, 512, 512), 0, 0);
        image.Apply();
        byte[] bytes = image.EncodeToPNG();
        Destroy(image);
        // FileMode.Create replaces an existing file, so units sharing a GameObject name leave only
        // the last picture taken.
        System.IO.FileStream file = System.IO.File.Open("D://Desktop/" + name + ".png", System.IO.FileMode.Create);
        System.IO.BinaryWriter binary = new System.IO.BinaryWriter(file);
        binary.Write(bytes);
        file.Close();
        binary.Close();
        file.Dispose();
    }

}
