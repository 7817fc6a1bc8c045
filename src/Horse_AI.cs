/*
 * Runs a mounted unit. Start spawns the rider unless one is set, links it through Rider_AI.horse
 * and forwards the horse's complete-ragdoll event to it. Update keeps the rider on its seat and
 * charges the target until within attackDistance. It then calls attack whenever the cooldown has
 * run out, or, with no target, moves at half speed toward moveTarget. attack sets the rider
 * animator's IsAttacking and schedules resetRiderAnimation to clear it.
 */
using UnityEngine;


public class Horse_AI : AI {

	[Header("Custom")]
	public GameObject riderPrefab;
	public GameObject riderSpawnPos;
	public Vector3 riderRotation;

	[HideInInspector] public GameObject rider;

	/// <summary>
	/// Yaw offset in degrees, added after facing the target. It grows toward targetAttackAngle
	/// inside rotationStartDistance and shrinks toward 0 outside, at rotationSpeed per second; for
	/// example, going from 0 to 45 takes 1.5 s. Steps are not clamped, so it can pass 45 or drop
	/// below 0 by one frame's step.
	/// </summary>
	float currentAttackAngle;

	float attackTimer;
	float rotationSpeed = 30f;
	float targetAttackAngle = 45f;
	float rotationStartDistance = 7.5f;
	float attackCooldown = 0.5f;


	// Use this for initialization
	void Start () {
		if (rider == null) {
			rider = Instantiate (riderPrefab, riderSpawnPos.transform.TransformPoint (Vector3.zero), Quaternion.Euler (riderRotation));
		}

		rider.GetComponent<Rider_AI> ().horse = gameObject.GetComponent<Unit>();

		gameObject.GetComponent<CharacterBodyParts> ().onCreateCompleteRagdoll.AddListener (() => { 
			if(rider != null){
				rider.GetComponent<CharacterBodyParts> ().createCompleteRagdoll(); 
			}
		});

		base.Start ();
	}

	// Update is called once per frame
	public void Update () {

		// With no CharacterController, the Unit and this component are removed. Destruction is
		// deferred, and the null check before Move skips movement this frame.
		if (characterController == null && !ignoreCharacterController) {
			characterController = gameObject.GetComponent<CharacterController> ();

			if (characterController == null) {
				if (gameObject.GetComponent<Unit> () != null) {
					Destroy (gameObject.GetComponent<Unit> ());
				}
				Destroy (this);
			}
		}

		if (attackTimer > 0f) {
			attackTimer -= Time.deltaTime;
		}

		if (rider != null) {
			rider.transform.position = riderSpawnPos.transform.position;
			rider.transform.rotation = Quaternion.Euler (gameObject.transform.rotation.eulerAngles + riderRotation);
		}

		Vector3 moveDirection = Vector3.zero;
		float movementSpeedMultiplier = movementSpeed;

		if (target != null) {
			// Inside attackDistance the horse stops and attacks once attackTimer is at or below 0;
			// attack restarts the timer at attackCooldown.
			if (Vector3.Distance (gameObject.transform.position, target.transform.position) > attackDistance) {
				moveDirection = target.transform.position - gameObject.transform.position;
			} else {
				if (attackTimer <= 0f) {
					attack ();
				}
			}

			if (Vector3.Distance (gameObject.transform.position, target.transform.position) > rotationStartDistance) {
				if (currentAttackAngle > 0) {
					currentAttackAngle -= Time.deltaTime * rotationSpeed;
				}

				// Target height is set to 0 before LookAt. The Euler rebuild below keeps only yaw,
				// adding the attack offset and, with correctAngle, 90 degrees.
				Vector3 tempPos = target.transform.position;
				tempPos.y = 0;

				gameObject.transform.LookAt (tempPos);

				if (correctAngle) {
					gameObject.transform.rotation = Quaternion.Euler (0f, gameObject.transform.rotation.eulerAngles.y + 90f + currentAttackAngle, 0f);
				} else {
					gameObject.transform.rotation = Quaternion.Euler (0f, gameObject.transform.rotation.eulerAngles.y + currentAttackAngle, 0f);
				}
			} else {
				Vector3 tempPos = target.transform.position;
				tempPos.y = 0;

				if (currentAttackAngle < targetAttackAngle) {
					currentAttackAngle += Time.deltaTime * rotationSpeed;
				}

				gameObject.transform.LookAt (tempPos);

				if(correctAngle){
					gameObject.transform.rotation = Quaternion.Euler(0f, gameObject.transform.rotation.eulerAngles.y + 90f + currentAttackAngle, 0f);
				} else {
					gameObject.transform.rotation = Quaternion.Euler(0f, gameObject.transform.rotation.eulerAngles.y + currentAttackAngle, 0f);
				}
			}




		} else if (moveTarget != Vector3.zero && moveSlowlyTowardsFarTargets){
			moveDirection = moveTarget - gameObject.transform.position;

			if(lookAtTarget){
				Vector3 tempPos = moveTarget;
				tempPos.y = 0;
				gameObject.transform.LookAt (tempPos);

				if (correctAngle) {
					gameObject.transform.rotation = Quaternion.Euler (0f, gameObject.transform.rotation.eulerAngles.y + 90f, 0f);
				} else {
					gameObject.transform.rotation = Quaternion.Euler (0f, gameObject.transform.rotation.eulerAngles.y, 0f);
				}
			}

			// Travel toward moveTarget uses half of movementSpeed.
			movementSpeedMultiplier *= 0.5f;
		}

		// Only the horizontal direction is normalized; the second Move below pulls down.
		moveDirection.y = 0f;


		if (characterController != null) {
			characterController.Move (moveDirection.normalized * Time.deltaTime * movementSpeedMultiplier);
			characterController.Move ( new Vector3 (0f, -9.81f, 0f) * Time.deltaTime);
		}

		//Animations
		if(!ignoreAnimations){
			if(moveDirection.x == 0f && moveDirection.z == 0f){
				animator.SetBool ("IsWalking", false);
				if (rider != null) {
					rider.GetComponent<Animator> ().SetBool ("IsWalking", false);
				}
			} else {
				animator.SetBool ("IsWalking", true);
				if (rider != null) {
					rider.GetComponent<Animator> ().SetBool ("IsWalking", true);
				}
			}
		}
	}

	void attack(){
		attackTimer = attackCooldown;

		// The cooldown restarts even without a rider.
		if (rider == null) { return; }

		// IsAttacking is cleared after half the cooldown, 0.25 s.
		Invoke ("resetRiderAnimation", attackCooldown * 0.5f);

		if (target.GetComponent<AI> () != null) {
			// This is an exact type match, so subclasses of Horse_AI take the else branch. A
			// mounted horse target gets index 2 or 3, since the int Range excludes 4. Anything
			// else with an AI or a CharacterMovementController gets 1.
			if (target.GetComponent<AI> ().GetType () == typeof(Horse_AI)) {
				if (target.GetComponent<Horse_AI> ().rider != null) {
					int attackIndex = UnityEngine.Random.Range (2, 4);
					rider.GetComponent<Animator> ().SetInteger ("IsAttacking", attackIndex);
				} else {
					rider.GetComponent<Animator> ().SetInteger ("IsAttacking", 1);
				}
			} else {
				rider.GetComponent<Animator> ().SetInteger ("IsAttacking", 1);
			}
		} else if (target.GetComponent<CharacterMovementController> () != null) {
			rider.GetComponent<Animator> ().SetInteger ("IsAttacking", 1);
		}
	}

	void resetRiderAnimation(){
		if (rider != null) {
			rider.GetComponent<Animator> ().SetInteger ("IsAttacking", 0);
		}
	}

	public override void OnAttackPossible ()
	{

	}
}
