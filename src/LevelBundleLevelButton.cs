/*
 * On click, hands this level's data and the panel's prefabs to static
 * CustomBattleEditorRuntimeData, marks it read-only, and loads the CustomBattleRuntime scene. The
 * statics carry the data into that scene.
 */
using UnityEngine;

using UnityEngine.UI;

using UnityEngine.SceneManagement;



public class LevelBundleLevelButton : MonoBehaviour 
{
	public CustomBattleData data;

	private void Start()
	{
		GetComponent<Button> ().onClick.AddListener (() => 
		{
			// data is assigned by LevelBundlesPanel.drawList when it adds this component.
			CustomBattleEditorRuntimeData.currentBattleData = data;
			CustomBattleEditorRuntimeData.unitDictionary = CustomBattleEditor.getTroopDictionary ();

			// Requires a LevelBundlesPanel in the scene; it is looked up on every click.
			CustomBattleEditorRuntimeData.characterPrefab = FindObjectOfType<LevelBundlesPanel>().playerPrefab;
			CustomBattleEditorRuntimeData.targetPrefab = FindObjectOfType<LevelBundlesPanel>().targetPrefab;
			CustomBattleEditorRuntimeData.kingPrefab = FindObjectOfType<LevelBundlesPanel>().kingPrefab;

			CustomBattleEditorRuntimeData.readOnlyMode = true;

			SceneManager.LoadScene("CustomBattleRuntime");
		});
	}
}
