using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

/// <summary>
/// The UI_Switch class to provide a switch, swappable between two options
/// </summary>
public class UI_Switch : MonoBehaviour, IPointerClickHandler {
    private Image leftSideOption;
    private Image rightSideOption;
    private Text leftText;
    private Text rightText;
    /// <summary>
    /// False means left is selected, so the switch starts on the left option.
    /// </summary>
    private bool value = false;

    [Header("Visuals")]
    /// <summary>
    /// The default color of the switch-options objects
    /// </summary>
    public Color optionBackgroundColor = Color.white;
    /// <summary>
    /// The highlighted color of the left object
    /// </summary>
    public Color leftOptionHighlightedColor = Color.red;
    /// <summary>
    /// The highlighted color of the right object
    /// </summary>
    public Color rightOptionHighlightedColor = Color.blue;
    /// <summary>
    /// The color of the default texts of the switch options
    /// </summary>
    public Color optionTextColor = Color.white;
    /// <summary>
    /// The color of the texts of a highlighted left option
    /// </summary>
    public Color leftOptionHighlightedTextColor = Color.white;
    /// <summary>
    /// The color of the texts of a highlighted right option
    /// </summary>
    public Color rightOptionHighlightedTextColor = Color.white;

    /// <summary>
    /// The event passes true when the left option is now selected.
    /// </summary>
    public class UI_SwitchEvent : UnityEvent<bool>    // to next value, true if left
    {
    }

    /// <summary>
    /// this event is evoked if this ui switch changes its value
    /// </summary>
    public UI_SwitchEvent onValueChanged = new UI_SwitchEvent();

    /// <summary>
    /// returns true if the left option is selected
    /// </summary>
    public bool isLeft
    {
        get { if (value == false) { return true; } return false; }
    }

    /// <summary>
    /// returns true if the right option is selected
    /// </summary>
    public bool isRight
    {
        get { if (value == false) { return false; } return true; }
    }

    void Awake()
    {
        // Requires children named exactly "LeftSideOption" and "RightSideOption", each with an
        // Image and a Text beneath it.
        leftSideOption = gameObject.transform.FindChild("LeftSideOption").GetComponent<Image>();
        rightSideOption = gameObject.transform.FindChild("RightSideOption").GetComponent<Image>();
        leftText = leftSideOption.GetComponentInChildren<Text>();
        rightText = rightSideOption.GetComponentInChildren<Text>();
    }

    /// <summary>
    /// The On Validate method to colorize at edit runtime, to test how the element will be looking
    /// </summary>
    void OnValidate()
    {
        // OnValidate can run in the editor before Awake, so the references are looked up here
        // first.
        if (leftSideOption == null)
            Awake();
        colorize();
    }

    /// <summary>
    /// The method to colorize the objects of this ui switch with the color of the default, highlighted etc. objects
    /// </summary>
    void colorize()
    {
        leftSideOption.color = optionBackgroundColor;
        rightSideOption.color = optionBackgroundColor;
        leftText.color = optionTextColor;
        rightText.color = optionTextColor;
        if (isLeft == true)
        {
            leftSideOption.color = leftOptionHighlightedColor;
            leftText.color = leftOptionHighlightedTextColor;
        }
        else
        {
            rightSideOption.color = rightOptionHighlightedColor;
            rightText.color = rightOptionHighlightedTextColor;
        }
    }

    /// <summary>
    /// The onPointer Click method for the unity EventSystem to be compareable with all the PointerHandlers
    /// </summary>
    /// <param name="data">The given pointer data from unity, not used atm</param>
    public void OnPointerClick(PointerEventData data)
    {
        // Every click toggles the side, whichever option was clicked.
        value = !value;
        colorize();
        if (onValueChanged != null)
            onValueChanged.Invoke(isLeft);
    }
}
