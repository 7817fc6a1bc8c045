/*
 * Scrolls the attached ScrollRect to the top once, at start.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollViewFix : MonoBehaviour {

	void Start () {
        this.gameObject.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
	}
}
