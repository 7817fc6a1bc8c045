/*
 * Makes an Image one choice in a scene-wide single-selection group. A click resets every
 * ObjectSelectionImage to a plain color, highlights this one and passes its prefab and objectId to
 * onClick listeners.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ObjectSelectionImage : MonoBehaviour, IPointerClickHandler
{
    public class ObjectSelectionImageEvent : UnityEvent<GameObject, int>{ }

    public GameObject prefab;

    public int objectId;

    private static readonly Color highlightedColor = new Color(0.654902f, 0.8470588f, 0.3960784f);
    Color defaultColor;

    public ObjectSelectionImageEvent onClick = new ObjectSelectionImageEvent();

    void Awake()
    {
        defaultColor = this.gameObject.GetComponent<Image>().color;
    }

    public void OnPointerClick(PointerEventData data)
    {
        // Every image is reset to this instance's saved default color, not its own.
        foreach (ObjectSelectionImage image in FindObjectsOfType<ObjectSelectionImage>())
        {
            image.GetComponent<Image>().color = defaultColor;
        }

        this.gameObject.GetComponent<Image>().color = highlightedColor;

        if (onClick != null)
        {
            onClick.Invoke(prefab, objectId);
        }
    }
}
