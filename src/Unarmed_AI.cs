/*
 * Unarmed fighter: when the base AI reports an attack is possible and the randomised cooldown has
 * ended, it plays a random attack animation and clears it 0.05 s before attackInterval ends.
 * Unlike MeleeAI, it does not call enableDamage.
 */
using UnityEngine;

public class Unarmed_AI : AI
{
    [Header("Attack")]
    public float attackInterval = 0.3f;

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
        if (attackTimer > 0) attackTimer -= Time.deltaTime;
        base.Update(); // source provided in base class
    }

    public override void OnAttackPossible()
    {
        if (attackTimer <= 0)
        {
            attackTimer = Random.Range(attackInterval - randomIntervalVariation, attackInterval + randomIntervalVariation);
            // The int range excludes attackAmount, so the index runs from 1 to attackAmount - 1; 0
            // resets to idle.
            int attackIndex = Random.Range(1, attackAmount);
            an.SetInteger("IsAttacking", attackIndex);
            Invoke("resetAttackAnimation", attackInterval - 0.05f);
        }
    }

    void resetAttackAnimation()
    {
        an.SetInteger("IsAttacking", 0);
    }
}
