/*
 * Throws its one spear at the target at the first attack opportunity, then fights up close. After
 * the throw it uses a shorter attack distance and attacks on a randomised cooldown with random
 * animations.
 */
using UnityEngine;

public class SpearThrower_AI : AI
{
    public float afterThrowAttackDistance = 1.2f;
    [Header("Attack")]
    public float attackInterval = 0.3f;

    public GameObject spear;
    private bool hasThrown;
    public float randomIntervalVariation;
    private float attackTimer;
    private Animator an;

    void Start()
    {
        an = gameObject.GetComponent<Animator>();
        base.Start();
    }

    void Update()
    {
        // The cooldown runs only after the spear has been thrown.
        if (hasThrown)
            if (attackTimer > 0) attackTimer -= Time.deltaTime;
        base.Update(); // source provided in base class
    }

    public override void OnAttackPossible()
    {
        if (hasThrown)
        {
            if (attackTimer <= 0)
            {
                attackTimer = Random.Range(attackInterval - randomIntervalVariation, attackInterval + randomIntervalVariation);
                // The int range excludes attackAmount, so the index runs from 1 to attackAmount -
                // 1.
                int attackIndex = Random.Range(1, attackAmount);
                an.SetInteger("IsAttacking", attackIndex);
                Invoke("resetAttackAnimation", attackInterval - 0.05f);
            }
        }
        else
        {
            hasThrown = true;
            // Detaches the spear, points it at the target, frees its physics and marks this
            // fighter as its owner.
            spear.transform.SetParent(null);
            spear.transform.LookAt(target.transform);
            spear.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
            spear.GetComponent<Weapon>().lastOwner = gameObject;

            Vector3 targetpos = target.transform.position;
            targetpos.y += 1.5f;
            // The velocity makes the spear arc to 1.5 units above the target's position in 0.75 s.
            spear.GetComponent<Rigidbody>().velocity = Math3D.trajectoryVelocity(spear.transform.position, targetpos, 0.75f);
            spear.GetComponent<Weapon>().isThrowing = true;
            spear.AddComponent<FreezeOnImpact>();
            // From now on the base AI moves in to afterThrowAttackDistance before it reports an
            // attack.
            attackDistance = afterThrowAttackDistance; // battleai attack distance

        }
    }

    void resetAttackAnimation()
    {
        an.SetInteger("IsAttacking", 0);
    }
}
