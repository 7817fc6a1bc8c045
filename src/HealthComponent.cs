/*
 * Tracks a character's health, optionally regenerating it at 3 points per second, and applies
 * damage through addDamage. When health reaches zero it removes the movement controller. For
 * characters with body parts it also resets the held weapon and turns the body into a ragdoll. A
 * character that had an AI component at Start raises a kill notice once that AI is gone.
 */
using UnityEngine;

public class HealthComponent : MonoBehaviour {

    private float health;
    public float maxHealth;
    public bool refillHealth;

    private AI ai;
    private bool aiStartsNull;

    public float Health {
        get {
            return health;
        }
    }

	// Use this for initialization
	void Start () {
        health = maxHealth;
        ai = gameObject.GetComponent<AI>();
        if (ai == null)
        {
            aiStartsNull = true;
        }
    }
	
	// Update is called once per frame
	void Update () {
        if (refillHealth && health < maxHealth)
        {
            health += 3 * Time.deltaTime;
        }

        // A destroyed AI compares equal to null in Unity. aiStartsNull keeps objects that never
        // had one from counting as kills.
        if (ai == null && !aiStartsNull)
        {
            KillNotifier.enemyKilled();
            Destroy(this);
        }
    }

    /// <summary>
    /// Returns true while the character survives the hit, and false once health is at or below
    /// zero.
    /// </summary>
    public bool addDamage(float amount)
    {
        health -= amount;
        
        //In this case the character died 
        if (health <= 0)
        {
            killCharacter();
            return false;
        }
        return true;
    }

    private void killCharacter()
    {
        if (gameObject.GetComponent<CharacterMovementController>() != null)
        {
            Destroy(gameObject.GetComponent<CharacterMovementController>());
        }
        if (gameObject.GetComponent<CharacterBodyParts>() != null)
        {
            if (gameObject.GetComponentInChildren<Weapon>() != null)
            {
                gameObject.GetComponentInChildren<Weapon>().resetWeapon();
            }

            gameObject.GetComponent<CharacterBodyParts>().createCompleteRagdoll();
        }
    }
}
