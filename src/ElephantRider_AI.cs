/*
 * When a rider is destroyed, its elephant's rider reference is cleared.
 */
using UnityEngine;

public class ElephantRider_AI : MonoBehaviour {

	public Unit elephant;

	void OnDestroy () {
		if (elephant != null) {
			elephant.GetComponent<Elephant_AI> ().rider = null;
		}
	}
}
