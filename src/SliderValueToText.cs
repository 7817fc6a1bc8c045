/*
 * Mirrors the attached Slider's value into displayText, either as a whole percent or rounded to
 * two decimals.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[RequireComponent(typeof(Slider))]
public class SliderValueToText : MonoBehaviour {

    public Text displayText;
    public bool modifyToPercent = false;

    void Start()
    {
        gameObject.GetComponent<Slider>().onValueChanged.AddListener(ValueChanged);
        // Shows the starting value at once, since the listener fires only on later changes.
        ValueChanged(gameObject.GetComponent<Slider>().value);
    }

    void ValueChanged(float value)
    {
        if (displayText != null)
        {
            // Example: 0.456 shows 46% in percent mode and 0.46 otherwise; the number is formatted
            // with the current culture.
            if (modifyToPercent)
            {
                displayText.text = Math.Round(value * 100, 0).ToString() + "%";
            }
            else
            {
                displayText.text = Math.Round(value, 2).ToString();
            }
        }
    }
}
