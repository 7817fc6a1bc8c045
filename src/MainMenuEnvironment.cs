/*
 * Builds a random grassland backdrop for the menu and clears trees around a look point. Every 7.5
 * seconds it spawns one red and one blue unarmoured melee unit on opposite sides, then leaves
 * unitManager to steer them.
 */
using System.Collections;

using System.Collections.Generic;

using System.Linq;

using UnityEngine;



public class MainMenuEnvironment : MonoBehaviour
{
	public RandomEnvironmentGenerator environmentGenerator;

	public UnitManager unitManager;

	public GameObject environmentLookPoint;

	private void Start()
	{
		// The seed comes from System.Random in [-100000, 100000). Random.Range(0, 2) returns 0 or
		// 1, giving an even true or false.
		environmentGenerator.createEnvironment (true, true, true, true, CustomBattleData.CustomTerrainData.TerrainType.Grassland, new System.Random().Next(-100000, 100000), System.Convert.ToBoolean(Random.Range(0, 2)));

		GameObject[] trees = GameObject.FindGameObjectsWithTag ("Tree");

		for (int i = 0; i < trees.Length; i++) 
		{
			// Trees within 21 units are removed; spawns sit 20 units out, inside the cleared
			// circle.
			if (Vector3.Distance (trees [i].transform.position, environmentLookPoint.transform.position) < 21) {
				Destroy (trees [i]);
			}
		}

		// StartCoroutine runs up to the first yield at once, so the first pair of units exists
		// before StartWork.
		StartCoroutine(unitSpawnUpdate());

		unitManager.StartWork ();
	}

	private IEnumerator unitSpawnUpdate()
	{
		EnemyDatabase enemyDatabase = Resources.Load<EnemyDatabase> ("CustomAssets/EnemyDatabase");

		EnemyDatabase.EnemyDatabaseEnemy[] redUnits = enemyDatabase.getRedUnits().Where (n => n.prefab.GetComponent<MeleeAI>() != null && n.prefab.GetComponentInChildren<Armor>() == null).ToArray();
		EnemyDatabase.EnemyDatabaseEnemy[] blueUnits = enemyDatabase.getBlueUnits().Where (n => n.prefab.GetComponent<MeleeAI>() != null && n.prefab.GetComponentInChildren<Armor>() == null).ToArray();

		while (true) 
		{
			// Red appears 20 units along +right or +forward, and blue along -right or -forward.
			// Units start 40 apart when the axes match, or about 28.3 apart (20√2) when they
			// differ.
			Vector3 redSpawnPos = Random.value > 0.5f ? environmentLookPoint.transform.position + environmentLookPoint.transform.right * 20 : environmentLookPoint.transform.position + environmentLookPoint.transform.forward * 20;

			Instantiate (redUnits [Random.Range (0, redUnits.Length)].prefab, redSpawnPos, Quaternion.identity);

			Vector3 blueSpawnPos = Random.value > 0.5f ? environmentLookPoint.transform.position - environmentLookPoint.transform.right * 20 : environmentLookPoint.transform.position - environmentLookPoint.transform.forward * 20;

			Instantiate (blueUnits [Random.Range (0, blueUnits.Length)].prefab, blueSpawnPos, Quaternion.identity);

			yield return new WaitForSeconds (7.5f);
		}
	}
}
