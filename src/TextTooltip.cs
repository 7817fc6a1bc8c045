/*
 * Shows this object's text in a tooltip found in the scene while the pointer hovers over it, and
 * hides the tooltip on exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
public class TextTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public string text;
    Tooltip tooltip;

    void Start()
    {
        // Looked up once at start and reused by both pointer handlers.
        tooltip = FindObjectOfType<Tooltip>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        tooltip.setText(text);
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        tooltip.hideTooltip();
    }
}
