/*
 * Keeps a Toggle, a PlayerPrefs key and a static field on Settings in step. On Start it either
 * seeds the key from the toggle's scene value or restores the toggle and field from the saved key.
 * After that, each change writes to both.
 */
using UnityEngine;

using UnityEngine.UI;



[RequireComponent(typeof(Toggle))]
public class BooleanPlayerPrefsToggle : MonoBehaviour
{
	public string playerPrefsValue;

	public string settingsVariableName;

	private void Start()
	{
		GetComponent<Toggle> ().onValueChanged.AddListener (toggleValueChanged);

		if (!PlayerPrefs.HasKey (playerPrefsValue)) {
			// PlayerPrefs has no bool type, so the state is stored as 1 or 0. On this first-run
			// branch the Settings field is not assigned here.
			PlayerPrefs.SetInt (playerPrefsValue, System.Convert.ToInt32 (GetComponent<Toggle> ().isOn));
		} else {
			GetComponent<Toggle> ().isOn = System.Convert.ToBoolean (PlayerPrefs.GetInt (playerPrefsValue));
			typeof(Settings).GetField (settingsVariableName).SetValue (null, GetComponent<Toggle> ().isOn);
		}
	}

	private void toggleValueChanged(bool isOn)
	{
		PlayerPrefs.SetInt (playerPrefsValue, System.Convert.ToInt32 (isOn));
		typeof(Settings).GetField (settingsVariableName).SetValue (null, GetComponent<Toggle> ().isOn);
	}
}
