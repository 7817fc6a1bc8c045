/*
 * Runs a multi-arrow launcher. It spawns a crew unit held on a seat transform, turns toward the AI
 * target, and fires a volley with one arrow per spawn point on a randomised interval, then
 * rebuilds the volley. reload makes frozen, kinematic arrows that sit on the launcher with their
 * child objects hidden; shoot releases one arrow, gives it a ballistic velocity toward a jittered
 * point and shows its children. Arrows leave at staggered times through delayed coroutines, and
 * shootFromPlayer fires the same volley at the player's aim point. While deactivated, the timer
 * still runs and the crew stays seated, but the launcher neither aims nor fires.
 */
using UnityEngine;
using System.Collections;

public class Hwacha_AI : AI
{
    [Header("Settings")]
    public float attackInterval;
    public float randomAttackInterval;
    [Tooltip("Lower is better")]
    public float precision = 2;

    public float rotateSpeed = 3f;
    public float reloadSpeed = 7.5f;
    public float shootInterval = 1;

    /// <summary>
    /// Gives flight time in seconds from distance: 20 units take 3.5 s, 100 take 7.5 s and 200 take
    /// 15 s, with values in between read from the curve.
    /// </summary>
    private AnimationCurve projectileFlyTime = new AnimationCurve(new Keyframe[] { new Keyframe(20, 3.5f), new Keyframe(100, 7.5f), new Keyframe(200, 15) });

    [Header("Other")]
    public Unit controlUnit;
    public GameObject unitTargetPos;
    public GameObject controlUnitPrefab;
    public GameObject[] arrowSpawnPos;

    [Header("Prefabs")]
    public GameObject arrowPrefab;

    /// <summary>
    /// Seconds until the next volley may fire; lastShootTimer keeps the length of the last interval
    /// that was set.
    /// </summary>
    public float shootTimer;
    public float lastShootTimer;
    /// <summary>
    /// One loaded arrow for each arrowSpawnPos entry; shoot empties a slot when its arrow leaves,
    /// and reload destroys any arrows still in their slots.
    /// </summary>
    private GameObject[] projectiles;
    [HideInInspector]
    public bool dontSpawnUnit = false;
    [HideInInspector]
    public bool deactivated;

    void Start()
    {
        // All arrows share this layer and it ignores itself, so arrows in one volley don't hit
        // each other.
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("HwachaProjectile_Collider"), LayerMask.NameToLayer("HwachaProjectile_Collider"));

        // The first volley comes after a tenth of a normal interval; for example, 10 ± 2 gives 0.8
        // to 1.2 s.
        shootTimer = attackInterval + Random.Range(-randomAttackInterval, randomAttackInterval);
        shootTimer *= 0.1f;
        lastShootTimer = shootTimer;
        // When dontSpawnUnit is set, no crew is created here and whatever controlUnit holds is
        // used.
        if (!dontSpawnUnit)
            controlUnit = Instantiate(controlUnitPrefab, unitTargetPos.transform.TransformPoint(Vector3.zero), unitTargetPos.transform.rotation).GetComponent<Unit>();

        reload();
        base.Start();
    }

    void Update()
    {
        // While deactivated, only the cooldown and the crew's seat position are updated.
        if (deactivated)
        {
            if (shootTimer > 0)
            {
                shootTimer -= Time.deltaTime;
            }

            if (controlUnit != null)
            {
                controlUnit.transform.position = unitTargetPos.transform.TransformPoint(Vector3.zero);
                controlUnit.transform.rotation = unitTargetPos.transform.rotation;
            }

            return;
        }

        // Once the crew is gone, the launcher's Unit component is removed and it stops aiming and
        // firing.
        if (controlUnit == null)
        {
            if (gameObject.GetComponent<Unit>() != null)
                Destroy(gameObject.GetComponent<Unit>());

            return;
        }

        controlUnit.transform.position = unitTargetPos.transform.TransformPoint(Vector3.zero);
        controlUnit.transform.rotation = unitTargetPos.transform.rotation;

        if (shootTimer > 0)
        {
            shootTimer -= Time.deltaTime;
        }
        else if (shootTimer <= 0 && target != null && Vector3.Distance(gameObject.transform.position, target.transform.position) > 5)
        {
            shootTimer = attackInterval + Random.Range(-randomAttackInterval, randomAttackInterval);
            lastShootTimer = shootTimer;

            // Each arrow waits its own random delay within shootInterval, and all of them aim at
            // the target position taken now.
            for (int i = 0; i < projectiles.Length; i++)
                StartCoroutine(delayedShootCall(Random.Range(0, shootInterval), i, target.transform.position));
            Invoke("reload", shootTimer / 2); // small delay on reloading, visual reload is half way every time
        }

        if (target != null)
        {
            Quaternion targetrot = Quaternion.LookRotation(target.transform.position - gameObject.transform.position);

            gameObject.transform.rotation = Quaternion.Lerp(gameObject.transform.rotation, targetrot, Time.deltaTime * rotateSpeed);
            // Only the yaw is kept, so the launcher turns flat and never tilts toward higher or
            // lower targets.
            gameObject.transform.rotation = Quaternion.Euler(0, gameObject.transform.rotation.eulerAngles.y, 0);
        }
    }

    /// <summary>
    /// Destroys any unfired arrows, then makes a new set; the arrays match arrowSpawnPos by index.
    /// </summary>
    void reload()
    {
        if (projectiles != null)
            for (int i = 0; i < projectiles.Length; i++)
            {
                if (projectiles[i] != null)
                    Destroy(projectiles[i]);
            }

        projectiles = new GameObject[arrowSpawnPos.Length];
        for (int i = 0; i < arrowSpawnPos.Length; i++)
        {
            projectiles[i] = Instantiate(arrowPrefab);
            projectiles[i].layer = LayerMask.NameToLayer("HwachaProjectile_Collider");
            // Frozen, kinematic and without gravity, the arrow stays on the launcher as decoration
            // until it is fired.
            projectiles[i].GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
            projectiles[i].GetComponent<Rigidbody>().isKinematic = true;
            projectiles[i].GetComponent<Rigidbody>().useGravity = false;
            // The loaded arrow ignores the collider on the launcher's first child.
            Physics.IgnoreCollision(projectiles[i].GetComponent<Collider>(), gameObject.transform.GetChild(0).GetComponent<Collider>());
            projectiles[i].transform.GetComponent<Projectile>().deactivated = true;
            // Parenting to the spawn point's parent, with the spawn point's local position, makes
            // the arrow move with the launcher.
            projectiles[i].transform.SetParent(arrowSpawnPos[i].transform.parent);
            projectiles[i].transform.localPosition = arrowSpawnPos[i].transform.localPosition;
            projectiles[i].transform.localRotation = Quaternion.Euler(0, 0, 0);

            // Hides every child except the root object until the arrow is fired.
            foreach (Transform t in projectiles[i].GetComponentsInChildren<Transform>())
            {
                if (projectiles[i] != t.gameObject)
                    t.gameObject.SetActive(false);
            }
        }
    }

    void shoot(int projectileIndex, Vector3 targetPos)
    {
        // Frees the arrow's physics and detaches it before it gets its velocity.
        projectiles[projectileIndex].GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
        projectiles[projectileIndex].GetComponent<Rigidbody>().isKinematic = false;
        projectiles[projectileIndex].GetComponent<Rigidbody>().useGravity = true;
        projectiles[projectileIndex].transform.GetComponent<Projectile>().deactivated = false;
        projectiles[projectileIndex].transform.GetComponent<Projectile>().stopParticleSystem = true;
        projectiles[projectileIndex].transform.GetComponent<Projectile>().fastDestroy = true;
        projectiles[projectileIndex].transform.SetParent(null);

        // Moves the aim point by up to ±precision on each axis; precision 2 puts it somewhere
        // inside a 4-unit cube around the target.
        targetPos = modifyAccuracy(targetPos);
        // Flight time comes from the distance to the jittered point, using the curve above.
        float flytime = projectileFlyTime.Evaluate(Vector3.Distance(projectiles[projectileIndex].transform.position, targetPos));
        projectiles[projectileIndex].GetComponent<Rigidbody>().velocity = Math3D.trajectoryVelocity(projectiles[projectileIndex].transform.position, targetPos, flytime);

        // includeInactive is needed because reload switched these children off.
        foreach (Transform t in projectiles[projectileIndex].GetComponentsInChildren<Transform>(true))
        {
            if (projectiles[projectileIndex] != t.gameObject)
                t.gameObject.SetActive(true);
        }

        // Emptying the slot keeps reload from destroying an arrow that is in flight.
        projectiles[projectileIndex] = null;

        SoundEffectController.playSoundEffect(SoundEffectController.EffectType.Hwacha_Shot, gameObject.transform.position, 1f);
    }

    public void shootFromPlayer()
    {
        // Uses the same cooldown as the AI volleys.
        if (shootTimer > 0) return;
        // Aims at the targetPoint of the CharacterMovementController found in the scene.
        Vector3 targetpos = FindObjectOfType<CharacterMovementController>().targetPoint.transform.position;

        shootTimer = attackInterval + Random.Range(-randomAttackInterval, randomAttackInterval);
        lastShootTimer = shootTimer;

        for (int i = 0; i < projectiles.Length; i++)
            StartCoroutine(delayedShootCall(Random.Range(0, shootInterval), i, targetpos));
        Invoke("reload", shootTimer / 2); // small delay on reloading, visual reload is half way every time
    }

    Vector3 modifyAccuracy(Vector3 source)
    {
        return new Vector3(source.x + Random.Range(-precision, precision), source.y + Random.Range(-precision, precision), source.z + Random.Range(-precision, precision));
    }

    IEnumerator delayedShootCall(float time, int index, Vector3 targetPos)
    {
        yield return new WaitForSeconds(time);
        shoot(index, targetPos);
    }

    /// <summary>
    /// Does nothing here; this launcher fires from Update instead.
    /// </summary>
    public override void OnAttackPossible()
    {
    }
}
