/*
 * Marks where a King of the Hill map's teams spawn, where its hill lies, and its terrain type.
 */
using UnityEngine;

public class KingOfTheHillMap : MonoBehaviour
{
    public GameObject[] spawnPoints_blue;
    public GameObject[] spawnPoints_red;
    public GameObject hillPoint;
    public CustomBattleData.CustomTerrainData.TerrainType terrainType;
}
