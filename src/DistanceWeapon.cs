/*
 * A Weapon subtype whose cooldown, collision, throw and per-frame hooks do nothing; only
 * resetWeapon has behaviour, turning the object back into a free physics body detached from its
 * holder and marking it deactivated.
 */
using UnityEngine;

public class DistanceWeapon : Weapon {

    [Header("Settings")]
    public GameObject bulletSpawnPosition;
    public GameObject bulletPrefab;

    public override void addDamageCooldown(float time) {
    }

    public override void OnCollisionEnter(Collision col) {
    }

    public override void throwWeapon() {
    }

    public override void Start() {
        base.Start();
    }

    public override void Update() {
    }

    public override void resetWeapon() {
        // A convex MeshCollider built from the MeshFilter mesh is added only when no collider
        // exists; convex is needed for a mesh collider on a non-kinematic Rigidbody.
        if (gameObject.GetComponent<Collider>() == null) {
            gameObject.AddComponent<MeshCollider>().sharedMesh = gameObject.GetComponent<MeshFilter>().sharedMesh;
            gameObject.GetComponent<MeshCollider>().convex = true;
        }

        if (gameObject.GetComponent<Rigidbody>() == null) {
            gameObject.AddComponent<Rigidbody>();
        }

        // Constraints and kinematic state are cleared so gravity takes over, whether the body was
        // just added or already present.
        gameObject.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
        gameObject.GetComponent<Rigidbody>().isKinematic = false;
        gameObject.GetComponent<Rigidbody>().useGravity = true;

        if (gameObject.transform.parent != null) {
            gameObject.transform.SetParent(null);
        }

        deactivated = true;
    }
}
