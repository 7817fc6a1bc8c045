using UnityEngine;

using UnityEngine.UI;



/// <summary>
/// The panel starts hidden and is hidden again whenever this button is disabled.
/// </summary>
public class GamemodePanelButton : MonoBehaviour
{
	public GameObject panel;

	private void Start()
	{
		GetComponent<Button> ().onClick.AddListener (buttonClicked);

		if (panel != null) {
			panel.SetActive (false);
		}
	}

	// When button is clicked the corresponding panel is toggled. The panels of all other buttons are hidden
	private void buttonClicked()
	{
		foreach (GamemodePanelButton button in FindObjectsOfType<GamemodePanelButton>()) 
		{
			if (button != this && button.panel != null) 
			{
				button.panel.SetActive (false);
			}
		}

		// Assumes panel is set; a button without one throws here.
		panel.SetActive (!panel.activeInHierarchy);
	}

	private void OnDisable()
	{
		if (panel != null) {
			panel.SetActive (false);
		}
	}
}
