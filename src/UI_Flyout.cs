using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// The UI_Flyout class that should be assigned to a UI element that should fly out of the screen
/// </summary>
public class UI_Flyout : MonoBehaviour {
    /// <summary>
    /// The position, the objekt flyes to, when the show Button is clicked
    /// </summary>
    public Vector2 defaultPosition;
    /// <summary>
    /// The position, the objekt flyes to, when the hide Button is clicked
    /// </summary>
    public Vector2 hiddenPosition;
    /// <summary>
    /// The button to hide this gameobject
    /// </summary>
    public Button flyOutButton;
    /// <summary>
    /// The button to show this gameobject
    /// </summary>
    public Button flyInButton;
    /// <summary>
    /// The speed, this gameobject have to move to its destination
    /// </summary>
    public float speed = 5f;

    /// <summary>
    /// The start method of this script
    /// </summary>
    void Start()
    {
        // The names are swapped: flyInButton hides the panel and flyOutButton shows it, matching
        // how each coroutine toggles them.
        flyInButton.onClick.AddListener(flyOut);
        flyOutButton.onClick.AddListener(flyIn);
        flyInButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Moves this gameobject smoothly to its default position
    /// </summary>
    public void flyIn()
    {
        // Coroutines are not stopped first, so quick repeated clicks can run both at once, pulling
        // the panel in opposite directions.
        StartCoroutine(flyInSmooth());
    }

    /// <summary>
    /// Moves this gameobject smoothly to its hidden position
    /// </summary>
    public void flyOut()
    {
        StartCoroutine(flyOutSmooth());
    }

    IEnumerator flyInSmooth()
    {
        // Lerp only approaches its target, so the loop ends within 3 units and snaps exactly
        // afterwards.
        while (Mathf.Abs(gameObject.GetComponent<RectTransform>().anchoredPosition.x - defaultPosition.x) > 3f || Mathf.Abs(gameObject.GetComponent<RectTransform>().anchoredPosition.y - defaultPosition.y) > 3f)
        {
            // Moves a fraction deltaTime*speed of the remaining distance per frame, e.g. 5 * 0.02
            // = 10% at 50 fps, slowing down near the end.
            gameObject.GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(gameObject.GetComponent<RectTransform>().anchoredPosition, defaultPosition, Time.deltaTime * speed);
            yield return null;
        }
        gameObject.GetComponent<RectTransform>().anchoredPosition = defaultPosition;
        flyOutButton.gameObject.SetActive(false);
        flyInButton.gameObject.SetActive(true);
    }

    IEnumerator flyOutSmooth()
    {
        while (Mathf.Abs(gameObject.GetComponent<RectTransform>().anchoredPosition.x - hiddenPosition.x) > 3f || Mathf.Abs(gameObject.GetComponent<RectTransform>().anchoredPosition.y - hiddenPosition.y) > 3f)
        {
            gameObject.GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(gameObject.GetComponent<RectTransform>().anchoredPosition, hiddenPosition, Time.deltaTime * speed);
            yield return null;
        }
        gameObject.GetComponent<RectTransform>().anchoredPosition = hiddenPosition;
        flyInButton.gameObject.SetActive(false);
        flyOutButton.gameObject.SetActive(true);
    }
}
