/*
 * Mortar that spawns a crew unit and keeps it on a seat transform. Every randomised interval it
 * fires a projectile on a ballistic arc at a point 1.5 units above the target, if the target is
 * more than 5 units away. When the crew is gone, the mortar removes this script and its own Unit
 * component.
 */
using UnityEngine;

public class Mortar_AI : AI
{
    [Header("Settings")]
    public float attackInterval;
    public float randomAttackInterval;
    [Tooltip("Lower is better")]
    public float precision;

    /// <summary>
    /// Gives flight time in seconds from distance: 20 units take 2 s, 100 take 8 s and 200 take 16
    /// s.
    /// </summary>
    private AnimationCurve projectileFlyTime = new AnimationCurve(new Keyframe[] { new Keyframe(20, 2), new Keyframe(100, 8), new Keyframe(200, 16) });

    [Header("Other")]
    public Unit controlUnit;
    public GameObject unitTargetPos;
    public GameObject controlUnitPrefab;
    public GameObject bulletSpawnPos;

    [Header("Prefabs")]
    public GameObject projectilePrefab;

    private float shootTimer;

    void Start()
    {
        // The first shot waits a full randomised interval.
        shootTimer = attackInterval + Random.Range(-randomAttackInterval, randomAttackInterval);
        controlUnit = Instantiate(controlUnitPrefab, unitTargetPos.transform.TransformPoint(Vector3.zero), unitTargetPos.transform.rotation).GetComponent<Unit>();

        base.Start();
    }

    public void Update()
    {
        if (controlUnit == null)
        {
            // Destroy takes effect after this frame's updates, so the rest of Update still runs
            // this frame.
            Destroy(this);
            Destroy(gameObject.GetComponent<Unit>());
        }

        else
        {
            controlUnit.transform.position = unitTargetPos.transform.TransformPoint(Vector3.zero);
            controlUnit.transform.rotation = unitTargetPos.transform.rotation;
        }

        if (shootTimer > 0)
        {
            shootTimer -= Time.deltaTime;
        }
        else if (shootTimer <= 0 && target != null && Vector3.Distance(gameObject.transform.position, target.transform.position) > 5)
        {
            shootTimer = attackInterval + Random.Range(-randomAttackInterval, randomAttackInterval);
            shoot();
        }
    }

    void shoot()
    {
        GameObject projectile = Instantiate(projectilePrefab); //create the projectile at the shot position
        projectile.transform.position = bulletSpawnPos.transform.TransformPoint(Vector3.zero);
        // The projectile ignores the mortar's own collider when it launches.
        Physics.IgnoreCollision(projectile.GetComponent<Collider>(), gameObject.GetComponent<Collider>());
        projectile.transform.SetParent(null);
        projectile.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;

        Vector3 targetPos = target.transform.position;
        targetPos.y += 1.5f;
        // Velocity is set so the projectile reaches the raised target point in the curve's flight
        // time for that distance.
        projectile.GetComponent<Rigidbody>().velocity = Math3D.trajectoryVelocity(projectile.transform.position, targetPos, projectileFlyTime.Evaluate(Vector3.Distance(projectile.transform.position, targetPos)));

        projectile.GetComponent<CatapultProjectile>().deactivated = false;

        SoundEffectController.playSoundEffect(SoundEffectController.EffectType.Crossbow, gameObject.transform.position, 1f);
    }

    public override void OnAttackPossible()
    {
    }

}
