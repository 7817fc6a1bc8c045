/*
 * Base movement for units driven by a CharacterController. Each frame, Update reads target or
 * moveTarget, picks a horizontal direction, turns the object on its yaw axis, sets the IsWalking
 * animator flag and moves through the controller with a downward pull. Subclasses supply
 * OnAttackPossible, which Update calls when the target is within reach. Start or
 * StartNoWeaponChange must run first, since only they fetch the animator. enableDamage opens a
 * one-second window that AttackAllowed reports.
 */
using UnityEngine;

public abstract class AI : MonoBehaviour{
	[Header("Movement")]
	public float movementSpeed = 5f;
	public bool followPlayer = true; //only works with target, not moveTarget
	public float followDistance = 10f;
	public float attackDistance = 2f;
	public bool moveSlowlyTowardsFarTargets = true;
	public float minAttackDistance;
	public bool correctAngle = true;
	public bool lookAtTarget = true;

	[Header("Special")]
	public bool ignoreAnimations;
	public bool ignoreCharacterController = false;

	public const bool useGravity = true;
	public const bool prestartAttack = true;

	/// <summary>
	/// Set by enableDamage and cleared one second later by blockDamage; read through AttackAllowed.
	/// </summary>
	private bool damageAllowed = false;

	[Header("Controls")]
	[Tooltip("Use this for ranged Units")]
	public Unit target;
	/// <summary>
	/// Vector3.zero means no point: Update walks toward moveTarget only when it differs from zero,
	/// so a point exactly at the world origin cannot be a destination.
	/// </summary>
	public Vector3 moveTarget;

	[HideInInspector]
	public int attackAmount;
	[HideInInspector]
	public UnityEngine.CharacterController characterController;
	[HideInInspector]
	public Animator animator;
	[HideInInspector]
	public bool isMoving;
	[HideInInspector]
	public bool isOnPlatform;




	public bool AttackAllowed {
		get {
			return damageAllowed;
		}
	}

	/// <summary>
	/// Besides fetching components, re-enables every child Weapon and scales movementSpeed by
	/// armour substrings in the object name, then adds up to ±0.51 of random jitter. For example, 5
	/// on a HeavyArmored unit gives 3.5, then somewhere between 2.99 and 4.01.
	/// </summary>
	public void Start() {
		characterController = gameObject.GetComponent<UnityEngine.CharacterController> ();
		if (!ignoreAnimations) {
			animator = gameObject.GetComponent<Animator> ();
		}
		Weapon[] weapons = gameObject.GetComponentsInChildren<Weapon> ();
		for (int i = 0; i < weapons.Length; i++) {
			weapons [i].deactivated = false;
		}

		//Difference between light and auxiliary
		if (gameObject.name.Contains ("LightArmored")) {
			movementSpeed *= 0.9f;
		}
		if (gameObject.name.Contains ("MediumArmored")) {
			movementSpeed *= 0.85f;
		}
		if (gameObject.name.Contains ("HeavyArmored")) {
			movementSpeed *= 0.7f;
		}
		movementSpeed += Random.Range (-0.51f, 0.51f);

		CharacterJoint[] cjs = gameObject.GetComponentsInChildren<CharacterJoint>();
		foreach (CharacterJoint cj in cjs) {
			cj.enablePreprocessing = false;
		}
	}

	public void StartNoWeaponChange() {
		characterController = gameObject.GetComponent<UnityEngine.CharacterController> ();
		if (!ignoreAnimations) {
			animator = gameObject.GetComponent<Animator> ();
		}

		CharacterJoint[] cjs = gameObject.GetComponentsInChildren<CharacterJoint>();
		foreach (CharacterJoint cj in cjs) {
			cj.enablePreprocessing = false;
		}
	}

	public void moveToTarget(Unit target) {
		this.target = target;
		moveTarget = Vector3.zero;
	}

	/// <summary>
	/// Only clears target, so a non-zero moveTarget left from earlier is then walked toward at half
	/// speed when moveSlowlyTowardsFarTargets is set.
	/// </summary>
	public void stopMoving() {
		target = null;
	}

	public void moveToPoint(Vector3 point) {
		target = null;
		moveTarget = point;
	}

	public abstract void OnAttackPossible (); //Called when unit is in attack range of its target and can start the attack

	public void Update() {
		// Destroy takes effect only after the frame, so the rest of this Update still runs, with a
		// null controller and no movement.
		if (characterController == null && !ignoreCharacterController) {
			characterController = gameObject.GetComponent<UnityEngine.CharacterController> ();
			if (characterController == null) {
				if (gameObject.GetComponent<Unit> () != null) {
					Destroy (gameObject.GetComponent<Unit> ());
				}
				Destroy (this);
			}
		}

		Vector3 moveDir = new Vector3(0, 0, 0);
		float speed = movementSpeed;



		isMoving = false;

		if (target != null) {
			if (followPlayer) {
				bool attackTriggered = false;
				float dist = flatDistance (gameObject.transform.position, target.transform.position);
				if (dist <= attackDistance) {
					OnAttackPossible ();
					attackTriggered = true;
				} else {
					moveDir = target.transform.position - gameObject.transform.position;
				}



				// A 0.5 band past attackDistance also reports an attack chance while the unit
				// keeps walking. With attackDistance 2, a distance of 2.3 moves and calls
				// OnAttackPossible, while 2.6 only moves.
				if (!attackTriggered && dist < attackDistance + 0.5f) {
					OnAttackPossible ();
				}

				if (lookAtTarget) {
					Vector3 targetPos = target.transform.position;
					// The rotation is rebuilt from yaw alone below, and correctAngle adds 90
					// degrees to that yaw.
					targetPos.y = 0f;
					gameObject.transform.LookAt (targetPos);
					if (correctAngle) {
						gameObject.transform.rotation = Quaternion.Euler (0, gameObject.transform.rotation.eulerAngles.y + 90f, 0);
					} else {
						gameObject.transform.rotation = Quaternion.Euler (0, gameObject.transform.rotation.eulerAngles.y, 0);
					}
				}
			} else {
				// With followPlayer off the unit only turns toward its target and never walks.
				if (Vector3.Distance (gameObject.transform.position, target.transform.position) > 0.01f) {
					if (lookAtTarget) {
						Vector3 targetPos = target.transform.position;
						targetPos.y = 0f;
						gameObject.transform.LookAt (targetPos);
						if (correctAngle) {
							gameObject.transform.rotation = Quaternion.Euler (0, gameObject.transform.rotation.eulerAngles.y + 90f, 0);
						} else {
							gameObject.transform.rotation = Quaternion.Euler (0, gameObject.transform.rotation.eulerAngles.y, 0);
						}
					}
				}
			}
		} else {
			if (moveTarget != Vector3.zero && moveSlowlyTowardsFarTargets) {
				moveDir = moveTarget - gameObject.transform.position;
				if (lookAtTarget) {
					Vector3 targetPos = moveTarget;
					targetPos.y = 0f;
					gameObject.transform.LookAt (targetPos);
					if (correctAngle) {
						gameObject.transform.rotation = Quaternion.Euler (0, gameObject.transform.rotation.eulerAngles.y + 90f, 0);
					} else {
						gameObject.transform.rotation = Quaternion.Euler (0, gameObject.transform.rotation.eulerAngles.y, 0);
					}
				}
				// The half-speed check further down relies on exactly this value to add extra
				// downward pull.
				speed *= 0.5f;
			}
		}




		if (moveDir.x != 0 || moveDir.z != 0) {
			isMoving = true;
		}

		if (!ignoreAnimations) {
			if (moveDir.x == 0 && moveDir.z == 0) {
				animator.SetBool ("IsWalking", false);			
			} else {
				animator.SetBool ("IsWalking", true);			
			}
		}

		if (characterController != null) {
			// The vertical part is included before normalizing, so it takes a share of the step. A
			// horizontal (10,0,0) with y -9.81 normalizes to about (0.71,-0.70,0), which gives 71%
			// of speed forward; with no horizontal input the whole step goes down.
			moveDir.y = -9.81f;
			if (speed == movementSpeed * 0.5f) {
				moveDir.y -= 9.81f;
			}
			characterController.Move (moveDir.normalized * Time.deltaTime * speed);
			// A second, fixed gravity step of 9.81 units per second, independent of speed.
			characterController.Move (Vector3.down * 9.81f * Time.deltaTime);
		}
	}

	private float flatDistance(Vector3 a, Vector3 b) {
		a.y = 0;
		b.y = 0;
		return (b - a).magnitude;
	}

	/// <summary>
	/// Each call restarts the one-second timer, so repeated calls keep damage allowed until a
	/// second after the last one.
	/// </summary>
	protected void enableDamage() {
		damageAllowed = true;
		CancelInvoke ("blockDamage");
		Invoke ("blockDamage", 1f);
	}

	private void blockDamage() {
		damageAllowed = false;
	}

	public void SmoothLookAt(Vector3 pos)
	{
		// Turns on all axes, covering Time.deltaTime × 5 of the remaining rotation per frame.
		var rotation = Quaternion.LookRotation(pos  - gameObject.transform.position);
		gameObject.transform.rotation = Quaternion.Slerp(gameObject.transform.rotation, rotation, Time.deltaTime * 5);
	}
}
