/*
 * Drives a player character from keyboard and mouse each frame: walking with gravity through a
 * CharacterController, turning, switching between a camera behind the body and one on the head
 * bone, picking up weapons and shields, throwing or dropping weapons, firing ranged weapons, and
 * steering ballistas, catapults and hwachas. Update is the hub. While an engine is steered it runs
 * only the view toggle and the engine controls, then returns early. Otherwise it offers the
 * nearest free engine and then moves and turns the character. A coroutine started in Start keeps
 * nearbyShield current for Update to read, and pickupWeapon sets weaponBehaviour, which decides
 * how shootArrow fires.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;

/// <summary>
/// The attribute guarantees an Animator, so the lookup in Start finds one; a CharacterController is
/// not required, which is why the walking Move call is null-guarded.
/// </summary>
[RequireComponent(typeof(Animator))]
public class CharacterMovementController : MonoBehaviour {
	/// <summary>
	/// Chooses the shot power in OnShoot, the projectile turn in shootArrow, the crosshair, and
	/// whether a left click uses the camera-derived attack direction. pickupWeapon assigns every
	/// value except Sling.
	/// </summary>
	public enum WeaponBehaviour
	{
		Melee,
		Bow,
		Crossbow,
		Sling,
		HandCannon
	}

    /// <summary>
    /// Its Weapon is deactivated while another weapon is held and reactivated when that weapon is
    /// thrown or dropped.
    /// </summary>
    public GameObject fistWeapon;
    /// <summary>
    /// Null means unarmed. shootArrow reads a DistanceWeapon from it, so it must be set before any
    /// shot.
    /// </summary>
    public GameObject currentWeapon;
    /// <summary>
    /// Reset and cleared when a bow, crossbow or hand cannon is picked up.
    /// </summary>
    public Shield selectedShield;

	public WeaponBehaviour weaponBehaviour;

	/// <summary>
	/// Captured once in Start from the saved camera settings. It is restored when leaving first
	/// person and used as the easing target when the right mouse button is released.
	/// </summary>
	private Quaternion defaultCameraRotation;
	private Vector3 defaultCameraPosition;
	private Animator an;
	private CharacterController characterController;
    private HUD hud;
    /// <summary>
    /// Written only by the shieldUpdate coroutine, once per full scan.
    /// </summary>
    private Shield nearbyShield;
    private bool ignoreMovement = false;
    
    public float speed = 5f;
    /// <summary>
    /// While true, Update returns after the siege block, so walking, turning, pickups and attacks
    /// are skipped.
    /// </summary>
    public bool useSiegeWeapon = false;
    [HideInInspector]
    public GameObject siegeWeapon;
    [HideInInspector]
    public GameObject targetPoint;
    /// <summary>
    /// Filled one second after Start, so engines spawned later are never offered. Destroyed engines
    /// remain as null entries that the nearest-engine query filters out.
    /// </summary>
    private GameObject[] allSiegeWeapons;
	private bool firstPersonMode = false;
    public bool isFirstPerson { get { return firstPersonMode; } }

    /// <summary>
    /// Shared across engines and clamped to the current engine's minAttackDistance and
    /// attackDistance range.
    /// </summary>
    private float currentAimDistance = 10f;
    [HideInInspector]
    public bool isMoving = false;

	/// <summary>
	/// Overwritten in Start with Settings.mouseSensitivity * 10. For example, a sensitivity of 5
	/// gives 50.
	/// </summary>
	public float mouseSpeed = 50f;

	// Use this for initialization
	void Start () {
		an = this.gameObject.GetComponent<Animator> ();
		characterController = this.gameObject.GetComponent<CharacterController> ();

        // PlayerPrefs.GetFloat returns 0 for a missing key, so without saved values the camera
        // sits at its parent's origin with zero rotation.
        Camera.main.transform.localPosition = new Vector3(PlayerPrefs.GetFloat("cameraPosX"), PlayerPrefs.GetFloat("cameraPosY"), PlayerPrefs.GetFloat("cameraPosZ"));
        Camera.main.transform.localRotation = Quaternion.Euler(PlayerPrefs.GetFloat("cameraRotX"), PlayerPrefs.GetFloat("cameraRotY"), PlayerPrefs.GetFloat("cameraRotZ"));

		// Read after the saved values are applied, so the defaults are the saved pose.
		defaultCameraRotation = Camera.main.transform.localRotation;
		defaultCameraPosition = Camera.main.transform.localPosition;

        // Every HUD call in this class goes through this reference, so an object named "HUD" with
        // a HUD component must exist at Start.
        hud = GameObject.Find("HUD").GetComponent<HUD>();

        // The coroutine loops for the life of this component.
        StartCoroutine(shieldUpdate());

        // Until this runs, allSiegeWeapons is null and Update's null check skips the engine offer.
        Invoke("getAllSiegeWeapons", 1f);

        // Each Armor found in the children takes 0.1 off the speed. For example, 3 pieces give 5 -
        // 0.3 = 4.7.
        speed -= 0.1f * this.gameObject.GetComponentsInChildren<Armor>().Length;
        mouseSpeed = Settings.mouseSensitivity *10;
    }

    /// <summary>
    /// Collects the GameObjects of every ballista, catapult and hwacha in the scene into one array.
    /// An object carrying two of these components would be listed twice.
    /// </summary>
    private void getAllSiegeWeapons()
    {
        Ballista_AI[] ballistas = FindObjectsOfType<Ballista_AI>();
        Catapult_AI[] catapults = FindObjectsOfType<Catapult_AI>();
        Hwacha_AI[] hwachas = FindObjectsOfType<Hwacha_AI>();

        List<GameObject> siegeWeapons = new List<GameObject>();
        ballistas.ToList().ForEach(n => siegeWeapons.Add(n.gameObject));
        catapults.ToList().ForEach(n => siegeWeapons.Add(n.gameObject));
        hwachas.ToList().ForEach(n => siegeWeapons.Add(n.gameObject));

        allSiegeWeapons = siegeWeapons.ToArray();
    }

	// Update is called once per frame
	void Update () {
		// change view point
		if (Input.GetKeyDown (KeyCode.C)) {
            firstPersonMode = !firstPersonMode;

			if(firstPersonMode == true){
                // Parenting to head_end makes the camera follow the animated head. The offsets are
                // tiny because they are in the bone's local space.
                Camera.main.transform.SetParent(this.gameObject.transform.GetComponent<CharacterArmorBones>().head_end.transform);
                Camera.main.transform.localPosition = new Vector3(-0.00184f, -0.00236f, 0);
                Camera.main.transform.localRotation = Quaternion.Euler(0f, 270f, 0);
                Camera.main.transform.localScale = new Vector3(1f, 1f, 1f);

                // The near plane is pulled in to 0.25 in first person and restored to 0.3 below.
                Camera.main.nearClipPlane = 0.25f;
			}else{
                Camera.main.transform.SetParent(this.gameObject.transform);
                Camera.main.transform.localPosition = defaultCameraPosition;
                Camera.main.transform.localRotation = defaultCameraRotation;
                Camera.main.transform.localScale = new Vector3(1, 1, 1);

                Camera.main.nearClipPlane = 0.3f;
			}

            // The HUD is told after every toggle, in both directions.
            hud.cameraViewChanged(firstPersonMode);
        }


        // An engine destroyed while it is steered is left as with G.
        if (useSiegeWeapon && siegeWeapon == null)
        {
            useSiegeWeapon = false;
            hud.hideSiegeInfo();
            hud.hideReloadInfo();
        }

        // player controls siege weapons
        if (useSiegeWeapon)
        {
            // The engine type is found by component, checked in the order ballista, catapult,
            // hwacha.
            if (siegeWeapon.GetComponent<Ballista_AI>() != null)
            {
                if (Input.GetKey(KeyCode.D))
                {
                    // Only the ballista's mechanics part turns, around its local z at 20 degrees
                    // per second; catapult and hwacha turn their whole body around y instead.
                    siegeWeapon.GetComponent<Ballista_AI>().ballistaMechanics.transform.Rotate(0, 0, 20 * Time.deltaTime);
                }
                if (Input.GetKey(KeyCode.A))
                {
                    siegeWeapon.GetComponent<Ballista_AI>().ballistaMechanics.transform.Rotate(0, 0, -20 * Time.deltaTime);
                }

                if (siegeWeapon.GetComponent<Ballista_AI>().shootTimer > 0)
                {
                    // The second argument here is reloadSpeed, whereas the catapult and hwacha
                    // pass lastShootTimer.
                    hud.showReloadInfo(siegeWeapon.GetComponent<Ballista_AI>().shootTimer, siegeWeapon.GetComponent<Ballista_AI>().reloadSpeed);
                }
                else
                {
                    hud.hideReloadInfo();
                }
            }else if (siegeWeapon.GetComponent<Catapult_AI>() != null)
            {
                if(targetPoint == null)
                {
                    // Loaded from Resources again whenever the marker is missing.
                    targetPoint = Instantiate(Resources.Load<GameObject>("Prefabs/TargetPoint"));
                }

                // The marker is placed before the clamp and the R/F change, so it shows last
                // frame's distance. At 60 fps one frame of R adds 15/60 = 0.25.
                targetPoint.transform.position = siegeWeapon.transform.position + siegeWeapon.transform.forward * currentAimDistance;

                // The minimum is applied first and then the maximum. If minAttackDistance exceeded
                // attackDistance, the result would be attackDistance.
                if (currentAimDistance < siegeWeapon.GetComponent<Catapult_AI>().minAttackDistance) { currentAimDistance = siegeWeapon.GetComponent<Catapult_AI>().minAttackDistance; }
                if (currentAimDistance > siegeWeapon.GetComponent<Catapult_AI>().attackDistance) { currentAimDistance = siegeWeapon.GetComponent<Catapult_AI>().attackDistance; }

                if (Input.GetKey(KeyCode.R))
                {
                    currentAimDistance += Time.deltaTime * 15f;
                }
                if (Input.GetKey(KeyCode.F))
                {
                    currentAimDistance -= Time.deltaTime * 15f;
                }

                if (Input.GetKey(KeyCode.D))
                {
                    siegeWeapon.transform.Rotate(0, 20 * Time.deltaTime, 0);
                }
                if (Input.GetKey(KeyCode.A))
                {
                    siegeWeapon.transform.Rotate(0, - 20 * Time.deltaTime, 0);
                }
                if (Input.GetKey(KeyCode.W))
                {
                    // With W and S both held, the two moves cancel, yet isMoving stays true.
                    isMoving = true;
                    // The catapult is moved through a CharacterController on the engine, at its
                    // own movementSpeed along its forward.
                    siegeWeapon.GetComponent<CharacterController>().Move(siegeWeapon.transform.forward * Time.deltaTime * siegeWeapon.GetComponent<Catapult_AI>().movementSpeed);
                }
                if (Input.GetKey(KeyCode.S))
                {
                    isMoving = true;
                    siegeWeapon.GetComponent<CharacterController>().Move( - siegeWeapon.transform.forward * Time.deltaTime * siegeWeapon.GetComponent<Catapult_AI>().movementSpeed);
                }

                // isMoving is cleared only when neither key is held.
                if (!Input.GetKey(KeyCode.W) && !Input.GetKey(KeyCode.S))
                {
                    isMoving = false;
                }

                if (siegeWeapon.GetComponent<Catapult_AI>().shootTimer > 0)
                {
                    hud.showReloadInfo(siegeWeapon.GetComponent<Catapult_AI>().shootTimer, siegeWeapon.GetComponent<Catapult_AI>().lastShootTimer);
                }
                else
                {
                    hud.hideReloadInfo();
                }

            }else if (siegeWeapon.GetComponent<Hwacha_AI>() != null)
            {
                if (targetPoint == null)
                {
                    targetPoint = Instantiate(Resources.Load<GameObject>("Prefabs/TargetPoint"));
                    // The hwacha marker is widened five times on x and z, once, at creation.
                    targetPoint.transform.localScale = new Vector3(targetPoint.transform.localScale.x * 5, targetPoint.transform.localScale.y, targetPoint.transform.localScale.z * 5);
                }

                targetPoint.transform.position = siegeWeapon.transform.position + siegeWeapon.transform.forward * currentAimDistance;

                if (currentAimDistance < siegeWeapon.GetComponent<Hwacha_AI>().minAttackDistance) { currentAimDistance = siegeWeapon.GetComponent<Hwacha_AI>().minAttackDistance; }
                if (currentAimDistance > siegeWeapon.GetComponent<Hwacha_AI>().attackDistance) { currentAimDistance = siegeWeapon.GetComponent<Hwacha_AI>().attackDistance; }

                if (Input.GetKey(KeyCode.R))
                {
                    currentAimDistance += Time.deltaTime * 15f;
                }
                if (Input.GetKey(KeyCode.F))
                {
                    currentAimDistance -= Time.deltaTime * 15f;
                }

                if (Input.GetKey(KeyCode.D))
                {
                    siegeWeapon.transform.Rotate(0, 20 * Time.deltaTime, 0);
                }
                if (Input.GetKey(KeyCode.A))
                {
                    siegeWeapon.transform.Rotate(0, -20 * Time.deltaTime, 0);
                }

                if (siegeWeapon.GetComponent<Hwacha_AI>().shootTimer > 0)
                {
                    hud.showReloadInfo(siegeWeapon.GetComponent<Hwacha_AI>().shootTimer, siegeWeapon.GetComponent<Hwacha_AI>().lastShootTimer);
                }
                else
                {
                    hud.hideReloadInfo();
                }
            }


            // A click over a UI element does not fire.
            if (Input.GetKeyDown(KeyCode.Mouse0) && !EventSystem.current.IsPointerOverGameObject())
            {
                if (siegeWeapon.GetComponent<Ballista_AI>() != null)
                {
                    if (siegeWeapon.GetComponent<Ballista_AI>().shootTimer <= 0)
                    {
                        // Unlike catapult and hwacha, the ballista's timer is checked here. The
                        // reload delay is half of the shootTimer value read after shoot has run.
                        siegeWeapon.GetComponent<Ballista_AI>().shoot(new bool[] { true });
                        siegeWeapon.GetComponent<Ballista_AI>().Invoke("reload", siegeWeapon.GetComponent<Ballista_AI>().shootTimer * 0.5f);
                    }
                }else if (siegeWeapon.GetComponent<Catapult_AI>() != null)
                {
                    siegeWeapon.GetComponent<Catapult_AI>().shootFromPlayer();
                }else if (siegeWeapon.GetComponent<Hwacha_AI>() != null)
                {
                    siegeWeapon.GetComponent<Hwacha_AI>().shootFromPlayer();
                }

            }

            // Refreshed every steering frame. Underscores in the object name are shown as spaces.
            hud.showSiegeInfo(false, siegeWeapon.name.Replace("_", " "));
            if (Input.GetKeyDown(KeyCode.G))
            {
                if(targetPoint != null)
                {
                    Destroy(targetPoint);
                }

                useSiegeWeapon = false;

                // Each engine type present has its controlUnit cleared, which makes the engine
                // eligible again in the offer check.
                if(siegeWeapon.GetComponent<Ballista_AI>() != null)
                {
                    siegeWeapon.GetComponent<Ballista_AI>().controlUnit = null;
                }
                if (siegeWeapon.GetComponent<Catapult_AI>() != null)
                {
                    siegeWeapon.GetComponent<Catapult_AI>().controlUnit = null;
                }
                if (siegeWeapon.GetComponent<Hwacha_AI>() != null)
                {
                    siegeWeapon.GetComponent<Hwacha_AI>().controlUnit = null;
                }

                siegeWeapon = null;


                hud.hideSiegeInfo();
                hud.hideReloadInfo();
            }

            // Skips movement, camera handling, pickups and the IsWalking update, so IsWalking
            // stays false as set on entry.
            return;
        }
        else
        {
            // Any marker left from steering is removed in every frame spent on foot.
            if (targetPoint != null)
            {
                Destroy(targetPoint);
            }

            // Only the single nearest engine that still exists is checked. If another unit holds
            // it, the player gets no offer, even when a free engine is also within reach. With
            // every engine destroyed there is none (null).
            if (allSiegeWeapons != null && allSiegeWeapons.Length > 0)
            {
                // The local variable shadows the field. The nearest non-null engine is picked by
                // straight-line distance from this character.
                GameObject siegeWeapon = (from n in allSiegeWeapons
                                         where n != null
                                         orderby Vector3.Distance(this.gameObject.transform.position, n.transform.position) ascending
                                         select n).FirstOrDefault();

                if (siegeWeapon != null)
                {
                    bool controlUnitAttached = false;
                    if (siegeWeapon.GetComponent<Ballista_AI>() != null)
                    {
                        if (siegeWeapon.GetComponent<Ballista_AI>().controlUnit != null) { controlUnitAttached = true; }
                    }else if(siegeWeapon.GetComponent<Catapult_AI>() != null)
                    {
                        if (siegeWeapon.GetComponent<Catapult_AI>().controlUnit != null) { controlUnitAttached = true; }
                    }
                    else if(siegeWeapon.GetComponent<Hwacha_AI>() != null)
                    {
                        if (siegeWeapon.GetComponent<Hwacha_AI>().controlUnit != null) { controlUnitAttached = true; }
                    }

                    // The offer needs the engine within 5 units and with no controlUnit.
                    if (Vector3.Distance(siegeWeapon.transform.position, this.gameObject.transform.position) < 5f  && controlUnitAttached == false)
                    {
                        // The clone suffix is cut off for display. For example, "Catapult(Clone)"
                        // shows as "Catapult".
                        hud.showSiegeInfo(true, siegeWeapon.name.Remove(siegeWeapon.name.IndexOf("(Clone)")));

                        if (Input.GetKeyDown(KeyCode.G))
                        {
                            // Here the field is written, which makes the next frame take the
                            // steering branch.
                            this.siegeWeapon = siegeWeapon;
                            useSiegeWeapon = true;

                            if(this.siegeWeapon.GetComponent<Ballista_AI>() != null)
                            {
                                // The engine's own control is switched off by setting deactivated,
                                // alongside controlUnit.
                                this.siegeWeapon.GetComponent<Ballista_AI>().controlUnit = this.gameObject.GetComponent<Unit>();
                                this.siegeWeapon.GetComponent<Ballista_AI>().deactivated = true;
                            }
                            if(this.siegeWeapon.GetComponent<Catapult_AI>() != null)
                            {
                                this.siegeWeapon.GetComponent<Catapult_AI>().controlUnit = this.gameObject.GetComponent<Unit>();
                                this.siegeWeapon.GetComponent<Catapult_AI>().deactivated = true;
                            }
                            if (this.siegeWeapon.GetComponent<Hwacha_AI>() != null)
                            {
                                this.siegeWeapon.GetComponent<Hwacha_AI>().controlUnit = this.gameObject.GetComponent<Unit>();
                                this.siegeWeapon.GetComponent<Hwacha_AI>().deactivated = true;
                            }

                            // Set here because the return below skips the IsWalking update at the
                            // end of Update.
                            an.SetBool("IsWalking", false);

                            hud.hideSiegeInfo();

                            return;
                        }
                    }else
                    {
                        hud.hideSiegeInfo();
                    }
                }
            }


        }

        // move character
        Vector3 movement = new Vector3(-Input.GetAxis ("Vertical") * Time.deltaTime * speed, 0, Input.GetAxis ("Horizontal") * Time.deltaTime * speed);
		// Vertical input drives local -x and Horizontal drives local z, so this character faces
		// its -x axis, which shootArrow also uses as forward. At speed 5 and 60 fps, a full
		// Vertical input moves 5/60 ≈ 0.083 per frame. TransformDirection applies only the
		// rotation.
		movement = this.gameObject.transform.TransformDirection (movement);

		// gravity
		movement.y -= Time.deltaTime * 9.81f;

		// The gravity step above is a fixed 9.81 units per second of fall, not an acceleration. At
		// 60 fps that is about 0.16 per frame.
		if (characterController != null) {
			characterController.Move (movement);
		}

		// rotate character
		if (Input.GetKey (KeyCode.Mouse1)) {

			if (firstPersonMode == false) {
                // In third person, holding the right button orbits the camera around its pivot;
                // the body does not turn in this branch.
                Camera.main.transform.Rotate(new Vector3(-Input.GetAxis("Mouse Y") * Time.deltaTime * mouseSpeed, Input.GetAxis("Mouse X") * Time.deltaTime * mouseSpeed, 0));
			}

			// The attack direction comes from the camera's local yaw: above 300 is left, below 240
			// is front, and 240 to 300 stays right. The default yaw of 270 gives right; 310 gives
			// left.
			if (Input.GetKeyDown (KeyCode.Mouse0)) {
				int dir = 1; // standard: right
				if (Camera.main.transform.localRotation.eulerAngles.y > 300f) {
					dir = 2; // left
				} else if (Camera.main.transform.localRotation.eulerAngles.y < 240f) {
					dir = 3; // front
				}

                // Ranged weapons always use value 1.
                if (weaponBehaviour == WeaponBehaviour.Melee)
                {
                    an.SetInteger("IsThrowingWeapon", dir);
                }else
                {
                    an.SetInteger("IsThrowingWeapon", 1);
                }
			}

            // show pickup info for weapons
            if (currentWeapon == null)
            {
                // Runs only while unarmed with the right button held. It searches every Weapon
                // each frame for deactivated ones within 2 units and keeps the closest.
                Weapon weapon = null;
                foreach (Weapon w in FindObjectsOfType<Weapon>())
                {
                    if (w.deactivated == true)
                    {
						float dist = Vector3.Distance(this.gameObject.transform.position, w.transform.position);

						if (dist < 2f)
						{
							if (weapon == null)
							{
								weapon = w;
							}
							else
							{
								if (Vector3.Distance(this.gameObject.transform.position, weapon.transform.position) > Vector3.Distance(this.gameObject.transform.position, w.transform.position))
								{
									weapon = w;
								}
							}
						}
					}
                }

                if (weapon != null)
                {
                    hud.showPickupInfo(weapon);

                    if (Input.GetKeyDown(KeyCode.E))
					{
						pickupWeapon(weapon);
						hud.hidePickupInfo();
					}
                }else
                {
                    hud.hidePickupInfo();
                }

            }

            // show pickup info for shield
            if (nearbyShield != null && weaponBehaviour == WeaponBehaviour.Melee)
            {
                hud.showPickupShieldInfo(nearbyShield);

                if (Input.GetKeyDown(KeyCode.Q))
                {
                    pickupShield(nearbyShield);
                    hud.hidePickupShieldInfo();
                }
            }
            
		} else if (!Input.GetKey(KeyCode.E) && !Input.GetKey(KeyCode.Q)) {
            // hide all info
            hud.hidePickupInfo();

            // return to default rotation if necessary
            if (firstPersonMode == false)
            {
                // Eases back by a factor of 5 * deltaTime per frame, so the approach slows as the
                // gap shrinks.
                Camera.main.transform.localRotation = Quaternion.Lerp(Camera.main.transform.localRotation, defaultCameraRotation, Time.deltaTime * 5f);
            }

            // The character turns at full rate while it moves and at half rate while it stands.
            if (movement.x != 0 || movement.z != 0) {
				this.gameObject.transform.Rotate (new Vector3 (0, Input.GetAxis("Mouse X") * Time.deltaTime * mouseSpeed, 0));
			} else {
				this.gameObject.transform.Rotate (new Vector3 (0, Input.GetAxis("Mouse X") * Time.deltaTime * mouseSpeed * 0.5f, 0));
			}

            // weapon attack
            if (Input.GetKeyDown(KeyCode.Mouse0) && !EventSystem.current.IsPointerOverGameObject())
            {
                // Melee and ranged attacks both start through CharacterAnimationHelper; the shot
                // itself comes later through OnShoot or CrossbowShoot.
                this.gameObject.GetComponent<CharacterAnimationHelper>().attack();
            }
        }

        // Runs in every frame on foot, so the shield prompt disappears as soon as the coroutine
        // clears nearbyShield.
        if (nearbyShield == null)
        {
            hud.hidePickupShieldInfo();
        }

        // states (walking or standing)
        if (movement.x != 0 || movement.z != 0) {
			an.SetBool("IsWalking", true);
		} else {
			an.SetBool("IsWalking", false);
		}

		// out of map fallthrough
		if (this.gameObject.transform.position.y < -100) {
			// Called in every frame while the character stays below y = -100.
			this.gameObject.GetComponent<CharacterBodyParts>().createCompleteRagdoll();
		}

		// crosshair handling for bow & crossbow
		if (weaponBehaviour == WeaponBehaviour.Melee) {
            hud.hideBowCrosshair();
		} else {
            hud.showBowCrosshair();
        }
    }

	/// <summary>
	/// The shield list is a snapshot, and the loop yields one frame per shield. With N shields one
	/// scan takes about N + 2 frames, so nearbyShield can lag behind, and shields destroyed mid-scan are
	/// skipped by the null check.
	/// </summary>
	IEnumerator shieldUpdate(){
		while (true) {
			// The nearest loose shield in reach; only nearbyShield is written by this loop.
			Shield nearestShield = null;

			// Taken before the first yield; shields created during the scan wait for the next
			// pass.
			Shield[] shields = FindObjectsOfType<Shield>();

			yield return null;
			
			foreach (Shield shield in shields) {
				// A shield with no parent is lying loose and can be picked up; held shields are
				// parented to a hand.
				if (shield != null && shield.transform.parent == null) {
					if (Vector3.Distance (this.gameObject.transform.position, shield.transform.position) < 2f) {
						if (nearestShield == null) {
							nearestShield = shield;
						} else {
							// Both distances are recomputed from the current position, which can
							// change between the yielded steps.
							if (Vector3.Distance (this.gameObject.transform.position, nearestShield.transform.position) > Vector3.Distance (this.gameObject.transform.position, shield.transform.position)) {
								nearestShield = shield;
							}
						}
					}
				}

				yield return null;
			}

			// Assigned once after the full pass, so Update never sees a half-scanned result.
			nearbyShield = nearestShield;

			yield return null;
		}
	}

	/// <summary>
	/// Resets the throw animator value even when unarmed. The weapon is released from the hand,
	/// made fully physical, and pushed with a force of 1000 along the camera's forward, in either
	/// view mode.
	/// </summary>
	public void ThrowCurrentWeapon(){
		an.SetInteger ("IsThrowingWeapon", 0);
		if (currentWeapon != null) {
			currentWeapon.GetComponent<Weapon> ().lastOwner = this.gameObject;
			currentWeapon.transform.SetParent (null);

			// ignore collisions with the throwing hand
			try{
				foreach (Collider coll in currentWeapon.GetComponentsInChildren<Collider>()) {
					Physics.IgnoreCollision (coll, this.gameObject.GetComponent<CharacterBodyParts> ().rightHand.transform.parent.GetComponent<Collider> ());
				}
			}catch{
			}
			currentWeapon.GetComponent<Rigidbody> ().useGravity = true;
			currentWeapon.GetComponent<Rigidbody> ().isKinematic = false;
			currentWeapon.GetComponent<Rigidbody> ().constraints = RigidbodyConstraints.None;
			currentWeapon.GetComponent<Rigidbody> ().AddForce (Camera.main.transform.forward * 1000);

			currentWeapon.GetComponent<Weapon> ().throwWeapon ();
			currentWeapon = null;

			// The fist is re-enabled 0.3 seconds later, while weaponBehaviour switches to Melee
			// immediately below.
			Invoke ("modifyFistWeapon", 0.3f);

			weaponBehaviour = WeaponBehaviour.Melee;
		}
	}

    /// <summary>
    /// Called through Invoke by name, so renaming it would break the delayed call without a compile
    /// error.
    /// </summary>
    private void modifyFistWeapon()
    {
        this.gameObject.GetComponent<CharacterAnimationHelper>().WeaponChanged(null);
        fistWeapon.GetComponent<Weapon>().deactivated = false;
    }

	/// <summary>
	/// Same as a throw without physics or delay. The weapon's own resetWeapon restores its loose
	/// state, and the fist is re-enabled at once.
	/// </summary>
	public void DropCurrentWeapon(){
		an.SetInteger ("IsThrowingWeapon", 0);
		if (currentWeapon != null) {
			currentWeapon.GetComponent<Weapon> ().resetWeapon ();
			currentWeapon = null;

            this.gameObject.GetComponent<CharacterAnimationHelper>().WeaponChanged(null);
            fistWeapon.GetComponent<Weapon>().deactivated = false;

			weaponBehaviour = WeaponBehaviour.Melee;
		}
	}

	/// <summary>
	/// Clears the attack animator value back to 0.
	/// </summary>
	public void AttackFinished(){
		an.SetInteger ("IsAttacking", 0);
	}

	/// <summary>
	/// Holds the weapon in the right hand with no gravity and all motion frozen, at its own hold
	/// offsets. It replaces currentWeapon without releasing a previously held one.
	/// </summary>
	public void pickupWeapon(Weapon weapon){
		currentWeapon = weapon.gameObject;

		weapon.GetComponent<Rigidbody> ().useGravity = false;
		weapon.GetComponent<Rigidbody> ().isKinematic = false;
		weapon.GetComponent<Rigidbody> ().constraints = RigidbodyConstraints.FreezeAll;
		weapon.transform.SetParent (this.gameObject.GetComponent<CharacterBodyParts> ().rightHand.transform);
		weapon.transform.localPosition = weapon.defaultHoldPosition;
		weapon.transform.localRotation = Quaternion.Euler(weapon.defaultHoldRotation);
		weapon.deactivated = false;
		weapon.currentOwner = this.gameObject;
		weapon.pickedUpWeapon ();

		this.gameObject.GetComponent<CharacterAnimationHelper> ().WeaponChanged (weapon);

        fistWeapon.GetComponent<Weapon>().deactivated = true;

		// An exact type match, so a subclass of DistanceWeapon falls to Melee. A DistanceWeapon of
		// another WeaponType leaves weaponBehaviour as it was.
		if (weapon.GetType () == typeof(DistanceWeapon)) {
			if (weapon.type == WeaponType.Bow) {
				weaponBehaviour = WeaponBehaviour.Bow;

				if(selectedShield != null)
				{
					selectedShield.resetShield();
					selectedShield = null;
				}
			} else if (weapon.type == WeaponType.Crossbow) {
				weaponBehaviour = WeaponBehaviour.Crossbow;

				if (selectedShield != null)
				{
					selectedShield.resetShield();
					selectedShield = null;
				}
			}else if(weapon.type == WeaponType.HandCannon)
			{
				weaponBehaviour = WeaponBehaviour.HandCannon;

				if (selectedShield != null)
				{
					selectedShield.resetShield();
					selectedShield = null;
				}
			}
			
		}else {
			weaponBehaviour = WeaponBehaviour.Melee;
		}
	}

	/// <summary>
	/// The first Shield found under this object is reset before the new one is attached. The new
	/// shield goes under the left hand bone's first child, is kinematic and frozen, and becomes
	/// selectedShield.
	/// </summary>
	public void pickupShield(Shield shield){
		if (this.gameObject.GetComponentInChildren<Shield> () != null) {
			this.gameObject.GetComponentInChildren<Shield> ().resetShield ();
		}

        shield.transform.SetParent (this.gameObject.GetComponent<CharacterAnimationHelper>().leftHandBone.transform.GetChild(0));
		shield.transform.localPosition = shield.defaultHoldPosition;
		shield.transform.localRotation = Quaternion.Euler(shield.defaultHoldRotation);
		shield.GetComponent<Rigidbody> ().constraints = RigidbodyConstraints.FreezeAll;
		shield.GetComponent<Rigidbody> ().useGravity = false;
		shield.GetComponent<Rigidbody> ().isKinematic = true;

		shield.pickedUpShield ();

		selectedShield = shield;
	}

    /// <summary>
    /// Fires at 50 only with crossbow behaviour; OnShoot deliberately handles the other ranged
    /// types.
    /// </summary>
    public void CrossbowShoot(){
        if (weaponBehaviour == WeaponBehaviour.Crossbow)
        {
            shootArrow(50f);
        }
	}
	/// <summary>
	/// Powers are speeds: bow 50, sling 100, hand cannon 200. Crossbow is not handled here.
	/// </summary>
	public void OnShoot(){
		if (weaponBehaviour == WeaponBehaviour.Bow) {
			shootArrow (50f);
		}
		if (weaponBehaviour == WeaponBehaviour.Sling) {
			shootArrow (100f);
		}
		if (weaponBehaviour == WeaponBehaviour.HandCannon) {
			shootArrow (200f);
		}
	}
	/// <summary>
	/// currentWeapon must hold a DistanceWeapon. Aim is the character's -x axis flattened to the
	/// ground plane, or the camera's forward in first person. Example: a bow shot in third person
	/// leaves at 50 units per second along the facing.
	/// </summary>
	private void shootArrow(float power){
		DistanceWeapon distanceWeapon = currentWeapon.GetComponent<DistanceWeapon> ();

		Vector3 lookToPoint = -this.gameObject.transform.right * 30f;

		GameObject projectile = Instantiate(distanceWeapon.bulletPrefab);

		// bullet in front of character
		Collider[] characterColliders = this.gameObject.GetComponentsInChildren<Collider> ();
		// Every collider of the character and its CharacterController are ignored, so the
		// projectile cannot hit its shooter at spawn.
		for (int i = 0; i < characterColliders.Length; i++) {
			Physics.IgnoreCollision (projectile.GetComponent<Collider> (), characterColliders [i]);
		}
		Physics.IgnoreCollision (projectile.GetComponent<Collider> (), this.gameObject.GetComponent<CharacterController> ());
		projectile.layer = LayerMask.NameToLayer ("Projectile_Collider");

		// TransformPoint of zero is the spawn marker's world position.
		projectile.transform.position = distanceWeapon.bulletSpawnPosition.transform.TransformPoint(Vector3.zero);
		projectile.transform.LookAt (projectile.transform.position + new Vector3 (lookToPoint.x, 0, lookToPoint.z));

		// Only crossbow and bow projectiles get an extra turn after LookAt; hand cannon and sling
		// keep the LookAt orientation.
		if (weaponBehaviour == WeaponBehaviour.Crossbow) {
			projectile.transform.Rotate (new Vector3 (-90f, 0, 0));
		} else if (weaponBehaviour == WeaponBehaviour.Bow) {
			projectile.transform.Rotate (new Vector3 (-90f, 90f, 0));
		}

		if (firstPersonMode == true)
		{
			projectile.GetComponent<Rigidbody>().velocity = Camera.main.transform.forward.normalized * power;
		}
		else
		{
			projectile.GetComponent<Rigidbody>().velocity = (-this.gameObject.transform.right).normalized * power;
		}

		// Cleared again by OnReloadingFinished.
		this.gameObject.GetComponent<Animator>().SetBool("IsReloading", true);

		if(weaponBehaviour == WeaponBehaviour.Crossbow)
		{
			SoundEffectController.playSoundEffect(SoundEffectController.EffectType.Crossbow, this.gameObject.transform.position, 1f);
		}else if (weaponBehaviour == WeaponBehaviour.HandCannon)
        {
            SoundEffectController.playSoundEffect(SoundEffectController.EffectType.HandCannon_Shot, this.gameObject.transform.position, 1f);
        }
		else
		{
			// Every type other than crossbow and hand cannon, sling included, plays the bow sound.
			SoundEffectController.playSoundEffect(SoundEffectController.EffectType.Bow, this.gameObject.transform.position, 1f);
		}
	}
	/// <summary>
	/// Clears both the shooting and reloading flags together.
	/// </summary>
	public void OnReloadingFinished(){
		this.gameObject.GetComponent<Animator>().SetBool("IsShooting", false);
		this.gameObject.GetComponent<Animator>().SetBool("IsReloading", false);
	}

}
