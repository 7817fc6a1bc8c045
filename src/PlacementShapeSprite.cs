/*
 * Lets Image buttons pick a PlacementShape, with one highlighted at a time. The Line shape starts
 * highlighted. A click resets every PlacementShapeSprite in the scene to white, stops their
 * coroutines, raises onClick with this shape and then highlights this one.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using static CustomBattleEditor;
using UnityEngine.UI;
using UnityEngine.Events;

public class PlacementShapeSprite : MonoBehaviour, IPointerClickHandler
{
    public class PlacementShapeEvent : UnityEvent<PlacementShape> { }

    private static readonly Color defaultColor = Color.white;
    private static readonly Color highlightedColor = new Color(0.3372549f, 1.0f, 0.4235294f);

    public PlacementShape placementShape;

    public PlacementShapeEvent onClick = new PlacementShapeEvent();

    void Start()
    {
        // Only the Line sprite is tinted at start; the others keep their current Image color.
        if(placementShape == PlacementShape.Line)//Select Line as default shape
        {
            this.gameObject.GetComponent<Image>().color = highlightedColor;
        }
    }

    public void OnPointerClick(PointerEventData data)
    {
        foreach (PlacementShapeSprite shapeSprite in FindObjectsOfType<PlacementShapeSprite>())
        {
            shapeSprite.GetComponent<Image>().color = defaultColor;
            shapeSprite.stopCoroutine();
        }

        // Listeners run before this sprite is highlighted, so during the callback it still shows
        // white.
        if (onClick != null)
        {
            onClick.Invoke(placementShape);
        }

        this.gameObject.GetComponent<Image>().color = highlightedColor;
    }

    /// <summary>
    /// Public so other sprites can stop this one's coroutines while handling a click.
    /// </summary>
    public void stopCoroutine()
    {
        StopAllCoroutines();
    }

    IEnumerator smoothColorChange()
    {
        for (int i = 0; i < 60; i++)
        {
            Color color = gameObject.GetComponent<Image>().color;
            color = Color.Lerp(color, highlightedColor, Time.deltaTime);
            gameObject.GetComponent<Image>().color = color;

            yield return null;
        }
    }
}
