/*
 * Lets a rider on an elephant shoot at the elephant's own AI target. Update counts down an attack
 * timer and, when that target is under 30 units away, raises IsShooting. OnShoot clears the flag
 * and calls Shoot, which launches a projectile as Distance_AI does but always uses the bow
 * fly-time curve and the bow sound, and doubles the damage. There is no reload gate;
 * OnReloadingFinished only clears the IsReloading animator flag.
 */
using UnityEngine;

public class Distance_ElephantRider_AI : ElephantRider_AI {

	[Header("Attack")]
	public float attackInterval;
	public float randomAttackInterval;
	[Tooltip("Lower is better")]
	[Range(0.01f, 1.2f)] public float precision;

	DistanceWeapon weapon;
	float attackTimer;
	Animator animator;

	// Use this for initialization
	void Start () {
		weapon = gameObject.GetComponentInChildren<DistanceWeapon> ();
		animator = gameObject.GetComponent<Animator> ();
	}

	// Update is called once per frame
	void Update () {
		if (attackTimer > 0f) {
			attackTimer -= Time.deltaTime;
		} else {
			//Attack
			if (elephant != null && elephant.GetComponent<AI>().target != null && Vector3.Distance (elephant.GetComponent<AI>().target.transform.position, gameObject.transform.position) < 30f){
				animator.SetBool ("IsShooting", true);
			}
		}
	}

	void Shoot(){
		if (elephant.GetComponent<AI>().target == null) { return; }

		attackTimer = UnityEngine.Random.Range( attackInterval - randomAttackInterval, attackInterval + randomAttackInterval);

		GameObject newBullet = Instantiate (weapon.bulletPrefab);

		Collider[] cols = gameObject.GetComponentsInChildren<Collider> ();
		for (int i = 0; i < cols.Length; i++) {
			Physics.IgnoreCollision (newBullet.GetComponent<Collider>(), cols[i]);
		}
		// Also ignores every elephant collider, so arrows leave the mount without striking it.
		Collider[] colsElephant = elephant.GetComponentsInChildren<Collider> ();
		foreach(Collider col in colsElephant){
			Physics.IgnoreCollision (newBullet.GetComponent<Collider>(), col);
		}

		newBullet.layer = LayerMask.NameToLayer ("Projectile_Collider");
		newBullet.transform.position	= weapon.bulletSpawnPosition.transform.TransformPoint (Vector3.zero);
		newBullet.transform.LookAt (new Vector3 (elephant.GetComponent<AI>().target.transform.position.x, newBullet.transform.position.y, elephant.GetComponent<AI>().target.transform.position.z));
		newBullet.transform.Rotate (new Vector3 (-90f, 0f, 0f));

		Vector3 targetPos = elephant.GetComponent<AI>().target.transform.position;

		// Doubles the damage on this spawned instance only, before its velocity is set.
		newBullet.GetComponent<Projectile> ().damage *= 2f;

		targetPos.y += 1.75f;

		calcPrecision (ref targetPos);

		float flyTime = Distance_AI.bowProjectileFlyTime.Evaluate (Vector3.Distance (newBullet.transform.position, targetPos));

		newBullet.GetComponent<Rigidbody> ().velocity = Math3D.trajectoryVelocity (newBullet.transform.position, targetPos, flyTime);

		animator.SetBool ("IsReloading", true);

		SoundEffectController.playSoundEffect(SoundEffectController.EffectType.Bow, gameObject.transform.position, 1f);
	}


	void calcPrecision( ref Vector3 targetPos){
		targetPos.x += UnityEngine.Random.Range (-precision, precision);
		// Same spread as Distance_AI: ±precision on x and z, and twice that on y.
		targetPos.y += UnityEngine.Random.Range (-precision * 2, precision * 2);
		targetPos.z += UnityEngine.Random.Range (-precision, precision);
	}

	public void OnReloadingFinished(){
		animator.SetBool ("IsReloading", false);
	}

	public void OnShoot(){
		animator.SetBool ("IsShooting", false);
		Shoot ();
	}
}
