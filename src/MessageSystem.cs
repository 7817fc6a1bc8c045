/*
 * Shows a text message over a background Image for a given number of seconds, then clears it.
 * Start saves the background color and makes it transparent, and showMessage restores it.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageSystem : MonoBehaviour {

    public Text text;
    Image background;
    Color defaultColor;

    // Use this for initialization
    void Start () {
        background = this.gameObject.GetComponent<Image>();
        defaultColor = background.color;
        background.color = new Color(0, 0, 0, 0);
    }

    public void showMessage(string content, float time) {
        text.text = content;
        background.color = defaultColor;

        // Cancels any pending hide so each new message gets its full duration and is not cleared
        // early by an earlier timer.
        CancelInvoke();
        Invoke("hideMessage", time);
    }

    void hideMessage() {
        text.text = string.Empty;
        background.color = new Color(0, 0, 0, 0);
    }
}
