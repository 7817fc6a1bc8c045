/*
 * Raises onClick when the EventSystem reports a pointer click on this object, letting non-Button
 * elements act as buttons.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TextButton : MonoBehaviour, IPointerClickHandler
{
    public UnityEngine.Events.UnityEvent onClick = new UnityEngine.Events.UnityEvent();
   
    public void OnPointerClick(PointerEventData data)
    {
        if (onClick != null) {
            onClick.Invoke();
        } 
    }     
}
