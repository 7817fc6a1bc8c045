/*
 * Turns a projectile to face its velocity in flight and, on its first collision, sticks it into
 * what it hit, damages the struck root's health, tower or castle component, plays a sound and
 * schedules its destruction. Hits on weapons or shields deal no damage, and shields get their own
 * sound. The component then removes itself, so it handles a single impact.
 */
using UnityEngine;

public class Projectile : MonoBehaviour {

    public enum ProjectileType {
        Crossbow,
        Bow,
        Stone
    }

    /// <summary>
    /// Amount passed to each damage receiver found on the struck root.
    /// </summary>
    public float damage;
    public ProjectileType type;

    /// <summary>
    /// Set on the first collision; stops rotation in Update and ignores later collisions.
    /// </summary>
    [HideInInspector]
    public bool deactivated;

    /// <summary>
    /// Some projectiles are imported wrongly (stones).
    /// </summary>
    public bool rotateToVelocity = true;

    [HideInInspector]
    public bool stopParticleSystem;
    public bool dontFreeze;
    [HideInInspector]
    public bool fastDestroy;
    public bool directDestroyOnImpact;
    private void Start()
    {
        // Center of mass is set to the collider bounds center so flight stays stable; the rigidbody
        // takes it in local space.
        GetComponent<Rigidbody>().centerOfMass = transform.InverseTransformPoint(GetComponent<Collider>().bounds.center);
        // Extrapolation smooths the rendered motion of this fast body between physics steps.
        GetComponent<Rigidbody>().interpolation = RigidbodyInterpolation.Extrapolate;

    }

    // Update is called once per frame
    private void Update()
    {
        if (rotateToVelocity && !deactivated)
        {
            Vector3 vel = GetComponent<Rigidbody>().velocity;
            gameObject.transform.rotation = Quaternion.LookRotation(vel);
            // Fixed -90° turn about X after LookRotation lines the model's axis up with the flight
            // direction.
            gameObject.transform.Rotate(new Vector3(-90, 0, 0));
        }
    }

    void stopRotating() {
        rotateToVelocity = false;
    }

    public void OnCollisionEnter(Collision col)
    {
        // Guards against further collisions arriving before Destroy(this) takes effect at the end
        // of the frame.
        if (!deactivated) {

            deactivated = true;
            // Check if we don't destroy the particle!
            if (stopParticleSystem && gameObject.GetComponentInChildren<ParticleSystem>() != null)
                gameObject.GetComponentInChildren<ParticleSystem>().Stop();

                // Pins the projectile: parented to the hit transform so it moves with it, collider
                // off and rigidbody removed.
                if (!dontFreeze)
                {
                    gameObject.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
                    gameObject.GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.Discrete;
                    gameObject.transform.SetParent(col.transform);
                    gameObject.GetComponent<Collider>().enabled = false;
                    Destroy(gameObject.GetComponent<Rigidbody>());
                }

                bool deal_damage = true;

                // A hit on a weapon, or on a direct child of one, deals no damage.
                if (col.transform.GetComponent<Weapon>() != null) {
                    deal_damage = false;
                }
                if (col.transform.parent != null)
                {
                    if (col.transform.parent.GetComponent<Weapon>() != null)
                    {
                        deal_damage = false;
                    }
                }

                // Shields block only when the hit transform itself carries Shield.
                if (col.transform.GetComponent<Shield>() == null && deal_damage)
                {
                    SoundEffectController.playSoundEffect(SoundEffectController.EffectType.ArrowImpact, col.contacts[0].point);
                    if (col.transform.root != null)
                    {
                        // Each receiver present on the root takes damage, so a root with several
                        // takes it more than once.
                        if (col.transform.root.GetComponent<HealthComponent>() != null)
                        {
                            col.transform.root.GetComponent<HealthComponent>().addDamage(damage);
                        }
                        if (col.transform.root.GetComponent<Tower>() != null)
                        {
                            col.transform.root.GetComponent<Tower>().addDamage(damage);
                        }
                        if (col.transform.root.GetComponent<Castle>() != null)
                        {
                            col.transform.root.GetComponent<Castle>().addDamage(col.transform.gameObject, damage);
                        }
                    }
                }
                else {
                    SoundEffectController.playSoundEffect(SoundEffectController.EffectType.Shield_Arrow, col.contacts[0].point);
                }



                if (gameObject.GetComponentInChildren<TrailRenderer>() != null) {
                    gameObject.GetComponentInChildren<TrailRenderer>().enabled = false;
                }

                // Lifetime after impact is 10–15 s normally, 1–1.5 s with fastDestroy.
                if (!fastDestroy)
                {
                    Destroy(gameObject, Random.Range(10f, 15f));
                }
                else
                {
                    Destroy(gameObject, Random.Range(1f, 1.5f));
                }

                // Removes the object at once, ahead of the timed destroy.
                if (directDestroyOnImpact) {
                    Destroy(gameObject);
                }

            // Only this script goes; the object stays stuck in place until its timed destroy.
            Destroy(this);
        }
    }
}
