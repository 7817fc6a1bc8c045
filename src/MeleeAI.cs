/*
 * Melee fighter: when the base AI reports that an attack is possible and the randomised cooldown
 * has ended, it plays a random attack animation. It clears the animation 0.05 s before
 * attackInterval ends and calls enableDamage after 0.1 s.
 */
using UnityEngine;

public class MeleeAI : AI
{
    [Header("Attack")]
    public float attackInterval = 0.3f;

    public float randomIntervalVariation;
    private float attackTimer;
    private GameObject player;
    private Animator an;

    void Start()
    {
        player = GameObject.Find("Character");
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
            // Random.Range with ints excludes the upper bound, so the index runs from 1 to
            // attackAmount - 1; 0 means not attacking.
            int attackIndex = Random.Range(1, attackAmount);
            an.SetInteger("IsAttacking", attackIndex);
            Invoke("resetAttackAnimation", attackInterval - 0.05f);
            Invoke("enableDamage", 0.1f);
        }
    }

    void resetAttackAnimation()
    {
        an.SetInteger("IsAttacking", 0);
    }
}
