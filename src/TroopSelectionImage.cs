using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A Script to be used to select GameObjects from a provided array or can be used as a placing tool for trapps or troops
/// </summary>
public class TroopSelectionImage : MonoBehaviour, IPointerClickHandler {
	/// <summary>
	/// The GameObject representing this selectable GameObject
	/// </summary>
	public GameObject prefab;

	/// <summary>
	/// A id to resolve this troop/trapp
	/// </summary>
	public int troopId;
	/// <summary>
	/// A variable used to color this script in default mode, will be set to start the color set in the editor
	/// </summary>
	private Color defaultColor;
	/// <summary>
	/// True if the prefab should be placed in forward direction
	/// </summary>
	public bool placeForwardDirection = true;
	
	/// <summary>
	/// Awake() for initialization
	/// </summary>
	void Awake()
	{
		//initialize default Color
		defaultColor = gameObject.GetComponent<Image>().color;
	}

	/// <summary>
	/// This function is called when a GameObject with this script is clicked on
	/// </summary>
	/// <param name="data">The data is provided by the GameObject it isn't used in this version</param>
	public void OnPointerClick(PointerEventData data)
	{
		//resolve all TroopSelectionImages in scene
		foreach(TroopSelectionImage image in FindObjectsOfType<TroopSelectionImage>())
		{
			//set them in the default color
			image.GetComponent<Image>().color = image.defaultColor;
		}
		//set this button in highlighted color
		gameObject.GetComponent<Image>().color = highlightedColor;

		//evoke the onClick event
		if(onClick != null)
			onClick.Invoke(prefab, troopId, placeForwardDirection);
	}

	/// <summary>
	/// The TroopSelectionImageEvent for the onClick event
	/// </summary>
	public class TroopSelectionImageEvent : UnityEvent<GameObject, int, bool>
	{
		
	}
	/// <summary>
	/// The onClick event used in the Editor
	/// </summary>
	public TroopSelectionImageEvent onClick = new TroopSelectionImageEvent();
	/// <summary>
	/// The highlighted Color
	/// </summary>
	private static readonly Color highlightedColor = new Color(167.0f / 255.0f, 216.0f / 255.0f, 101.0f / 255.0f, 1f);
}
