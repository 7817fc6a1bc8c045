/*
 * Opens the configured url through Application.OpenURL whenever the attached button is clicked;
 * the listener is added in Start.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class URLButton : MonoBehaviour {

    public string url;

    // Use this for initialization
    void Start()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(buttonClicked);
    }
    void buttonClicked()
    {
        Application.OpenURL(url);
    }
}   
