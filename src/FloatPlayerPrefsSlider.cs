/*
 * Keeps a Slider, a PlayerPrefs float key and a static field on Settings in step. On Start it
 * either saves the slider's scene value or restores the slider and field from the stored key.
 * After that, each change writes to both.
 */
using UnityEngine;

using UnityEngine.UI;



[RequireComponent(typeof(Slider))]
public class FloatPlayerPrefsSlider : MonoBehaviour 
{
	public string playerPrefsValue;

	public string settingsVariableName;

	private void Start()
	{
		GetComponent<Slider> ().onValueChanged.AddListener (sliderValueChanged);

		if (!PlayerPrefs.HasKey (playerPrefsValue)) {
			PlayerPrefs.SetFloat (playerPrefsValue, GetComponent<Slider> ().value);
		} else {
			GetComponent<Slider> ().value = PlayerPrefs.GetFloat (playerPrefsValue);
			// The field named by settingsVariableName must exist and be static.
			typeof(Settings).GetField (settingsVariableName).SetValue (null, GetComponent<Slider> ().value);
		}
	}

	private void sliderValueChanged(float value)
	{
		PlayerPrefs.SetFloat (playerPrefsValue, value);
		typeof(Settings).GetField (settingsVariableName).SetValue (null, GetComponent<Slider> ().value);
	}
}
