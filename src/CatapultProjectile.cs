/*
 * While armed, each collision damages the struck object through components on its root, and the
 * first armed collision also deals area damage to every HealthComponent in range, then plays a
 * metal or impact sound.
 */
using UnityEngine;

/// <summary>
/// Siege projectile; it stays harmless until deactivated is cleared by the launcher on
/// firing.
/// </summary>
public class CatapultProjectile : MonoBehaviour {
    public float hitDamage;
    public float impactDamage;
    public float impactDamageRange;
    public bool cutEnemy;

    /// <summary>
    /// Set on the first armed hit, so area damage is dealt only once per projectile.
    /// </summary>
    bool baseImpact;

    [HideInInspector]
    public bool deactivated = true;

    void OnCollisionEnter(Collision col) {
        if (!deactivated) {
            // All direct effects look at the root of the struck hierarchy, so hitting any child of
            // a unit, tower or castle counts. Castle parts take double hitDamage, and cutEnemy
            // lets the struck body part itself be removed.
            if (col.transform.root != null) {
                if (col.transform.root.GetComponent<HealthComponent>() != null) {
                    col.transform.root.GetComponent<HealthComponent>().addDamage(hitDamage);
                }

                if (col.transform.root.GetComponent<CharacterBodyParts>() != null && cutEnemy) {
                    col.transform.root.GetComponent<CharacterBodyParts>().destroyBodyPart(col.gameObject);
                }

                if (col.transform.root.GetComponent<Tower>() != null) {
                    col.transform.root.GetComponent<Tower>().DestroyTower();
                }

                if (col.transform.root.GetComponent<Castle>() != null) {
                    col.transform.root.GetComponent<Castle>().addDamage(col.transform.gameObject, hitDamage * 2);
                }
            }

            if (!baseImpact) {
                baseImpact = true;
                // Checks for HealthComponent on each collider's own object, not its root, so a
                // target with several such colliders is damaged once per collider.
                Collider[] cols = Physics.OverlapSphere(gameObject.transform.position, impactDamageRange);
                foreach (Collider c in cols) {
                    if (c.GetComponent<HealthComponent>() != null) {
                        c.GetComponent<HealthComponent>().addDamage(impactDamage);
                    }
                }
            }

            // Removes only this component after 3 seconds, not the projectile object; until then,
            // later collisions keep dealing hit damage and playing sounds.
            Destroy(this, 3f);

            if (col.gameObject.GetComponent<Shield>() != null) {
                SoundEffectController.playSoundEffect(SoundEffectController.EffectType.CatapultProjectile_Metal, gameObject.transform.position, 1f);
            }
            else {
                SoundEffectController.playSoundEffect(SoundEffectController.EffectType.CatapultProjectile_Impact, gameObject.transform.position, .5f);
            }
        }
    }
}
