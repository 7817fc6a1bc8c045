/*
 * Holds what a Conquest map prefab supplies: its flags, each team's base spawn markers, terrain
 * type and scatter area size.
 */
using UnityEngine;
using static CustomBattleData;

public class ConquestMap : MonoBehaviour {
    #region Variables

    #region Map Variables
    [Header("Map-related")]
    public ConquestFlag[] flags;
    public GameObject[] blueBaseSpawnPoints;
    public GameObject[] redBaseSpawnPoints;
    public CustomTerrainData.TerrainType terrainType;
    public Vector2 environmentSize;
    #endregion

    #endregion

}
