/*
 * Siege unit with a swinging arm: the arm lerps back to defaultMechanicRotation to load a random
 * stone, and lerps forward to shootMechanicRotation to release it once the interval timer expires.
 * While active, Update keeps a spawned crew unit seated and turns the body toward target or
 * moveTarget. It then runs AI.Update for movement and drives the crew's walking animation and the
 * wheel axes from isMoving. When deactivated it reloads, seats the crew, spins the axes from the
 * crew's CharacterMovementController and applies gravity itself, leaving firing to
 * shootFromPlayer's coroutine. Losing the crew strips the Unit component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Catapult_AI : AI {
    [Header("Settings")]
    public float attackInterval;
    public float randomAttackInterval;
    [Tooltip("Lower is better")]
    public float precision;
    public float rotateSpeed = 3f;
    public float mechanicRoationSpeed = 15f;
    public float minRotationDistance = 5f;
    public float reloadSpeed;
    /// <summary>
    /// Maps the distance to a flight time: 20 → 1 s, 100 → 3.5 s, 200 → 7.5 s.
    /// </summary>
    private AnimationCurve projectileFlyTime = new AnimationCurve(
                                                   new Keyframe(20, 1f),
                                                   new Keyframe(100, 3.5f),
                                                   new Keyframe(200, 7.5f)
                                               );

    [Header("Visuals")]
    public float defaultMechanicRotation;
    public float shootMechanicRotation;

	[Header("Other")]
	public GameObject catapultMechanics;
	public Unit controlUnit;
	public GameObject unitTargetPos;
	public GameObject controlUnitPrefab;
	public GameObject stonePosition;

	[Header("Prefabs")]
	public GameObject[] stonePrefabs;

	[Header("Axis")]
	public GameObject axis1;
	public GameObject axis2;


	/// <summary>
	/// True while a frozen stone sits on the arm. It is set by the reload swing and cleared by
	/// shoot, and it gates both firing paths.
	/// </summary>
	private bool loaded = false;
	public float shootTimer = 0;
	/// <summary>
	/// Holds the full interval drawn at the last shot while shootTimer counts down from it.
	/// </summary>
	public float lastShootTimer = 0;
	


	private GameObject projectile;
	[HideInInspector]
	public bool dontSpawnUnit = false;
	[HideInInspector]
	public bool deactivated = false;


    // Use this for initialization
    void Start() {
        shootTimer = attackInterval + Random.Range(-randomAttackInterval, randomAttackInterval);
		lastShootTimer = shootTimer;
		if (!dontSpawnUnit) {
			controlUnit = Instantiate (controlUnitPrefab, unitTargetPos.transform.TransformPoint (Vector3.zero), unitTargetPos.transform.rotation).GetComponent<Unit> ();
        }
		if (gameObject.GetComponent<UnityEngine.CharacterController> () != null) {
			gameObject.GetComponent<UnityEngine.CharacterController> ().Move (new Vector3 (0.01f, 0, 0.01f));
		}
		base.Start ();
    }
    // Update is called once per frame
    void Update() {
		if (deactivated) {
			if (shootTimer > 0) {
				shootTimer -= Time.deltaTime;
			}
			//reload
			if (!loaded) {
				// Reload swing: each frame the arm covers Time.deltaTime × reloadSpeed of the
				// remaining rotation, and within 0.5 degrees it snaps into place, marks loaded and
				// spawns a random stone frozen on the arm. With reloadSpeed 0 the arm never moves,
				// so loading happens only if it already sits in place.
				Vector3 angle = catapultMechanics.transform.localRotation.eulerAngles;
				angle.x = defaultMechanicRotation;
				Quaternion targetRot = Quaternion.Euler (angle);
				catapultMechanics.transform.localRotation = Quaternion.Lerp (catapultMechanics.transform.localRotation, targetRot, Time.deltaTime * reloadSpeed);
				if (Quaternion.Angle (catapultMechanics.transform.localRotation, targetRot) < 0.5f) {
					loaded = true;
					catapultMechanics.transform.localRotation = targetRot;
					GameObject stone = Instantiate (stonePrefabs [Random.Range (0, stonePrefabs.Length)]);
					stone.layer = LayerMask.NameToLayer ("CatapultProjectile_Collider");
					stone.transform.SetParent (catapultMechanics.transform);
					stone.transform.localPosition = stonePosition.transform.localPosition;
					stone.GetComponent<Rigidbody> ().constraints = RigidbodyConstraints.FreezeAll;
					projectile = stone;
				}
			}
			if (controlUnit != null) {
				controlUnit.transform.position = unitTargetPos.transform.TransformPoint(Vector3.zero);
				controlUnit.transform.rotation = unitTargetPos.transform.rotation;
				// Only with a CharacterMovementController on the crew: the crew gets -25 degrees
				// of yaw from the seat, and the wheel axes spin at movementSpeed × 35 degrees per
				// second while that controller reports movement.
				if (controlUnit.GetComponent<CharacterMovementController> () != null) {
					controlUnit.transform.Rotate (0, -25f, 0);
					if (controlUnit.GetComponent<CharacterMovementController> ().isMoving) {
						axis1.transform.Rotate (Vector3.right * Time.deltaTime * movementSpeed * 35f);
						axis2.transform.Rotate (Vector3.right * Time.deltaTime * movementSpeed * 35f);
					}
				}
			}
			// base.Update does not run in this mode, so gravity is applied here;
			// characterController must have been found by Start.
			characterController.Move (Vector3.down * 9.81f * Time.deltaTime);
		} else {
			if (controlUnit == null) {
				if (gameObject.GetComponent<Unit> () != null) {
					Destroy (gameObject.GetComponent<Unit> ());
				}
				return;
			}

			controlUnit.transform.position = unitTargetPos.transform.TransformPoint(Vector3.zero);
			controlUnit.transform.rotation = unitTargetPos.transform.rotation;
			if (shootTimer > 0) {
				shootTimer -= Time.deltaTime;
			} else {
				// Lerp removes Time.deltaTime × mechanicRoationSpeed of the remaining rotation per
				// frame, which is roughly a quarter at 60 fps with 15. A 60-degree gap therefore
				// falls below the 1-degree release threshold in about 15 frames.
				if (shootTimer <= 0 && loaded && target != null) {
					Vector3 angle = catapultMechanics.transform.localRotation.eulerAngles;
					angle.x = shootMechanicRotation;
					Quaternion targetRot = Quaternion.Euler (angle);
					catapultMechanics.transform.localRotation = Quaternion.Lerp (catapultMechanics.transform.localRotation, targetRot, Time.deltaTime * mechanicRoationSpeed);
					if (Quaternion.Angle (catapultMechanics.transform.localRotation, targetRot) < 1f) {
						shoot ();
					}
				}
			}
		
			// Runs after the firing check, so the frame that shoots already starts swinging back
			// to load the next stone.
			if (!loaded) {
				Vector3 angle = catapultMechanics.transform.localRotation.eulerAngles;
				angle.x = defaultMechanicRotation;
				Quaternion targetRot = Quaternion.Euler (angle);
				catapultMechanics.transform.localRotation = Quaternion.Lerp (catapultMechanics.transform.localRotation, targetRot, Time.deltaTime * reloadSpeed);
				if (Quaternion.Angle (catapultMechanics.transform.localRotation, targetRot) < 0.5f) {
					loaded = true;
					catapultMechanics.transform.localRotation = targetRot;
					GameObject stone = Instantiate (stonePrefabs [Random.Range (0, stonePrefabs.Length)]);
					stone.layer = LayerMask.NameToLayer ("CatapultProjectile_Collider");
					stone.transform.SetParent (catapultMechanics.transform);
					stone.transform.localPosition = stonePosition.transform.localPosition;
					stone.GetComponent<Rigidbody> ().constraints = RigidbodyConstraints.FreezeAll;
					projectile = stone;
				}
			}
			// Turns only beyond minRotationDistance, and the Lerp result is flattened to yaw so
			// the body never tilts.
			if (target != null) {
				if (Vector3.Distance(gameObject.transform.position, target.transform.position) > minRotationDistance) {
					var rotation = Quaternion.LookRotation (target.transform.position - gameObject.transform.position);
					gameObject.transform.rotation = Quaternion.Lerp (gameObject.transform.rotation, rotation, Time.deltaTime * rotateSpeed);
					gameObject.transform.rotation = Quaternion.Euler (0, gameObject.transform.rotation.eulerAngles.y, 0);
				}
			} else {
				if (moveTarget != Vector3.zero) {
					var rotation = Quaternion.LookRotation (moveTarget - gameObject.transform.position);
					gameObject.transform.rotation = Quaternion.Lerp (gameObject.transform.rotation, rotation, Time.deltaTime * rotateSpeed);
					gameObject.transform.rotation = Quaternion.Euler (0, gameObject.transform.rotation.eulerAngles.y, 0);
				}
			}
			// Runs after the smoothed turn, so with lookAtTarget on, its snap to the target
			// replaces that turn. The isMoving read below comes from this call.
			base.Update();
			if (controlUnit != null) {
				if (isMoving) {
					controlUnit.GetComponent<Animator> ().SetBool ("IsWalking", true);
					axis1.transform.Rotate (Vector3.right * Time.deltaTime * movementSpeed * 25f);
					axis2.transform.Rotate (Vector3.right * Time.deltaTime * movementSpeed * 25f);
				} else {
					controlUnit.GetComponent<Animator> ().SetBool ("IsWalking", false);
				}
			}
		}
	}

	/// <summary>
	/// Passing any argument aims at the targetPoint of a CharacterMovementController found in the
	/// scene instead of at target. projectile must be loaded.
	/// </summary>
	private void shoot(params bool[] noTarget) {
		shootTimer = attackInterval + Random.Range (-randomAttackInterval, randomAttackInterval);
		lastShootTimer = shootTimer;
		loaded = false;
		Physics.IgnoreCollision(projectile.GetComponent<Collider> (), catapultMechanics.GetComponent<Collider> ());
		projectile.transform.SetParent (null);
		projectile.GetComponent<Rigidbody> ().constraints = RigidbodyConstraints.None;
		Vector3 shootTarget;
		if (noTarget == null || noTarget.Length == 0) {
			shootTarget = target.transform.position;
		} else {
			shootTarget = FindObjectOfType<CharacterMovementController> ().targetPoint.transform.position;
		}
        // Adds 1.5 units plus up to ±0.5 of random height, so stones scatter vertically.
        shootTarget.y += 1.5f + Random.Range(-0.5f, 0.5f);
        projectile.GetComponent<Rigidbody>().velocity = Math3D.trajectoryVelocity(projectile.transform.position, shootTarget, projectileFlyTime.Evaluate(Vector3.Distance(projectile.transform.position, shootTarget)));
        projectile.GetComponent<CatapultProjectile> ().deactivated = false;
		projectile = null;
		SoundEffectController.playSoundEffect (SoundEffectController.EffectType.Catapult_Shot,gameObject.transform.position);
	}

	/// <summary>
	/// Only fires when the interval has elapsed. Repeated calls before the shot can start several
	/// coroutines; a swing stops once no stone is loaded, so only one of them fires it.
	/// </summary>
	public void shootFromPlayer(){
		if (shootTimer <= 0) {
			StartCoroutine (prepareShoot ());
		}
	}

	private IEnumerator prepareShoot(){
		// Each frame while loaded, the arm moves toward the release angle; shoot clears loaded,
		// and a coroutine started with nothing loaded ends at once.
		while (loaded) {
			Vector3 angle = catapultMechanics.transform.localRotation.eulerAngles;
			angle.x = shootMechanicRotation;
			Quaternion targetRot = Quaternion.Euler (angle);
			catapultMechanics.transform.localRotation = Quaternion.Lerp (catapultMechanics.transform.localRotation, targetRot, Time.deltaTime * mechanicRoationSpeed);
			if (Quaternion.Angle (catapultMechanics.transform.localRotation, targetRot) < 1f) {
				shoot (true);
				break;
			}
			yield return null;
		}
	}

	public override void OnAttackPossible(){
	}
}
