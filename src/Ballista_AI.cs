/*
 * Stationary siege unit that keeps a spawned crew unit pinned to a seat transform, turns its
 * mechanics toward the target, and fires the loaded arrow when the interval timer has run out and
 * the target is farther than 5 units. reload spawns a frozen arrow parented to the mechanics.
 * shoot releases it on a velocity from Math3D.trajectoryVelocity and clears projectile, and the
 * next reload is scheduled halfway through the new interval. Losing the crew strips the Unit
 * component. When deactivated, it only ticks the timer and keeps the crew seated.
 */
using UnityEngine;

public class Ballista_AI : AI {
    [Header("Settings")]
    public float attackInterval;
    public float randomAttackInterval;
    [Tooltip("Lower is better")]
    public float precision;
    public float rotateSpeed = 3f;
    public float reloadSpeed = 7.5f;
    /// <summary>
    /// Maps the distance in units to a flight time in seconds: 20 → 0.3, 100 → 1, 200 → 2.
    /// </summary>
    private AnimationCurve projectileFlyTime = new AnimationCurve(
                                                   new Keyframe(20, 0.3f),
                                                   new Keyframe(100, 1f),
                                                   new Keyframe(200, 2f)
                                               );

	[Header("Other")]
	public GameObject ballistaMechanics;
	public Unit controlUnit;
	public GameObject unitTargetPos;
	public GameObject controlUnitPrefab;
	public GameObject arrowSpawnPos;
	public GameObject alternateTarget;

	[Header("Prefabs")]
	public GameObject arrowPrefab;
	

	public float shootTimer = 0;



	private GameObject projectile;
	[HideInInspector]
	public bool dontSpawnUnit = false;
	[HideInInspector]
	public bool deactivated = false;

    // Use this for initialization
    void Start() {
        shootTimer = attackInterval + Random.Range(-randomAttackInterval, randomAttackInterval);
        if (!dontSpawnUnit) {
            controlUnit = Instantiate(controlUnitPrefab, unitTargetPos.transform.TransformPoint(Vector3.zero), unitTargetPos.transform.rotation).GetComponent<Unit>();
        }
        reload();
		base.Start ();
    }
	/// <summary>
	/// base.Update is never called here, so the AI movement step does not run from this method.
	/// </summary>
	public void Update(){
		if (deactivated) {
			if (shootTimer > 0) {
				shootTimer -= Time.deltaTime;
			}
			if (controlUnit != null) {
				controlUnit.transform.position = unitTargetPos.transform.TransformPoint(Vector3.zero);
				controlUnit.transform.rotation = unitTargetPos.transform.rotation;
			}
		} else {
			if (controlUnit == null) {
				if (gameObject.GetComponent<Unit> () != null) {
					Destroy (gameObject.GetComponent<Unit> ());
				}
				// Without its crew nothing else runs for the frame.
				return;
			}

			controlUnit.transform.position = unitTargetPos.transform.TransformPoint(Vector3.zero);
			controlUnit.transform.rotation = unitTargetPos.transform.rotation;
			if (shootTimer > 0) {
				shootTimer -= Time.deltaTime;
			} else {
				// projectile is null between a shot and the next reload, which limits each reload
				// to one arrow. If the target is 5 units or closer the timer stays expired and the
				// shot waits.
				if (shootTimer <= 0 && target != null && projectile != null) {
					if (Vector3.Distance (gameObject.transform.position, target.transform.position) > 5f) {
						shoot ();
						// shoot has just drawn a fresh shootTimer, so the next arrow appears
						// halfway through it; for example, a drawn 4 s interval reloads after 2 s.
						Invoke ("reload", shootTimer * 0.5f);
					}
				}
			}
			if (target != null) {
				if (Vector3.Distance (gameObject.transform.position, target.transform.position) > 5f) {
					Vector3 relativePos = target.transform.position - ballistaMechanics.transform.position;
					if (relativePos.magnitude != 0) {
						// Aims along the negated direction, blending Time.deltaTime × rotateSpeed
						// × 15 of the yaw gap each frame, while x stays fixed at 270.
						float angle = Mathf.LerpAngle (ballistaMechanics.transform.localRotation.eulerAngles.y, Quaternion.LookRotation (-relativePos.normalized).eulerAngles.y, Time.deltaTime * (rotateSpeed * 15f));
						ballistaMechanics.transform.localRotation = Quaternion.Euler (270, angle, 0);
					}
				}
			}
		}
	}

	public void reload() {
		GameObject arrow = Instantiate (arrowPrefab);
		arrow.layer = LayerMask.NameToLayer ("CatapultProjectile_Collider");
		arrow.transform.SetParent (ballistaMechanics.transform);
	    // The spawn object's local position is copied as the arrow's position under the mechanics.
	    arrow.transform.localPosition = arrowSpawnPos.transform.localPosition;
		arrow.transform.localRotation = Quaternion.Euler (0, 0, 0);
		arrow.GetComponent<Rigidbody> ().constraints = RigidbodyConstraints.FreezeAll;
		arrow.GetComponent<CatapultProjectile> ().deactivated = true;
		projectile = arrow;
	}

	/// <summary>
	/// Any argument, true or false, switches the aim to alternateTarget. With none it aims at
	/// target, which must then be set, and projectile must be loaded either way.
	/// </summary>
	public void shoot(params bool[] noTarget) {
		shootTimer = attackInterval + Random.Range (-randomAttackInterval, randomAttackInterval);
		Physics.IgnoreCollision(projectile.GetComponent<Collider> (), ballistaMechanics.GetComponent<Collider> ());
		projectile.transform.SetParent (null);
        projectile.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
        Vector3 shootTarget;
		if (noTarget == null || noTarget.Length == 0) {
            shootTarget = target.transform.position;
		} else {
			shootTarget = alternateTarget.transform.TransformPoint (Vector3.zero);
        }
        // Aims 1.5 units above the chosen point.
        shootTarget.y += 1.5f;
        projectile.GetComponent<Rigidbody>().velocity = Math3D.trajectoryVelocity(projectile.transform.position, shootTarget, projectileFlyTime.Evaluate(Vector3.Distance(projectile.transform.position, shootTarget)));
        projectile.GetComponent<CatapultProjectile> ().deactivated = false;
		projectile = null;
		SoundEffectController.playSoundEffect (SoundEffectController.EffectType.Crossbow,gameObject.transform.position);
	}

	public override void OnAttackPossible(){
	}
}
