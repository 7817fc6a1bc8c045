/*
 * Drives a ranged unit on top of the shared AI behaviour. Start picks a projectile fly-time curve
 * from the weapon flags. Update counts down an attack timer. Once the timer runs out and the
 * target is between minAttackDistance and attackDistance, a crossbow fires at once if reloaded,
 * and other weapons raise the IsShooting animator flag instead. OnShoot clears that flag and
 * fires. Shoot resets the timer and launches a projectile on a ballistic velocity for the curve's
 * fly time. OnReloadingFinished clears IsReloading and restores the reloaded flag that Shoot
 * cleared.
 */
using UnityEngine;

public class Distance_AI : AI {
	/// <summary>
	/// Fly-time curves map the distance to the aim point to the seconds a projectile should take.
	/// Keys built from only a time and a value have flat tangents, so a bow shot over 15 units
	/// lands exactly halfway between 0.3 and 0.5, at 0.4 s.
	/// </summary>
	public static AnimationCurve bowProjectileFlyTime = new AnimationCurve (new Keyframe (1, 0.1f), new Keyframe (10, 0.3f), new Keyframe (20, 0.5f), new Keyframe (30, 0.65f), new Keyframe (60, 1f));

	public static AnimationCurve crossbowProjectileFlyTime = new AnimationCurve (
		                                                     new Keyframe (1, 0.05f), new Keyframe (10, 0.15f), new Keyframe (20, 0.25f), 
		                                                     new Keyframe (30, 0.325f), new Keyframe (60, 0.5f), new Keyframe (200, 1f));

	public static AnimationCurve slingProjectileFlyTime = new AnimationCurve (
		                                                   new Keyframe (1, 0.05f), new Keyframe (10, 0.15f), new Keyframe (20, 0.25f), 
		                                                   new Keyframe (30, 0.325f), new Keyframe (60, 0.50f));

	public static AnimationCurve handCannonProjectileFlyTime = new AnimationCurve (
		                                                     new Keyframe (1, 0.025f), new Keyframe (10, 0.075f), new Keyframe (20, 0.0125f), 
		                                                     new Keyframe (30, 0.15f), new Keyframe (60, 0.25f));


	[Header("Attack")]
	public float attackInterval;
	public float randomAttackInterval;
	[Tooltip("Lower is better")]
	[Range(0.01f, 1.2f)] public float precision;
	bool reloaded = true;


	AnimationCurve projectileFlyTime;
	DistanceWeapon weapon;
	float attackTimer;

	public bool crossbow;
	public bool sling;
	public bool handCannon;

	// Use this for initialization
	void Start () {
		weapon = gameObject.GetComponentInChildren<DistanceWeapon> ();

		// The bow curve is chosen when none of crossbow, sling or hand cannon is set.
		if(!crossbow && !sling && !handCannon){
			projectileFlyTime = Distance_AI.bowProjectileFlyTime;
		} else if (crossbow){
			projectileFlyTime = Distance_AI.crossbowProjectileFlyTime;
		} else if (sling){
			projectileFlyTime = Distance_AI.slingProjectileFlyTime;
		} else if (handCannon){
			projectileFlyTime = Distance_AI.handCannonProjectileFlyTime;
		}

		base.Start ();
		// Keeps the attack range above the follow range, and runs after base.Start. For example,
		// followDistance 10 with attackDistance 8 becomes 14.
		if (attackDistance <= followDistance){
			attackDistance = followDistance + 4f;
		}
	}

	// Update is called once per frame
	void Update () {

		if (attackTimer > 0f) {
			attackTimer -= Time.deltaTime;
		} else {
			//Attack
			if (target != null && Vector3.Distance (target.transform.position, gameObject.transform.position) <= attackDistance && Vector3.Distance (target.transform.position, gameObject.transform.position) > minAttackDistance) {
				// Crossbows fire straight from here and wait on reloaded. Other weapons only raise
				// IsShooting and fire later through OnShoot. Because attackTimer is reset inside
				// Shoot, the flag is set again every frame until then.
				if (crossbow) {
					if (reloaded) {
						Shoot ();
					}
				} else {
					animator.SetBool ("IsShooting", true);
				}
			}
		}

		base.Update ();
	}

	void Shoot(){
		if (target == null) { return; }

		// Random float in attackInterval ± randomAttackInterval. For example, 2 ± 0.5 gives a
		// pause of 1.5 to 2.5 s before Update tries again.
		attackTimer = UnityEngine.Random.Range( attackInterval - randomAttackInterval, attackInterval + randomAttackInterval);

		GameObject newBullet = Instantiate (weapon.bulletPrefab);
		// The projectile ignores every collider of the shooter and its CharacterController, so it
		// cannot strike its own unit on spawning.
		Collider[] cols = gameObject.GetComponentsInChildren<Collider> ();
		for (int i = 0; i < cols.Length; i++) {
			Physics.IgnoreCollision (newBullet.GetComponent<Collider>(), cols[i]);
		}
		Physics.IgnoreCollision (newBullet.GetComponent<Collider> (), gameObject.GetComponent<CharacterController>());

		newBullet.layer = LayerMask.NameToLayer ("Projectile_Collider");
		newBullet.transform.position	= weapon.bulletSpawnPosition.transform.TransformPoint (Vector3.zero);
		// Aims at the target's position at the projectile's own height so the projectile only yaws.
		// The -90° pitch that follows lines the prefab's axis up with the flight direction.
		newBullet.transform.LookAt (new Vector3 (target.transform.position.x, newBullet.transform.position.y, target.transform.position.z));
		newBullet.transform.Rotate (new Vector3 (-90f, 0f, 0f));

		Vector3 targetPos = target.transform.position;
		targetPos.y += 1.75f;

		calcPrecision (ref targetPos);

		float flyTime = projectileFlyTime.Evaluate (Vector3.Distance (newBullet.transform.position, targetPos));

		newBullet.GetComponent<Rigidbody> ().velocity = Math3D.trajectoryVelocity (newBullet.transform.position, targetPos, flyTime);

		if (!crossbow && !handCannon && !sling) {
			// Bow arrows only: stopRotating runs on the projectile at 80% of the flight, for
			// example 0.24 s into a 0.3 s shot.
			newBullet.GetComponent<Projectile> ().Invoke ("stopRotating", flyTime * 0.8f);
		}

		animator.SetBool ("IsReloading", true);
		reloaded = false;

		// Sling shots fall to the else branch and play the bow sound.
		if (crossbow) {
			SoundEffectController.playSoundEffect(SoundEffectController.EffectType.Crossbow, gameObject.transform.position, 1f);
		} else if (handCannon) {
			SoundEffectController.playSoundEffect(SoundEffectController.EffectType.HandCannon_Shot, gameObject.transform.position, 1f);
		} else {
			SoundEffectController.playSoundEffect(SoundEffectController.EffectType.Bow, gameObject.transform.position, 1f);
		}
	}

	void calcPrecision( ref Vector3 targetPos){
		targetPos.x += UnityEngine.Random.Range (-precision, precision);
		// Vertical spread is symmetric, ±2×precision.
		targetPos.y += UnityEngine.Random.Range (-precision * 2, precision * 2);
		targetPos.z += UnityEngine.Random.Range (-precision, precision);
	}

	public void OnReloadingFinished(){
		animator.SetBool ("IsReloading", false);
		reloaded = true;
	}

	public void OnShoot(){
		animator.SetBool ("IsShooting", false);
		Shoot ();
	}

	public override void OnAttackPossible ()
	{
	
	}
}
