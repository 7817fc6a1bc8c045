/*
 * Accordion behaviour: a click hides every other button's panel, then toggles this button's own
 * panel.
 */
using UnityEngine;

using UnityEngine.UI;



[RequireComponent(typeof(Button))]
public class MultiplayerPanelButton : MonoBehaviour 
{
	public GameObject panel;

	private void Start()
	{
		GetComponent<Button> ().onClick.AddListener (() => 
		{
			foreach (MultiplayerPanelButton button in FindObjectsOfType<MultiplayerPanelButton>()) 
			{
				// Every other MultiplayerPanelButton needs a panel assigned.
				if (button != this) button.panel.SetActive (false);
			}

			panel.SetActive (!panel.activeInHierarchy);
		});
	}
}
