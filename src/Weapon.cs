/*
 * Handles the collisions of a held or thrown weapon. When it touches another object, it decides
 * whether the hit counts and applies damage, dismemberment, ragdolls and sounds to the struck
 * unit, tower or castle. Start seats the weapon in its holder's hand and arms it. resetWeapon
 * disarms it, lets it fall as a physics object and schedules its removal, which pickedUpWeapon
 * cancels. A damageCooldown, set after most hits and counted down in Update, stops one swing from
 * registering many times. Owner fields let the weapon ignore the units that held it recently.
 */
using UnityEngine;

/// <summary>
/// A Collider is required because all hit logic runs from OnCollisionEnter.
/// </summary>
[RequireComponent(typeof(Collider))]
public class Weapon : MonoBehaviour {

    public const bool hitOnAnimateOnly = true;

    [Header("Graphics")]
    public WeaponType type;
    public Vector3 defaultHoldRotation;
    public Vector3 defaultHoldPosition;

    [Header("Settings")]
    public float damage;
    /// <summary>
    /// A cutting weapon removes body parts. A non-cutting weapon applies health damage and can
    /// spawn blood splashes.
    /// </summary>
    public bool cutEnemy = true;
    public bool createBloodSplash;
    [Tooltip("Wenn Waffe kein eigenes Objekt hat")]
    public bool dontChangePosition;


    /// <summary>
    /// throwWeapon sets this for 2.5 s. While it is set, hits follow the thrown-weapon rules and
    /// skip the owner's attack check.
    /// </summary>
    public bool isThrowing = false;

    public bool ignoreOtherWeaponHit;
    /// <summary>
    /// Starts true, so a loose weapon deals no damage until Start finds a parent; resetWeapon sets
    /// it again.
    /// </summary>
    public bool deactivated = true;

    /// <summary>
    /// Seconds left before another hit can count. It counts down in Update and also on each new
    /// collision.
    /// </summary>
    float damageCooldown;

    GameObject player;
    HUD hud;

    [HideInInspector]
    public GameObject currentOwner;
    [HideInInspector]
    public GameObject lastOwner;
    [HideInInspector]
    public GameObject secondLastOwner;

    [HideInInspector]
    public bool blockStart;

    // Use this for initialization
    public virtual void Start () {
        if (blockStart)
        {
            return;
        }
        if (gameObject.transform.parent != null)
        {
            gameObject.transform.localPosition = defaultHoldPosition;
            gameObject.transform.localRotation = Quaternion.Euler(defaultHoldRotation);
            if(gameObject.transform.parent.name == "LeftHand_end")
            {
                gameObject.transform.Rotate(0, 180, 0);
                // For Katana in the left hand the x offset is forced positive, so -0.1 becomes
                // 0.1.
                if(gameObject.name == "Katana")
                {
                    gameObject.transform.localPosition = new Vector3(Mathf.Abs(defaultHoldPosition.x), defaultHoldPosition.y, defaultHoldPosition.z);
                }
            }
            deactivated = false;
            currentOwner = gameObject.transform.root.gameObject;
        }
    }
	
	// Update is called once per frame
	public virtual void Update () {
        if(damageCooldown > 0)
        {
            damageCooldown -= Time.deltaTime;
        }
    }

    public virtual void OnCollisionEnter(Collision col)
    {
        // Ticking here as well wears the cooldown down by the frame time on every new contact, not
        // only in Update.
        if(damageCooldown > 0)
        {
            damageCooldown -= Time.deltaTime;
        }
        if (!deactivated && damageCooldown <= 0)
        {
            float outputDamage = damage;
            GameObject otherUnit = col.gameObject.transform.root.gameObject;
            // Same-team hits are ignored only in a custom battle with teamkill off. When
            // currentBattleData is null, teammates can be hit.
            if (CustomBattleEditorRuntimeData.currentBattleData != null && !CustomBattleEditorRuntimeData.currentBattleData.teamkillEnabled)
            {
                if (otherUnit.GetComponent<Unit>() != null)
                {
                    Unit.UnitType otherType = otherUnit.GetComponent<Unit>().unitType;
                    if (gameObject.transform.root != null)
                    {
                        if (gameObject.transform.root.GetComponent<Unit>() != null)
                        {
                            if (gameObject.transform.root.GetComponent<Unit>().unitType == otherType)
                            {
                                return;
                            }
                        }
                    }
                }
            }
            // Hits on the holder, its two earlier holders or a rider's own horse are ignored.
            if (otherUnit == gameObject.transform.root.gameObject)
            {
                return;
            }
            if (lastOwner != null)
            {
                if (otherUnit == lastOwner)
                {
                    return;
                }
            }
            if (secondLastOwner != null)
            {
                if (otherUnit == secondLastOwner)
                {
                    return;
                }
            }
            if (gameObject.transform.root.gameObject.GetComponent<Rider_AI>() != null)
            {
                if (gameObject.transform.root.GetComponent<Rider_AI>().horse != null)
                {
                    if (otherUnit == gameObject.transform.root.GetComponent<Rider_AI>().horse.gameObject)
                        {
                        return;
                    }
                }
            }

            // A help collider absorbs the hit. Only a tower takes damage there, at half: 40 damage
            // gives the tower 20.
            if (col.transform.gameObject.layer == LayerMask.NameToLayer("Weapon_HelpCollider"))
            {
                damageCooldown = 0.3f;
                if (otherUnit.GetComponent<Tower>() != null)
                {
                    otherUnit.GetComponent<Tower>().addDamage(outputDamage * 0.5f);
                }
                SoundEffectController.playSoundEffect(SoundEffectController.EffectType.Sword_Wood, col.contacts[0].point, 1);
                return;
            }
            // Two weapons clashing stops the hit unless either weapon has ignoreOtherWeaponHit
            // set; then the hit falls through to the checks below.
            if (col.gameObject.GetComponent<Weapon>() != null)
            {
                if (!ignoreOtherWeaponHit)
                {
                    if (!col.gameObject.GetComponent<Weapon>().ignoreOtherWeaponHit)
                    {
                        damageCooldown = 0.3f;
                        SoundEffectController.playSoundEffect(SoundEffectController.EffectType.Sword_Sword, col.contacts[0].point, 1);
                        return;
                    }
                }
            }
            // A shield blocks the hit completely, and the cooldown stops the same swing from
            // landing just after.
            if (col.gameObject.GetComponent<Shield>() != null)
            {
                damageCooldown = 0.3f;
                return;

            }

            // Thrown hits end here. A cutting weapon removes the struck part and makes a ragdoll
            // for any unit with a HealthComponent, without calling addDamage. A non-cutting weapon
            // deals damage and makes the ragdoll first when the hit is lethal: health 30 and
            // damage 30 leave 0, so the ragdoll comes before addDamage.
            if (isThrowing)
            {
                if (cutEnemy)
                {
                    if (otherUnit.GetComponent<HealthComponent>() != null)
                    {
                        otherUnit.GetComponent<CharacterBodyParts>().destroyBodyPart(col.gameObject);
                        otherUnit.GetComponent<CharacterBodyParts>().createCompleteRagdoll();
                        SoundEffectController.playSoundEffect(SoundEffectController.EffectType.Stab, col.contacts[0].point, 1);
                    }
                }
                else
                {
                    if (otherUnit.GetComponent<HealthComponent>() != null)
                    {
                        if (otherUnit.GetComponent<HealthComponent>().Health - outputDamage <= 0)
                        {
                            otherUnit.GetComponent<CharacterBodyParts>().createCompleteRagdoll();
                        }
                        otherUnit.GetComponent<HealthComponent>().addDamage(outputDamage);
                        damageCooldown = 0.3f;
                    }
                }
                return;
            }

            // A CharacterAnimationHelper takes precedence over AI. With neither of them, or with
            // no owner, the hit is allowed.
            if (currentOwner != null)
            {
                if (currentOwner.GetComponent<CharacterAnimationHelper>() != null)
                {
                    if (!currentOwner.GetComponent<CharacterAnimationHelper>().AttackAllowed)
                    {
                        return;
                    }
                }
                else
                {
                    if (currentOwner.GetComponent<AI>() != null)
                    {
                        if (!currentOwner.GetComponent<AI>().AttackAllowed)
                        {
                            return;
                        }
                    }
                }
            }
            // Armor scales the damage. A changed outputDamage also moves the non-elephant cut
            // branch below off the instant-dismember path.
            if(col.gameObject.GetComponent<Armor>() != null)
            {
                if (cutEnemy)
                {
                    outputDamage *= Armor.cutWeaponMultiplier;
                }
                else
                {
                    outputDamage *= Armor.hitWeaponMultiplier;
                }
                SoundEffectController.playSoundEffect(SoundEffectController.EffectType.Shield_Arrow, col.contacts[0].point, 1);
            }
            // Characters with a movement controller take health damage. A cutting weapon removes
            // the struck part only when addDamage returns false. This path returns, so the
            // non-cutting damage at the end is not added a second time.
            if (otherUnit.GetComponent<CharacterMovementController>() != null)
            {
                bool isDead = otherUnit.GetComponent<HealthComponent>().addDamage(outputDamage);
                if (cutEnemy && !isDead)
                {
                    if (otherUnit.GetComponent<CharacterBodyParts>() != null)
                    {
                        otherUnit.GetComponent<CharacterBodyParts>().destroyBodyPart(col.gameObject);
                    }
                }
                damageCooldown = 0.3f;
                return;
            }
            else
            {
                if (otherUnit.GetComponent<Tower>() != null)
                {
                    otherUnit.GetComponent<Tower>().addDamage(outputDamage);
                }
                // A castle takes 30% of the damage (40 gives 12) and a 0.5 s cooldown. That
                // cooldown also stops the non-cutting damage at the end.
                if(otherUnit.GetComponent<Castle>() != null)
                {
                    otherUnit.GetComponent<Castle>().addDamage(col.transform.gameObject, outputDamage * 0.3f);
                    damageCooldown = 0.5f;
                }
                if (cutEnemy)
                {
                    if (otherUnit.GetComponent<CharacterBodyParts>() != null)
                    {
                        // An elephant loses the struck part and becomes a ragdoll only on a lethal
                        // hit, then takes the damage.
                        if(otherUnit.GetComponent<Elephant_AI>())
                        {
                            if (otherUnit.GetComponent<HealthComponent>() != null)
                            {
                                if (otherUnit.GetComponent<HealthComponent>().Health - outputDamage <= 0)
                                {
                                    otherUnit.GetComponent<CharacterBodyParts>().destroyBodyPart(col.gameObject);
                                    otherUnit.GetComponent<CharacterBodyParts>().createCompleteRagdoll();
                                }
                                otherUnit.GetComponent<HealthComponent>().addDamage(outputDamage);
                            }
                        }
                        else
                        {
                            // When outputDamage still equals damage, the part is removed and a
                            // ragdoll made at once, and the victim's own weapon is dropped through
                            // resetWeapon. addDamage is not called on this path.
                            if (outputDamage == damage)
                            {
                                otherUnit.GetComponent<CharacterBodyParts>().destroyBodyPart(col.gameObject);
                                otherUnit.GetComponent<CharacterBodyParts>().createCompleteRagdoll();
                                if(otherUnit.GetComponentInChildren<Weapon>() != null)
                                {
                                    otherUnit.GetComponentInChildren<Weapon>().resetWeapon();
                                }
                            }
                            else
                            {
                                if (otherUnit.GetComponent<HealthComponent>() != null)
                                {
                                    if (otherUnit.GetComponent<HealthComponent>().Health - outputDamage <= 0)
                                    {
                                        otherUnit.GetComponent<CharacterBodyParts>().destroyBodyPart(col.gameObject);
                                        otherUnit.GetComponent<CharacterBodyParts>().createCompleteRagdoll();
                                    }
                                    otherUnit.GetComponent<HealthComponent>().addDamage(outputDamage);
                                    damageCooldown = 0.3f;
                                }
                            }
                        }
                        SoundEffectController.playSoundEffect(SoundEffectController.EffectType.Stab, col.contacts[0].point, 0.5f);
                    }
                }
                else
                {
                    if (createBloodSplash && otherUnit.GetComponent<CharacterBodyParts>() != null)
                    {
                        otherUnit.GetComponent<CharacterBodyParts>().createBloodSplash(col.gameObject, col.gameObject.transform.InverseTransformPoint(col.contacts[0].point));
                    }
                }
            }
            // A non-cutting hit that got here without setting a cooldown deals plain damage once.
            // Cutting hits never reach this.
            if(!cutEnemy)
            {
                if (damageCooldown <= 0)
                {
                    damageCooldown = 0.3f;
                    if (otherUnit.GetComponent<HealthComponent>() != null)
                    {
                        otherUnit.GetComponent<HealthComponent>().addDamage(outputDamage);
                    }
                }
            }
        }
    }

    /// <summary>
    /// resetWeapon is invoked by its name after 2.5 s, so renaming it breaks this call.
    /// </summary>
    public virtual void throwWeapon()
    {
        isThrowing = true;
        Invoke("resetWeapon", 2.5f);
    }

    public virtual void resetWeapon()
    {
        if (gameObject.GetComponent<Rigidbody>() == null) return; // stuck in a body (FreezeOnImpact): not a weapon to drop
        // Disarms the weapon and lets it fall freely. Clearing the owner fields lets it hit its
        // former holders again.
        deactivated = true;
        isThrowing = false;
        gameObject.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
        gameObject.GetComponent<Rigidbody>().isKinematic = false;
        gameObject.GetComponent<Rigidbody>().useGravity = true;
        if (gameObject.transform.parent != null)
        {
            gameObject.transform.SetParent(null);
        }
        lastOwner = null;
        secondLastOwner = null;
        // The weapon is removed after a random 50 to 60 s unless pickedUpWeapon cancels it;
        // DestroyWeapon is also invoked by its name.
        Invoke("DestroyWeapon", Random.Range(50f,60f));
    }

    public virtual void pickedUpWeapon()
    {
        CancelInvoke("DestroyWeapon");
    }

    private void DestroyWeapon()
    {
        Destroy(gameObject);
    }

    public virtual void addDamageCooldown(float time)
    {
        // Overwrites the cooldown instead of adding to it; a time of 0 makes the next collision
        // count at once.
        damageCooldown = time;
    }
}
