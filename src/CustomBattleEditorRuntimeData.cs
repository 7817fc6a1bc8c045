/*
 * Static hand-off between the editor and the battle scene. prepareBattleData stores the battle
 * data, the id-to-prefab dictionary and the special prefabs. CustomBattleStartCanvas and
 * EndGamePanel then read these values in the next scene.
 */
using System.Collections.Generic;
using UnityEngine;

public static class CustomBattleEditorRuntimeData
{
	public static CustomBattleData currentBattleData;
	public static Dictionary<int, GameObject> unitDictionary;
	public static GameObject characterPrefab, targetPrefab, castlePrefab, kingPrefab;

	public static bool readOnlyMode;



	public static void prepareBattleData(CustomBattleData battleData, Dictionary<int, GameObject> units, GameObject character, GameObject target, GameObject castle, GameObject king)
	{
		CustomBattleEditorRuntimeData.currentBattleData = battleData;
		CustomBattleEditorRuntimeData.unitDictionary = units;
		CustomBattleEditorRuntimeData.characterPrefab = character;
		CustomBattleEditorRuntimeData.targetPrefab = target;
		// Always resets readOnlyMode, so callers that want read-only must set it after this call;
		// the start canvas then disables the second button of the end-game pause menu.
		CustomBattleEditorRuntimeData.readOnlyMode = false;
		CustomBattleEditorRuntimeData.castlePrefab = castle;
		CustomBattleEditorRuntimeData.kingPrefab = king;
	}
}
