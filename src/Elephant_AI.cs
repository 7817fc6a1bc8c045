/*
 * Runs an elephant unit that carries a rider. Start spawns the rider unless one is already set;
 * spear throwers also get a deactivated spear in each spear slot. Start then links the rider back
 * through ElephantRider_AI.elephant and forwards the elephant's complete-ragdoll event to it.
 * Update keeps the rider on its seat and walks toward the target until within attackDistance, or
 * else toward moveTarget. It moves through the CharacterController with gravity and drives
 * IsWalking on both animators. CollisionOccured, called by ElephantBodyPart, applies trample
 * damage only while walking.
 */
using UnityEngine;

public class Elephant_AI : AI {

	[Header("Custom")]
	public GameObject riderPrefab;
	public GameObject riderSpawnPos;
	public Vector3 riderRotation;

	[Header("SpearThrower")]
	public bool isSpearThrower;
	public GameObject[] spearPositions;
	public GameObject spearPrefab;

	[HideInInspector] public GameObject rider;

	bool isRunning;

	// Use this for initialization
	void Start () {
		if (rider == null) {
			if (isSpearThrower) {
				// Creates one spear per slot in spearPositions, parented at the slot origin with a
				// fixed local rotation. The array is handed to the spawned rider's
				// SpearThrower_ElephantRider_AI.
				GameObject[] spears = new GameObject[spearPositions.Length];

				for (int i = 0; i < spears.Length; i++){
					GameObject newSpear = Instantiate (spearPrefab);

					newSpear.transform.SetParent (spearPositions [i].transform);

					newSpear.GetComponent<Weapon> ().blockStart = true;
					newSpear.transform.localPosition = new Vector3 (0f, 0f, 0f);
					newSpear.transform.localRotation = Quaternion.Euler (0f, 180f, 90f);
					newSpear.GetComponent<Weapon> ().deactivated = true;

					spears [i] = newSpear;
				}

				rider = Instantiate (riderPrefab, riderSpawnPos.transform.TransformPoint (Vector3.zero), Quaternion.Euler (riderRotation));
				rider.GetComponent<SpearThrower_ElephantRider_AI> ().spears = spears;
			} else {
				rider = Instantiate (riderPrefab, riderSpawnPos.transform.TransformPoint (Vector3.zero), Quaternion.Euler (riderRotation));
			}
		}

		// Runs for spawned and preassigned riders alike. The rider prefab must carry an
		// ElephantRider_AI component, or this line throws.
		rider.GetComponent<ElephantRider_AI> ().elephant = gameObject.GetComponent<Unit>();

		gameObject.GetComponent<CharacterBodyParts> ().onCreateCompleteRagdoll.AddListener (() => { 
			if(rider != null){
				rider.GetComponent<CharacterBodyParts> ().createCompleteRagdoll(); 
			}
		});

		StartNoWeaponChange ();
	}
	
	// Update is called once per frame
	void Update () {
		// Without a CharacterController, and when not ignoring it, the Unit and this component are
		// destroyed. Destruction is deferred, so the rest of this frame still runs, and the null
		// check before Move skips movement.
		if (characterController == null && !ignoreCharacterController) {
			characterController = gameObject.GetComponent<CharacterController> ();

			if (characterController == null) {
				if (gameObject.GetComponent<Unit> () != null) {
					Destroy (gameObject.GetComponent<Unit> ());
				}
				Destroy (this);
			}
		}

		if (rider != null) {
			rider.transform.position = riderSpawnPos.transform.position;
			rider.transform.rotation = Quaternion.Euler (gameObject.transform.rotation.eulerAngles + riderRotation);

			// A rider whose ElephantRider_AI is gone is released, so later frames neither
			// reposition it nor set its animator.
			if (rider.GetComponent<ElephantRider_AI> () == null) {
				rider = null;
			}
		}

		Vector3 moveDirection = Vector3.zero;

		if (target != null) {
			// Within attackDistance, moveDirection stays zero, so the elephant halts and the
			// walking animation turns off.
			if (Vector3.Distance (gameObject.transform.position, target.transform.position) > attackDistance) {
				moveDirection = target.transform.position - gameObject.transform.position;

				if(lookAtTarget){
					Quaternion lookRotation = Quaternion.LookRotation (moveDirection.normalized);
					// Turns from the heading without the 90° that correctAngle added last frame.
					gameObject.transform.rotation = Quaternion.Lerp (correctAngle ? gameObject.transform.rotation * Quaternion.Euler (0f, -90f, 0f) : gameObject.transform.rotation, lookRotation, Time.deltaTime * 3);

					gameObject.transform.rotation = Quaternion.Euler (0f, gameObject.transform.rotation.eulerAngles.y, 0f);

					if (correctAngle) {
						gameObject.transform.rotation = Quaternion.Euler (0f, gameObject.transform.rotation.eulerAngles.y + 90f, 0f);
					} else {
						gameObject.transform.rotation = Quaternion.Euler (0f, gameObject.transform.rotation.eulerAngles.y, 0f);
					}
				}
			}
		} else if (moveTarget != Vector3.zero && moveSlowlyTowardsFarTargets){
			moveDirection = moveTarget - gameObject.transform.position;

			if(lookAtTarget){
				Quaternion lookRotation = Quaternion.LookRotation (moveDirection.normalized);
				gameObject.transform.rotation = Quaternion.Lerp (correctAngle ? gameObject.transform.rotation * Quaternion.Euler (0f, -90f, 0f) : gameObject.transform.rotation, lookRotation, Time.deltaTime * 3);
				gameObject.transform.rotation = Quaternion.Euler (0f, gameObject.transform.rotation.eulerAngles.y, 0f);

				if (correctAngle) {
					gameObject.transform.rotation = Quaternion.Euler (0f, gameObject.transform.rotation.eulerAngles.y + 90f, 0f);
				} else {
					gameObject.transform.rotation = Quaternion.Euler (0f, gameObject.transform.rotation.eulerAngles.y, 0f);
				}
			}
		}

		// y is set before normalizing, so the walk vector leans down. For a horizontal offset of
		// 20, the horizontal share is 20/22.27 ≈ 0.9 of movementSpeed. With no movement at all,
		// the elephant moves straight down at movementSpeed.
		moveDirection.y = -9.81f;


		if (characterController != null) {
			characterController.Move (moveDirection.normalized * Time.deltaTime * movementSpeed);
			characterController.Move ( new Vector3 (0f, -9.81f, 0f) * Time.deltaTime);
		}

		//Animations
		if(!ignoreAnimations){
			// Only x and z are tested because y was overwritten above.
			if(moveDirection.x == 0f && moveDirection.z == 0f){
				isRunning = false;

				animator.SetBool ("IsWalking", false);
				if (rider != null) {
					rider.GetComponent<Animator> ().SetBool ("IsWalking", false);
				}
			} else {
				isRunning = true;

				animator.SetBool ("IsWalking", true);
				if (rider != null) {
					rider.GetComponent<Animator> ().SetBool ("IsWalking", true);
				}
			}
		}
	}

	public override void OnAttackPossible ()
	{
		
	}

	/// <summary>
	/// Handles trample damage from ElephantBodyPart contacts, only while walking. Own parts,
	/// shields and the rider are skipped, and weapons get addDamageCooldown(1). Another elephant
	/// with health takes 11, other health holders take 33, and otherwise a Tower takes 100.
	/// </summary>
	public void CollisionOccured(Collision col){
		if(!isRunning){ return; }

		if (col.transform.root == null) { return; }
		if (col.transform.root.gameObject == gameObject) { return; }

		if(col.transform.GetComponent<Weapon> () != null){
			col.transform.GetComponent<Weapon> ().addDamageCooldown (1);
			return;
		}

		if (col.transform.GetComponent<Shield> () != null) {
			return;
		}

		if(rider != null && col.transform.root.gameObject == rider){
			return;
		}

		if (col.transform.root.GetComponent<Elephant_AI>() != null && col.transform.root.GetComponent<HealthComponent> () != null) {
			col.transform.root.GetComponent<HealthComponent> ().addDamage (11);
			return;
		} else if (col.transform.root.GetComponent<HealthComponent> () != null) {
			col.transform.root.GetComponent<HealthComponent> ().addDamage (33);
			return;
		} else if (col.transform.root.GetComponent<Tower> () != null) {
			col.transform.root.GetComponent<Tower> ().addDamage (100);
		}

		// This check is outside the else chain: a Castle on the hit root takes 30 whenever no
		// health branch returned, including after the Tower branch.
		if (col.transform.root.GetComponent<Castle> () != null) {
			col.transform.root.GetComponent<Castle> ().addDamage (col.transform.gameObject, 30);
		}
	}
}
