/*
 * On click, copies the chosen map, the match settings and the equipment choices into static
 * KingOfTheHillData, then loads the KingOfTheHill scene. Static fields survive a scene change, so
 * they carry the choices across.
 */
using UnityEngine;

using UnityEngine.UI;

using UnityEngine.SceneManagement;



[RequireComponent(typeof(Button))]
public class KingOfTheHillPlayButton : MonoBehaviour
{
	public MapSelector mapSelector;

	public Slider playerAmount;

	public Slider captureTime;

	public Slider respawnTime;

	public Toggle fairTeams;

	public EquipmentPanel equipmentPanel;

	private void Start()
	{
		GetComponent<Button> ().onClick.AddListener (buttonClicked);
	}

	private void buttonClicked()
	{		
		// The (int) casts truncate slider values: a capture time of 7.9 becomes 7.
		KingOfTheHillData.Init (mapSelector.selectedMap, (int)playerAmount.value, (int)captureTime.value, (int)respawnTime.value, fairTeams.isOn);

		KingOfTheHillData.weaponPrefab = equipmentPanel.selectedWeaponPrefab;
		KingOfTheHillData.shieldPrefab = equipmentPanel.selectedShieldPrefab;
		KingOfTheHillData.useHelmet = equipmentPanel.useHelmet;
		KingOfTheHillData.useChestPlate = equipmentPanel.useChestPlate;
		KingOfTheHillData.useHeavyChestPlate = equipmentPanel.useHeavyChestPlate;

		KingOfTheHillData.useArmPlate = equipmentPanel.useArmPlate;
		KingOfTheHillData.useLegPlate = equipmentPanel.useLegPlate;

		// All data is assigned before this call, since loading replaces the current scene.
		SceneManager.LoadScene ("KingOfTheHill");
	}
}
