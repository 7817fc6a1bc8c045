/*
 * Lets the player cycle through maps with left and right buttons that wrap around, shows the
 * current map's icon, and exposes its prefab as selectedMap.
 */
using UnityEngine;

using UnityEngine.UI;



[RequireComponent(typeof(Image))]
public class MapSelector : MonoBehaviour
{
	public Map[] maps;

	public Button leftButton;

	public Button rightButton;

	private int index = 0;

	private void Start()
	{
		index = 0;

		rightButton.onClick.AddListener(() =>
		{
			index ++;

			// Wraps past the end: with 3 maps, index 2 goes to 0.
			if(index > maps.Length-1) {index = 0;}

			setImage();
		});

		leftButton.onClick.AddListener(() =>
		{
			index --;

			// Wraps past the start: index 0 goes to the last map.
			if(index < 0) {index = maps.Length-1;}

			setImage();
		});

		setImage ();
	}

	private void setImage()
	{
		GetComponent<Image> ().sprite = maps [index].icon;
	}

	public GameObject selectedMap
	{
		// maps must be non-empty, or this indexing throws.
		get {return maps[index].prefab;}
	}
}

[System.Serializable]
public class Map
{
	public GameObject prefab;

	public Sprite icon;
}
