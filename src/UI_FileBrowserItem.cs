/*
 * Turns a click on a file browser row into navigation: non-file rows are listed through
 * browseDown, and file rows are passed to OpenFile.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UI_FileBrowserItem : MonoBehaviour, IPointerClickHandler {
    public string path;
    /// <summary>
    /// False for drives and directories, so clicking them browses into them.
    /// </summary>
    public bool isFile;
    private Color defaultColor;

    void Start()
    {
        defaultColor = gameObject.GetComponent<Image>().color;
    }

    private static readonly Color highlightedColor;
    public void OnPointerClick(PointerEventData data)
    {
        if (isFile == false)
            FindObjectOfType<UI_FileBrowser>().browseDown(path);
        else
            FindObjectOfType<UI_FileBrowser>().OpenFile(path);
    }
}
