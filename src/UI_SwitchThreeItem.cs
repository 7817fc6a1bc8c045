using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The item for this UI_SwitchThree swappable switch
/// </summary>
public class UI_SwitchThreeItem : MonoBehaviour, IPointerClickHandler {

    //is this item interactable anymore, or is this options dependant to something which is not probably there anymore?
    public bool interactable = true;

    /// <summary>
    /// This method is evoked when this GameObject is clicked, sets this items parents value
    /// This item informs its parent about the change, that this item is clicked
    /// </summary>
    /// <param name="data">The data is not used in this version</param>
    public void OnPointerClick(PointerEventData data)
    {
        // Disabled options ignore clicks; the switch can still be set to them through setValue.
        if (interactable == false)
            return;
        //Set the value in the switch three class
        UI_SwitchThree parentSwitch = GetComponentInParent<UI_SwitchThree>();
        if (parentSwitch != null)
        {
            // The GameObject name selects the option, so renaming a child breaks the mapping in
            // itemClicked.
            parentSwitch.itemClicked(this.gameObject.name);
        }
    }
}
