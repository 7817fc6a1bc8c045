/*
 * Lists the bundle XML files found in a LevelBundles folder under the data path as a scrolling
 * column. Expanded bundles get one row per level, each with a button that starts that level. The
 * expanded list parallels installedBundles by index; LevelBundlePrefab toggles entries and calls
 * drawList, which rebuilds every row from scratch.
 */
using System.Collections.Generic;

using UnityEngine;

using UnityEngine.UI;

using System.IO;



public class LevelBundlesPanel : MonoBehaviour
{
	[Header("Scene Objects")]
	public ScrollRect scrollView;

	public RectTransform scrollViewContent;

	public GameObject bundlePrefab;

	public GameObject bundleLevelPrefab;

	[Header("Visuals")]
	public Sprite notExpandedSprite;

	public Sprite expandedSprite;

	[Header("Prefabs")]
	public GameObject playerPrefab;

	public GameObject targetPrefab, kingPrefab;

	[HideInInspector]
	public List<bool> expanded = new List<bool>();

	private List<LevelBundle> installedBundles = new List<LevelBundle>();

	/// <summary>
	/// Vertical gap added after each bundle and its level rows.
	/// </summary>
	private float margin = 5;

	private void Start()
	{
		installedBundles = new List<LevelBundle> ();
		expanded = new List<bool> ();

		string path = Application.dataPath + "/LevelBundles";

		if (!Directory.Exists (path)) 
		{
			// Creating the folder first keeps GetFiles from throwing on first run.
			Directory.CreateDirectory (path);
		}

		foreach (string levelBundlePath in Directory.GetFiles(path)) {
			// This is a substring test, so a name such as "a.xml.bak" also matches.
			if (levelBundlePath.Contains (".xml")) {
				try {
					installedBundles.Add (LevelBundleHelper.loadBundle (levelBundlePath));
					// Added only after a successful load, which keeps it aligned with
					// installedBundles.
					expanded.Add (false);
				} catch {}
			}
		}

		drawList ();
	}

	public void drawList()
	{
		// GetComponentsInChildren includes the content transform itself, hence the check. Destroy
		// takes effect at the end of the frame.
		foreach (Transform child in scrollViewContent.GetComponentsInChildren<Transform>() ) {
			if (child != scrollViewContent.transform) {
				Destroy (child.gameObject);
			}
		}

		// Rows stack downward from 0, each centred half its height below yOffset. With 40-high
		// rows, the first centre is -20 and yOffset becomes -40, then -45 after the margin.
		float yOffset = 0;

		for (int index = 0; index < installedBundles.Count; index ++) {
			GameObject bundleObject = Instantiate (bundlePrefab);
			bundleObject.transform.SetParent (scrollViewContent.transform);
			bundleObject.transform.localScale = new Vector3 (1, 1, 1);

			bundleObject.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (bundleObject.GetComponent<RectTransform>().sizeDelta.x / 2, yOffset - bundleObject.GetComponent<RectTransform>().sizeDelta.y / 2);
			yOffset -= bundleObject.GetComponent<RectTransform> ().sizeDelta.y;

			bundleObject.GetComponent<LevelBundlePrefab>().bundle = installedBundles [index];
			bundleObject.GetComponent<LevelBundlePrefab>().index = index;

			bundleObject.GetComponent<LevelBundlePrefab>().nameText.text = installedBundles [index].bundleName;
			bundleObject.GetComponent<LevelBundlePrefab>().authorText.text = installedBundles [index].bundleAuthor;

			if (expanded [index]) {
				// GetComponentInChildren picks the first Button in the row, taken here as the
				// expand button.
				bundleObject.GetComponentInChildren<Button>().GetComponent<Image>().sprite = expandedSprite;

				for (int i = 0; i < installedBundles [index].levels.Length; i ++) {
					GameObject levelObject = Instantiate (bundleLevelPrefab);
					levelObject.transform.SetParent (scrollViewContent.transform);
					levelObject.transform.localScale = new Vector3 (1, 1, 1);

					levelObject.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (levelObject.GetComponent<RectTransform>().sizeDelta.x / 2, yOffset - levelObject.GetComponent<RectTransform>().sizeDelta.y / 2);
					yOffset -= levelObject.GetComponent<RectTransform> ().sizeDelta.y;

					// The click handler is attached at runtime and given this level's data.
					levelObject.GetComponentInChildren<Button> ().gameObject.AddComponent<LevelBundleLevelButton> ().data = installedBundles [index].levels [i].levelData;
					levelObject.GetComponentInChildren<Text> ().text = installedBundles[index].levels[i].levelName;
				}
			} else {
				bundleObject.GetComponentInChildren<Button>().GetComponent<Image>().sprite = notExpandedSprite;
			}

			yOffset -= margin;
		}

		// The content height equals the total stacked height: two 40-high collapsed bundles give 2
		// × (40 + 5) = 90.
		scrollViewContent.sizeDelta = new Vector2 (scrollViewContent.sizeDelta.x, Mathf.Abs (yOffset));
	}
}
