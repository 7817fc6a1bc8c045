/*
 * Static match settings that any scene can read. Init sets the map and the match rules. The
 * weapon, shield and armour fields are not touched by Init and keep whatever values were last
 * assigned to them directly. ConquestFlag divides by flagCaptureTime.
 */
using UnityEngine;

public static class ConquestData {

	public static GameObject mapPrefab;
	public static int playerAmountPerTeam;
	public static int tickets;
	public static int respawnTime;
	public static int flagCaptureTime;
	public static bool fairTeams;
	public static bool infantryOnly;

	public static GameObject weaponPrefab;
	public static GameObject shieldPrefab;
	public static bool useHelmet;
	public static bool useChestPlate;
	public static bool useHeavyChestPlate;
	public static bool useArmPlate;
	public static bool useLegPlate;
	public static void Init (GameObject _mapPrefab, int _playerAmountPerTeam, int _tickets, int _respawnTime, int _flagCaptureTime, bool _fairTeams, bool _infantryOnly)
	{
		mapPrefab = _mapPrefab;
		playerAmountPerTeam = _playerAmountPerTeam;
		tickets = _tickets;
		respawnTime = _respawnTime;
		flagCaptureTime = _flagCaptureTime;
		fairTeams = _fairTeams;
		infantryOnly = _infantryOnly;
	}
}
