/*
 * On its first collision it pins the object to what it hit by parenting it there, disables its
 * collider, removes its Rigidbody and notifies any Weapon on it, then removes itself and destroys
 * the object after 3 to 6 seconds.
 */
using UnityEngine;

public class FreezeOnImpact : MonoBehaviour {

    public void OnCollisionEnter(Collision col) {
        gameObject.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezePositionY;
        gameObject.GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.Discrete;
        // Parenting makes the stuck object follow the hit object's movement.
        gameObject.transform.SetParent(col.transform);
        gameObject.GetComponent<Collider>().enabled = false;

        Destroy(GetComponent<Rigidbody>());

        if(gameObject.GetComponent<Weapon>() != null) {
            gameObject.GetComponent<Weapon>().OnCollisionEnter(col);
            gameObject.GetComponent<Weapon>().deactivated = true;
        }

        // Removing this component keeps a later collision from repeating the process.
        Destroy(this);

        Destroy(gameObject, Random.Range(3f, 6f));
    }
}
