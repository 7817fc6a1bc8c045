/*
 * Shows a panel when its button is clicked and hides that panel whenever this object is disabled.
 */
using UnityEngine;

[RequireComponent(typeof(UnityEngine.UI.Button))]
public class SetActiveButton : MonoBehaviour {

    public GameObject panel;

    private void Awake() {
        gameObject.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => {
            if (panel != null) {
                panel.SetActive(true);
            }
        });
    }

    /// <summary>
    /// Also fires when a parent is deactivated, so hiding the surrounding UI closes the panel.
    /// </summary>
    private void OnDisable() {
        if (panel != null) {
            panel.SetActive(false);
        }
    }
}
