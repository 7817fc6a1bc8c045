/*
 * Shows the blue and red unit counts from the UnitManager object found by name at Start, rewriting
 * both texts every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameStatePanel : MonoBehaviour {
    public Text blueAmountText;
    public Text redAmountText;

    UnitManager unitManager;
    
    void Start() {
        unitManager = GameObject.Find("UnitManager").GetComponent<UnitManager>();
    }

    void Update() {
        blueAmountText.text = unitManager.blueUnitsAmount.ToString();
        redAmountText.text = unitManager.redUnitsAmount.ToString();
    }
}
