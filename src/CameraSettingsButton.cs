using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// This class is nessesary if the camera settings are hidden behind
/// the view model items.
/// </summary>
[RequireComponent(typeof(Button))]
public class CameraSettingsButton : MonoBehaviour {

    /// <summary>
    /// Raycasts every frame and invokes onClick for each frame the left button is held over this
    /// button, so holding repeats the action. This works even when other UI lies on top.
    /// </summary>
    void Update() {
        PointerEventData pointer = new PointerEventData(EventSystem.current);
        pointer.position = Input.mousePosition;
        List<RaycastResult> raycastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointer, raycastResults);
        for (int i = 0; i < raycastResults.Count; i++) {
            if (raycastResults[i].gameObject == gameObject && Input.GetKey(KeyCode.Mouse0)) {
                gameObject.GetComponent<Button>().onClick.Invoke();
            }
        }
    }
}
