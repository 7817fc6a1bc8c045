using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

/// <summary>
/// The UI_SwitchThree class to provide a switch, swappable between three options
/// </summary>
public class UI_SwitchThree : MonoBehaviour
{
	
    private Image leftSideOption;
    private Image rightSideOption;
    private Image middleSideOption;
    private Text leftText;
    private Text rightText;
    private Text middleText;
    /// <summary>
    /// 0 is left, 1 middle, 2 right; starts on the left option.
    /// </summary>
    private int value = 0;

    [Header("Visuals")]
    /// <summary>
    /// The default color of the switch-options objects
    /// </summary>
    public Color optionBackgroundColor = Color.white;
    /// <summary>
    /// The color of the default texts of the switch options
    /// </summary>
    public Color optionTextColor = Color.white;
    /// <summary>
    /// The highlighted color of the selected object
    /// </summary>
    public Color optionHighlightedColor = Color.gray;
    /// <summary>
    /// The color of the texts of a highlighted option
    /// </summary>
    public Color optionHighlightedTextColor = Color.gray;

    public class UI_SwitchEvent : UnityEvent<int>
    {
    }

    /// <summary>
    /// This event is evoked when this switch items was clicked and changed its value
    /// </summary>
    public UI_SwitchEvent onValueChanged = new UI_SwitchEvent();

    /// <summary>
    /// The value of this switch GameObject
    /// </summary>
    public int Value
    {
        get { return value; }
    }

    /// <summary>
    /// This method is for initialization of this Script
    /// </summary>
    void Awake()
    {
        // Requires children named "LeftSideOption", "MiddleSideOption" and "RightSideOption", each
        // with an Image, a Text and a UI_SwitchThreeItem.
        leftSideOption = gameObject.transform.FindChild("LeftSideOption").GetComponent<Image>();
        rightSideOption = gameObject.transform.FindChild("RightSideOption").GetComponent<Image>();
        middleSideOption = gameObject.transform.FindChild("MiddleSideOption").GetComponent<Image>();
        leftText = leftSideOption.GetComponentInChildren<Text>();
        rightText = rightSideOption.GetComponentInChildren<Text>();
        middleText = middleSideOption.GetComponentInChildren<Text>();
    }

    /// <summary>
    /// The On Validate method to colorize at edit runtime, to test how the element will be looking
    /// </summary>
    void OnValidate()
    {
        if (leftSideOption == null)
            Awake();
        colorize();
    }

    /// <summary>
    /// Values outside 0 to 2 are ignored and raise no event; valid values raise onValueChanged even
    /// when unchanged.
    /// </summary>
    public void setValue(int value)
    {
        if (value == 0)
            itemClicked("LeftSideOption");
        else if (value == 1)
            itemClicked("MiddleSideOption");
        else if (value == 2)
            itemClicked("RightSideOption");
    }

    /// <summary>
    /// A Method to colorize the view of this script depending on the highlighted value of the SwitchThree
    /// </summary>
    private void colorize()
    {
        leftSideOption.color = optionBackgroundColor;
        rightSideOption.color = optionBackgroundColor;
        middleSideOption.color = optionBackgroundColor;
        leftText.color = optionTextColor;
        rightText.color = optionTextColor;
        middleText.color = optionTextColor;
        switch (value)
        {
            case 0:
                leftSideOption.color = optionHighlightedColor;
                leftText.color = optionHighlightedTextColor;
                break;
            case 1:
                middleSideOption.color = optionHighlightedColor;
                middleText.color = optionHighlightedTextColor;
                break;
            case 2:
                rightSideOption.color = optionHighlightedColor;
                rightText.color = optionHighlightedTextColor;
                break;
            default:
                break;
        }

        // A disabled option is shown at half the background alpha, replacing any highlight, even
        // if it is the selected one.
        if (rightSideOption.GetComponent<UI_SwitchThreeItem>().interactable == false)
            rightSideOption.color = new Color(optionBackgroundColor.r, optionBackgroundColor.g, optionBackgroundColor.b, optionBackgroundColor.a * 0.5f);
        if (middleSideOption.GetComponent<UI_SwitchThreeItem>().interactable == false)
            middleSideOption.color = new Color(optionBackgroundColor.r, optionBackgroundColor.g, optionBackgroundColor.b, optionBackgroundColor.a * 0.5f);
        if (leftSideOption.GetComponent<UI_SwitchThreeItem>().interactable == false)
            leftSideOption.color = new Color(optionBackgroundColor.r, optionBackgroundColor.g, optionBackgroundColor.b, optionBackgroundColor.a * 0.5f);
    }

    /// <summary>
    /// Evoked, when an item of this Script is clicked and this SwitchThree should get the value of the clicked item
    /// </summary>
    /// <param name="itemName">The name of the clicked item</param>
    public void itemClicked(string itemName)
    {
        // Unknown names keep the current value but still recolour and raise the event.
        if (itemName == "LeftSideOption")
            value = 0;
        else if (itemName == "MiddleSideOption")
            value = 1;
        else if (itemName == "RightSideOption")
            value = 2;
        colorize();
        if (onValueChanged != null)
            onValueChanged.Invoke(value);
    }
}
