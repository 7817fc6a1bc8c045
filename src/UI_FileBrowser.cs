using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Linq;
using System;
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// This scripts provides methods to open files in a specified document or to provide a saving document
/// </summary>
public class UI_FileBrowser : MonoBehaviour {
	/// <summary>
	/// The Header Text for the OpenFile() or CreateFile() method
	/// </summary>
	public Text headerText;
	/// <summary>
	/// The button to browse up in the directory
	/// </summary>
	public Button browseUpButton;
	/// <summary>
	/// The inputfield for the directory
	/// </summary>
	public InputField pathInputField;
	/// <summary>
	/// The button to close this file browser
	/// </summary>
	public Button closeButton;
	/// <summary>
	/// The inputfield for the file name that is saved
	/// </summary>
	public InputField createFileNameInputField;
	/// <summary>
	/// The button to save a file to a specific directory
	/// </summary>
	public Button saveButton;
	/// <summary>
	/// The Scrollrect where all files are provided
	/// </summary>
	public ScrollRect scrollRect;
	/// <summary>
	/// The template GameObject for the file system item
	/// </summary>
	public GameObject itemTemplate;
	/// <summary>
	/// The file default Image
	/// </summary>
	public Sprite fileIcon;
	/// <summary>
	/// The file accepted Image that is checkd by the allowed extensions
	/// </summary>
	public Sprite fileAcceptedIcon;
	/// <summary>
	/// The directory icon image
	/// </summary>
	public Sprite directoryIcon;
	/// <summary>
	/// The drive icon image
	/// </summary>
	public Sprite driveIcon;
	/// <summary>
	/// The margin between all file system entries
	/// </summary>
	public float entryMargin = 5f;
	/// <summary>
	/// The current entries opened in the scrollrect
	/// </summary>
	private List<FileSystemEntry> currentEntries = new List<FileSystemEntry>();

	/// <summary>
	/// The folder whose contents are listed; never assigned, navigation state lives in
	/// lastParentPath and currentEntries instead.
	/// </summary>
	private string currentDirectory;
	private string[] currentDrives;
	/// <summary>
	/// Directory last listed by browseDown; null while the drive list is shown, so saving then
	/// is refused.
	/// </summary>
	private string lastParentPath;
	/// <summary>
	/// Decides whether OpenFile or CreateFile may fire their events; the other call returns without
	/// doing anything.
	/// </summary>
	private bool openFile;

	/// <summary>
	/// The file extension allowed in this file browser
	/// </summary>
	const string allowedExtension = ".xml";

	/// <summary>
	/// This event is evoked when a file is opened successfully
	/// </summary>
	public StringEvent onFileOpen;
	/// <summary>
	/// This event is evoked when a file is created and saved successfully
	/// </summary>
	public StringEvent onFileCreated;
	/// <summary>
	/// Public events are not created here, so they stay null unless assigned; OpenFile and
	/// CreateFile check for that.
	/// </summary>
	public class StringEvent : UnityEvent<string>
	{
	}

    /// <summary>
    /// A class to handle a FileSystemEntry
    /// </summary>
    public class FileSystemEntry
    {
        /// <summary>
        /// The file system type
        /// </summary>
        public enum FileSystemType
        {
            Drive,
            Directory,
            File
        }
        /// <summary>
        /// The type of this Entry
        /// </summary>
        public FileSystemType type;
        /// <summary>
        /// The path to this entry
        /// </summary>
        public string path;
        /// <summary>
        /// The ending of this entry, should be String.Empty if no
        /// </summary>
        public string fileEnding;

        /// <summary>
        /// Construcots for the fileSystemEntry
        /// </summary>
        /// <param name="type">The type of this entry</param>
        /// <param name="path">The path for this entry</param>
        /// <param name="fileEnding">The filendig for this entry, string empty if no file ending</param>
        public FileSystemEntry(FileSystemType type, string path, string fileEnding)
        {
            this.type = type;
            this.path = path;
            this.fileEnding = fileEnding;
        }

        public FileSystemEntry()
        {

        }
    }

    /// <summary>
    /// Starts the UI_FileBrowser
    /// </summary>
    void Start()
    {
        browseUpButton.onClick.AddListener(browseUp);
        // The template lives inside the scroll content and is cloned for every entry, so it must
        // stay hidden itself.
        itemTemplate.SetActive(false);
        pathInputField.onEndEdit.AddListener(pathInputFieldChanged);
        saveButton.onClick.AddListener(saveButtonClicked);
        createFileNameInputField.onValueChanged.AddListener(createFileNameInputFieldChanged);
        closeButton.onClick.AddListener(() => { gameObject.SetActive(false); });

        // Starts in save mode listing the drives; callers switch to open mode by calling
        // Init(true) afterwards.
        Init(false);
    }

    /// <summary>
    /// Init the UI_FileBrowser, you need to either choose for an existing file or a file that will be created
    /// </summary>
    /// <param name="openFile">True if an existing file should be opened, false if a new file should be saved to a directory</param>
    public void Init(bool openFile)
    {
        this.openFile = openFile;
        if (openFile)
        {
            createFileNameInputField.gameObject.SetActive(false);
            saveButton.gameObject.SetActive(false);
        }
        else
        {
            createFileNameInputField.gameObject.SetActive(true);
            saveButton.gameObject.SetActive(true);
        }
        updateList();
    }

    /// <summary>
    /// The method is called, when the inputfield for the path is changde for manual changings
    /// </summary>
    /// <param name="value">The string in the inputfield</param>
    void pathInputFieldChanged(string value)
    {
        if (Directory.Exists(value))
        {
            browseDown(value);
        }
        else if (File.Exists(value))
        {
            // A typed file path lists its containing folder rather than opening the file.
            browseDown(Path.GetDirectoryName(value));
        }
        else
        {
            print("The Path doesn't exist");
        }
    }

    /// <summary>
    /// The method after the save button is clicked
    /// </summary>
    void saveButtonClicked()
    {
        // The extension is always appended, so typing "level" saves "level.xml" and typing
        // "level.xml" saves "level.xml.xml".
        if (string.IsNullOrEmpty(createFileNameInputField.text))
        {
            print("You have to add a file name");
            return;
        }
        else if (lastParentPath == null)
        {
            print("You have to choose a folder");
            return;
        }
        else if (File.Exists(lastParentPath + "/" + createFileNameInputField.text + allowedExtension))
        {
            print("This file does already exists");
            return;
        }
        CreateFile(lastParentPath + "/" + createFileNameInputField.text + allowedExtension);
    }

    /// <summary>
    /// Is called after a change in the createFilenameInputFieldchanged
    /// </summary>
    /// <param name="value">The string value inside this createFileInputField</param>
    void createFileNameInputFieldChanged(string value)
    {
        // Red warns that saving under this name will be refused because the file exists; green
        // does not check that the name is valid.
        if (File.Exists(lastParentPath + "/" + createFileNameInputField.text + allowedExtension))
        {
            createFileNameInputField.textComponent.color = Color.red;
        }
        else
        {
            createFileNameInputField.textComponent.color = Color.green;
        }
    }

    /// <summary>
    /// A Method to open a file
    /// </summary>
    /// <param name="path">The path of the file that should be opened</param>
    public void OpenFile(string path)
    {
        if (openFile == false)
            return;

        if(onFileOpen != null)
            onFileOpen.Invoke(path);
    }

    /// <summary>
    /// A Method to create a file
    /// </summary>
    /// <param name="path">The path where the file should be saved</param>
    public void CreateFile(string path)
    {
        if (openFile == true)
            return;

        if (onFileCreated != null)
            onFileCreated.Invoke(path);
    }

    /// <summary>
    /// A Method to browse up the directory tree of the file system
    /// </summary>
    void browseUp()
    {
        // An empty folder gives no child path to step up from, so the parent is taken from
        // lastParentPath instead; this throws while the drive list is shown, because
        // lastParentPath is null then.
        if (currentEntries == null || currentEntries.Count == 0)
        {
            string parent = Path.GetFullPath(Path.Combine(lastParentPath, ".."));
            browseDown(parent);
            return;
        }
        // If the first entry's parent is a drive root, the listing is a drive's top level and
        // going up returns to the drive list.
        if (currentDrives.Contains(Path.GetFullPath(Path.Combine(currentEntries[0].path, ".."))) == true)
        {
            updateList();
            return;
        }
        if (currentEntries.FirstOrDefault(n => n.type == FileSystemEntry.FileSystemType.Directory || n.type == FileSystemEntry.FileSystemType.File) != null)
        {
            string firstDirectory = currentEntries.FirstOrDefault(n => n.type == FileSystemEntry.FileSystemType.Directory || n.type == FileSystemEntry.FileSystemType.File).path;
            // Going up twice from a child, e.g. "C:\Games\Maps\a.xml" gives "C:\"; going up once
            // would only give the folder already shown.
            string parent = Path.GetFullPath(Path.Combine(firstDirectory, "../.."));
            browseDown(parent);
        }
    }

    /// <summary>
    /// Browse Down the directory tree of the file system
    /// </summary>
    /// <param name="parentDirectory">The path of the directory to list up</param>
    public void browseDown(string parentDirectory)
    {

        // Throws for a missing or unreadable folder; pathInputFieldChanged checks existence first,
        // clicked items do not.
        string[] entryPaths = Directory.GetFileSystemEntries(parentDirectory);
        lastParentPath = parentDirectory;

        FileSystemEntry[] entries = new FileSystemEntry[entryPaths.Length];

        for (int i = 0; i < entryPaths.Length; i++)
        {
            FileSystemEntry.FileSystemType type;
            // A drive is listed, and a folder or file has a path, only if it exists.
            if ((File.GetAttributes(entryPaths[i]) & FileAttributes.Directory) == FileAttributes.Directory)
            {
                type = FileSystemEntry.FileSystemType.Directory;
            }
            else
            {
                type = FileSystemEntry.FileSystemType.File;
            }
            entries[i] = new FileSystemEntry(type, entryPaths[i], string.Empty);
        }

        pathInputField.text = parentDirectory;

        drawList(entries);
    }

    /// <summary>
    /// Lists the logical drives of the file system
    /// </summary>
    public void updateList()
    {
        string[] drives = Directory.GetLogicalDrives();
        currentDrives = drives;
        FileSystemEntry[] entries = new FileSystemEntry[drives.Length];
        for (int i = 0; i < drives.Length; i++)
        {
            entries[i] = new FileSystemEntry(FileSystemEntry.FileSystemType.Drive, drives[i], string.Empty);
        }

        // Clearing lastParentPath marks the drive level, which browseUp and substractPath depend
        // on.
        pathInputField.text = string.Empty;
        lastParentPath = null;
        drawList(entries);
    }

    /// <summary>
    /// The method called from browse up or down
    /// </summary>
    /// <param name="entries"></param>
    void drawList(FileSystemEntry[] entries)
    {
        // Destroy is deferred to the end of the frame, so old items still exist while the new ones
        // are built.
        clearList();
        currentEntries = new List<FileSystemEntry>();
        // Folders first, then everything by full path.
        entries = entries.OrderByDescending(n => n.type == FileSystemEntry.FileSystemType.Directory).ThenBy(n => n.path).ToArray();
        float contentHeight = 0;
        for (int i = 0; i < entries.Length; i++)
        {
            currentEntries.Add(entries[i]);
            GameObject newItem = Instantiate(itemTemplate);
            newItem.SetActive(true);
            switch (entries[i].type)
            {
                case FileSystemEntry.FileSystemType.Drive:
                    newItem.transform.GetChild(0).GetComponent<Image>().sprite = driveIcon;
                    newItem.GetComponentInChildren<Text>().text = entries[i].path;
                    break;
                case FileSystemEntry.FileSystemType.Directory:
                    newItem.transform.GetChild(0).GetComponent<Image>().sprite = directoryIcon;
                    newItem.GetComponentInChildren<Text>().text = substractPath(entries[i].path, lastParentPath);
                    break;
                case FileSystemEntry.FileSystemType.File:
                    if (Path.GetExtension(entries[i].path) == allowedExtension)
                    {
                        newItem.transform.GetChild(0).GetComponent<Image>().sprite = fileAcceptedIcon;
                    }
                    else
                    {
                        newItem.transform.GetChild(0).GetComponent<Image>().sprite = fileIcon;
                    }

                    newItem.GetComponentInChildren<Text>().text = Path.GetFileName(entries[i].path);
                    break;
                default:
                    break;
            }

            // Layout is copied from the template's RectTransform after reparenting, so each row
            // uses the template's anchors and offsets.
            RectTransform rect = itemTemplate.GetComponent<RectTransform>();
            // Need to do this after setting the parent due to issues with stretch anchors.
            newItem.transform.SetParent(scrollRect.content);
            

            newItem.GetComponent<RectTransform>().offsetMin = rect.offsetMin;
            newItem.GetComponent<RectTransform>().offsetMax = rect.offsetMax;
            newItem.GetComponent<RectTransform>().anchorMin = rect.anchorMin;
            newItem.GetComponent<RectTransform>().anchorMax = rect.anchorMax;
            // Rows stack downward: with height 30 and margin 5, row 0 is centred at y -20, row 1
            // at -55.
            newItem.GetComponent<RectTransform>().anchoredPosition = new Vector2(rect.anchoredPosition.x, (i * -(rect.sizeDelta.y + entryMargin)) - (rect.sizeDelta.y / 2) - entryMargin);

            // Content height grows by height plus margin per row, e.g. 3 rows of 30 with margin 5
            // give 105.
            contentHeight += newItem.GetComponent<RectTransform>().sizeDelta.y + entryMargin;
            newItem.transform.localScale = new Vector3(1f, 1f, 1f);
            newItem.AddComponent<UI_FileBrowserItem>().path = entries[i].path;
            newItem.GetComponent<UI_FileBrowserItem>().isFile = entries[i].type == FileSystemEntry.FileSystemType.File;
            newItem.SetActive(true);
        }

        scrollRect.content.sizeDelta = new Vector2(scrollRect.content.sizeDelta.x, contentHeight);
        // (0,1) scrolls to the top of the new list.
        scrollRect.normalizedPosition = new Vector2(0, 1);
    }

    /// <summary>
    /// The method to clear the list, e. g. when browse up or browse down
    /// </summary>
    void clearList()
    {
        foreach (UI_FileBrowserItem item in scrollRect.content.GetComponentsInChildren<UI_FileBrowserItem>())
        {
            // The template carries no UI_FileBrowserItem, so this check only guards against that
            // changing.
            if (item.gameObject != itemTemplate)
                Destroy(item.gameObject);
        }
    }

    /// <summary>
    /// A method to resolve the path down from the path up
    /// </summary>
    /// <param name="path">The path of the currently browsed directory and down</param>
    /// <param name="root">The path of the root directory</param>
    /// <returns></returns>
    string substractPath(string path, string root)
    {
        if (path == null || root == null)
        {
            return null;
        }
        if (path.Length < root.Length)
        {
            return null;
        }
        // Strips the parent prefix and one leading separator, e.g. "C:\Maps\Sea" under "C:\Maps"
        // becomes "Sea".
        string sub = path.Remove(0, root.Length);
        if (sub.Length > 0)
        {
            if (sub.Substring(0, 1) == "/" || sub.Substring(0, 1) == "\\")
            {
                sub = sub.Remove(0, 1);
            }
        }
        return sub;
    }
}
