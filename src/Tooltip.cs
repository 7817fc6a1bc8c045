/*
 * Keeps a tooltip panel at the mouse and sized to its text. Start hides it, setText shows the
 * background and text, and hideTooltip makes the background transparent and hides the text. Update
 * repositions and resizes the panel every frame whether it is shown or hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tooltip : MonoBehaviour {
    public Text childText;

    private Color32 defaultColor = new Color32(60, 60, 60, 100);

    void Start()
    {
        hideTooltip();
    }

    void Update()
    {
        // Cursor position minus the local position of the object named Canvas, which is looked up
        // by name every frame.
        Vector3 pos = Input.mousePosition - GameObject.Find("Canvas").GetComponent<RectTransform>().localPosition;

        //Set Size
        gameObject.GetComponent<RectTransform>().sizeDelta = preferedSize();

        float height = gameObject.GetComponent<RectTransform>().sizeDelta.y;

        // Moves the panel down from the cursor by 0.55 of its height and sets z to -1.
        gameObject.GetComponent<RectTransform>().localPosition = new Vector3(pos.x, pos.y - (((height / 2) * 1.1f)), -1);
    }

    /// <summary>
    /// Width is the text's preferred width when under 200, otherwise a fixed 250: a preferred width
    /// of 150 gives 150, and 220 gives 250. Height always follows the text.
    /// </summary>
    private Vector2 preferedSize()
    {
        Vector2 newSize = new Vector2(250, 200);

        if (childText.preferredWidth < 200)
        {
            newSize.x = childText.preferredWidth;
        }

        newSize.y = childText.preferredHeight;

        return newSize;
    }

    public void setText(string text)
    {
        gameObject.GetComponent<Image>().color = defaultColor;
        childText.gameObject.SetActive(true);

        childText.text = text;
    }

    public void hideTooltip()
    {
        gameObject.GetComponent<Image>().color = new Color(0, 0, 0, 0);
        childText.gameObject.SetActive(false);
    }
}
