/*
 * Static settings for a King of the Hill match, filled in before the match's game panel reads
 * them. Init sets the map, team size, capture and respawn times and team fairness. The weapon,
 * shield and armour flags are assigned separately.
 */
using UnityEngine;

//Custom battle data for King-Of-The-Hill
public static class KingOfTheHillData  {

    public static GameObject mapPrefab;
    public static int playerPerTeam;
    /// <summary>
    /// Minutes; the game panel multiplies this by 60 to get each team's clock in seconds.
    /// </summary>
    public static int captureTime;
    /// <summary>
    /// Seconds a dead slot waits before it respawns.
    /// </summary>
    public static int respawnTime;
    public static bool fairTeams;
    public static GameObject weaponPrefab = null;
    public static GameObject shieldPrefab = null;

    //Armor
    public static bool useHelmet;
    public static bool useChestPlate;
    public static bool useHeavyChestPlate;
    public static bool useArmPlate;
    public static bool useLegPlate;

    public static void Init(
        GameObject _mapPrefab, 
        int _playerPerTeam,
        int _captureTime,
        int _respawnTime,
        bool _fairTeams)
    {
        mapPrefab = _mapPrefab;
        playerPerTeam = _playerPerTeam;
        captureTime = _captureTime;
        respawnTime = _respawnTime;
        fairTeams = _fairTeams;
    }

}
