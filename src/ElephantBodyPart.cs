/*
 * Forwards each collision of an elephant body part to the parent Elephant_AI. Every physics step,
 * it snaps the part back to its starting local position with zero velocity.
 */
using UnityEngine;

public class ElephantBodyPart : MonoBehaviour {

	Elephant_AI ai;
	Rigidbody rb;
	Vector3 startPos;

	// Use this for initialization
	void Start () {
		ai = gameObject.GetComponentInParent<Elephant_AI> ();
		rb = gameObject.GetComponent<Rigidbody> ();
		startPos = gameObject.transform.localPosition;
	}

	void OnCollisionEnter(Collision col){
		if (ai != null) {
			ai.CollisionOccured (col);
		} else {
			Destroy (this);
		}
	}
		
	void FixedUpdate(){
		gameObject.transform.localPosition = startPos;
		rb.velocity = new Vector3 (0, 0, 0);

	}
}
