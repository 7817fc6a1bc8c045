/*
 * Elephant rider that throws spears from a limited stock at the elephant AI's target. Update
 * counts down a cooldown and starts the throw animation when a spear is in hand, the target is
 * within 30 units and the cooldown has ended. When no spear is loaded and the timer reaches 2 or
 * less, it takes the next one. ThrowSpear clears the animation flag and releases the held spear.
 * If the elephant is lost, the rider turns into a ragdoll and this script removes itself.
 */
using UnityEngine;

public class SpearThrower_ElephantRider_AI : ElephantRider_AI
{
    public GameObject[] spears;
    private Animator an;
    /// <summary>
    /// Starting at 1 means the first reload happens at once (the timer is already ≤ 2) and the
    /// first throw comes after 1 s.
    /// </summary>
    private float attackTimer = 1f; // initial
    private GameObject spear;
    private bool loaded;
    private bool outOfAmmo;

    void Start()
    {
        an = gameObject.GetComponent<Animator>();
    }

    void Update()
    {

        // Without an elephant, the rider becomes a full ragdoll and this script stops.
        if (elephant == null && gameObject.GetComponent<CharacterBodyParts>() != null)
        {
            gameObject.GetComponent<CharacterBodyParts>().createCompleteRagdoll();
            Destroy(this);
            return;
        }

        if (attackTimer > 0) attackTimer -= Time.deltaTime;

        if (elephant != null && elephant.GetComponent<AI>().target != null && Vector3.Distance(elephant.GetComponent<AI>().target.transform.position, gameObject.transform.position) < 30 && loaded && attackTimer <= 0 && spear != null)
        {
            // A 3 to 4 s cooldown; the next spear is taken once the timer is at or below 2 and the
            // held spear has been thrown.
            attackTimer = Random.Range(3f, 4f);
            attack();
        }

        if (!loaded && !outOfAmmo && attackTimer <= 2)
        {
            reload();
        }
    }


    void reload()
    {
        if (spears == null || spears.Length == 0) return;

        loaded = true;

        // Takes the first spear and packs the array; for example, [A, B, C] becomes [B, C].
        GameObject nextSpear = spears[0];
        spears[0] = null;
        spears = removeEmpty(spears);
        nextSpear.transform.SetParent(gameObject.GetComponent<CharacterBodyParts>().rightHand.transform);
        // Clears blockStart and calls Weapon.Start again for the spear that is now in hand.
        nextSpear.GetComponent<Weapon>().blockStart = false;
        nextSpear.GetComponent<Weapon>().Start();
        spear = nextSpear;

        // outOfAmmo stops any further reload calls.
        if (spears == null || spears.Length == 0) outOfAmmo = true; // last spear loaded, none left after this attack

        // The held spear ignores the box colliders of the rider and the elephant.
        foreach (BoxCollider b in gameObject.GetComponentsInChildren<BoxCollider>())
            Physics.IgnoreCollision(nextSpear.GetComponent<BoxCollider>(), b);
        foreach (BoxCollider b in elephant.GetComponentsInChildren<BoxCollider>())
            Physics.IgnoreCollision(nextSpear.GetComponent<BoxCollider>(), b);
    }

    /// <summary>
    /// Returns a new array with the non-null entries in their original order.
    /// </summary>
    GameObject[] removeEmpty(GameObject[] source)
    {
        System.Collections.Generic.List<GameObject> remaining = new System.Collections.Generic.List<GameObject>();
        for (int i = 0; i < source.Length; i++)
        {
            if (source[i] != null)
                remaining.Add(source[i]);
        }
        return remaining.ToArray();
    }

    void attack()
    {
        // Only throw animation 1 is used.
        int attackIndex = 1;

        an.SetInteger("IsThrowing", attackIndex);
    }

    void ThrowSpear()
    {
        an.SetInteger("IsThrowing", 0);
        // A target that died during the throw keeps the spear in hand for the next one.
        if (elephant.GetComponent<AI>().target == null) return;

        loaded = false;

        spear.transform.SetParent(null);
        spear.transform.LookAt(elephant.GetComponent<AI>().target.transform);
        spear.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
        spear.GetComponent<Weapon>().lastOwner = gameObject;
        // Records the elephant as the spear's second-to-last owner, after the rider.
        spear.GetComponent<Weapon>().secondLastOwner = elephant.gameObject;
        spear.GetComponent<Weapon>().cutEnemy = false;

        Vector3 targetpos = elephant.GetComponent<AI>().target.transform.position;
        targetpos.y += 1.5f;
        // The spear arcs to 1.5 units above the target in 1 s.
        spear.GetComponent<Rigidbody>().velocity = Math3D.trajectoryVelocity(spear.transform.position, targetpos, 1f);
        spear.GetComponent<Weapon>().isThrowing = true;
        spear.AddComponent<FreezeOnImpact>();
        // With no spear in hand, Update can't start another throw until reload gives it one.
        spear = null;
    }
}
