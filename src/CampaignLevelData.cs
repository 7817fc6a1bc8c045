/*
 * Holds one weapon prefab and one shield prefab in static fields that any code can read.
 */
using UnityEngine;

public static class CampaignLevelData
{
    public static GameObject weaponPrefab;
    public static GameObject shieldPrefab;
}
