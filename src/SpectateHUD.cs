/*
 * Drives the spectator toolbar: a slider that sets game speed through TimeController, a
 * pause/continue button that swaps its sprite and stops or restores time, and a screenshot button.
 * Start looks up the object named TimeController and wires all three listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;

public class SpectateHUD : MonoBehaviour
{

    public GameObject toolbar;
    public Button pauseContinueButton;
    public Sprite pauseSprite;
    public Sprite continueSprite;
    public Slider timeScaleSlider;
    public Text timeScaleText;
    public Button screenshotButton;

    TimeController tc;

    bool pauseButtonState = false;
    // Use this for initialization
    void Start()
    {
        tc = GameObject.Find("TimeController").GetComponent<TimeController>();
        timeScaleSlider.onValueChanged.AddListener(TimeScaleSliderChanged);
        pauseContinueButton.onClick.AddListener(PauseContinueButtonClicked);
        screenshotButton.onClick.AddListener(takeScreenshot);
    }

    // Update is called once per frame
    void Update()
    {
        // Shows the slider value as a whole percentage, so 0.75 appears as 75%.
        timeScaleText.text = Mathf.RoundToInt(timeScaleSlider.value * 100) + "%";
    }

    void TimeScaleSliderChanged(float value)
    {
        tc.setTimeScale(value);
        // Moving the slider while paused calls the toggle again, which unpauses and applies the
        // slider value.
        if (pauseButtonState) PauseContinueButtonClicked();
    }

    void PauseContinueButtonClicked()
    {
        pauseButtonState = !pauseButtonState;
        if (pauseButtonState == true)
        {
            pauseContinueButton.GetComponent<Image>().sprite = continueSprite;
            tc.stopTime();
        }
        else if (pauseButtonState == false)
        {
            pauseContinueButton.GetComponent<Image>().sprite = pauseSprite;
            tc.setTimeScale(timeScaleSlider.value);
        }
    }

    void takeScreenshot()
    {
        StartCoroutine(captureScreenshot());
    }

    private IEnumerator captureScreenshot()
    {
        string fileName = DateTime.Now.ToShortDateString() + DateTime.Now.ToLongTimeString();
        // Colons and slashes from the date and time are removed so the result is usable as a file
        // name; the exact text depends on the current culture.
        fileName = fileName.Replace(":", string.Empty).Replace("/", string.Empty);
        fileName += ".png";
        // The coroutine waits one frame, hides the toolbar and cursor, and then waits for the end
        // of a frame, so the capture comes from a frame rendered without them. The cursor is shown
        // again only if it was visible before.
        yield return null;
        toolbar.SetActive(false);
        bool cursorWasVisible = Cursor.visible;
        Cursor.visible = false;
        yield return new WaitForEndOfFrame();
        Application.CaptureScreenshot(fileName);
        if (cursorWasVisible) Cursor.visible = true;
        toolbar.SetActive(true);
    }

}
