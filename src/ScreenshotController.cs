using UnityEngine;
using System.Collections;

public class ScreenshotController : MonoBehaviour
{
    // Use this for initialization
    void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F12))
        {
            StartCoroutine(captureScreenshot());
        }
    }

    IEnumerator captureScreenshot()
    {
        // Date and time strings depend on the culture, so ':' and '/' are removed to make a valid
        // file name. Other separators pass through unchanged.
        string fileName = System.DateTime.Now.ToShortDateString() + System.DateTime.Now.ToLongTimeString();
        fileName = fileName.Replace(":", string.Empty).Replace("/", string.Empty);
        fileName = fileName + ".png";


        // We should only read the screen buffer after rendering is complete
        yield return null;

        bool cursorWasVisible = Cursor.visible;

        // Hide the cursor on screenshot.
        Cursor.visible = false;
        // Waiting until the end of the frame lets the frame render without the cursor before the
        // capture.
        yield return new WaitForEndOfFrame();

        // Build the path
        string finalPath = "Screenshot_" + fileName;

        // A relative path is saved in the project folder in the editor, and next to the player
        // data otherwise.
        Application.CaptureScreenshot(finalPath);

        if (cursorWasVisible)
        {
            Cursor.visible = true;
        }
    }
}
