/*
 * When clicked, copies the menu's map choice, slider values and toggles into the static
 * ConquestData, adds the equipment chosen in the equipment panel, then loads the Conquest scene,
 * whose game panel reads these values during setup.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(Button))]
public class ConquestPlayButton : MonoBehaviour {

    #region Variables

    #region Dependencies
    public MapSelector mapSelector;
    public Slider playerAmountSlider;
    public Slider ticketsSlider;
    public Slider respawnTimeSlider;
    public Slider flagCaptureSlider;
    public Toggle fairTeamsToggle;
    public Toggle infantryOnlyToggle;
    public EquipmentPanel equipmentPanel;
    #endregion

    #endregion

    private void Start()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(ButtonClicked);
    }

    private void ButtonClicked()
    {
        // Slider values are cast to int, so a fractional value such as 12.7 becomes 12.
        ConquestData.Init(mapSelector.selectedMap, (int)playerAmountSlider.value, (int)ticketsSlider.value, (int)respawnTimeSlider.value, (int)flagCaptureSlider.value, fairTeamsToggle.isOn, infantryOnlyToggle.isOn);
        ConquestData.weaponPrefab = equipmentPanel.selectedWeaponPrefab;
        ConquestData.shieldPrefab = equipmentPanel.selectedShieldPrefab;
        ConquestData.useHelmet = equipmentPanel.useHelmet;
        ConquestData.useChestPlate = equipmentPanel.useChestPlate;
        ConquestData.useHeavyChestPlate = equipmentPanel.useHeavyChestPlate;
        ConquestData.useArmPlate = equipmentPanel.useArmPlate;
        ConquestData.useLegPlate = equipmentPanel.useLegPlate;
        // Loaded last, so every setting is stored before the Conquest scene starts.
        SceneManager.LoadScene("Conquest");
    }
}
