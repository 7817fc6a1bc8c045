/*
 * Row for one bundle. Its expand button flips this row's flag in the parent panel's expanded list,
 * then asks the panel to rebuild.
 */
using UnityEngine;

using UnityEngine.UI;



public class LevelBundlePrefab : MonoBehaviour
{
	public Text nameText;

	public Text authorText;

	public Button expandButton;

	[HideInInspector]
	public LevelBundle bundle;

	[HideInInspector]
	public int index;

	private void Start()
	{
		expandButton.onClick.AddListener (() => 
		{
			// index must equal this bundle's position in the panel lists; drawList sets it. The
			// rebuild destroys this row too.
			GetComponentInParent<LevelBundlesPanel>().expanded[index] = !GetComponentInParent<LevelBundlesPanel>().expanded[index];

			GetComponentInParent<LevelBundlesPanel>().drawList();
		});
	}
}
