/*
 * Drives a character's upper-body animation: it switches Animator layer weights to match the
 * equipped weapon, starts melee or ranged attack animations, and opens a timed window in which
 * melee hits count. For characters with a CharacterMovementController it also overrides the head,
 * left arm and left hand bones after animation each frame, steering them with the mouse for
 * free-look, first-person head tilt and shield aiming. Update saves the bone rotations and
 * LateUpdate adds mouse input to those saved values and writes them back, so the two depend on
 * running in that order every frame.
 */
using UnityEngine;

public class CharacterAnimationHelper : MonoBehaviour
{
    [System.Serializable]
    public class AnimLayer
    {
        /// <summary>
        /// One Animator layer. name is used to look up the Animator layer by name, activeTypes
        /// lists the weapon types that switch it on, and attackAmount is how many numbered melee
        /// attacks it offers.
        /// </summary>
        public string name;
        public WeaponType[] activeTypes;
        public int attackAmount;

        public AnimLayer(string name, WeaponType[] activeTypes, int attackAmount)
        {
            this.name = name;
            this.activeTypes = activeTypes;
            this.attackAmount = attackAmount;
        }

        public AnimLayer()
        {
        }
    }


    /// <summary>
    /// Index 0 is the default layer used at start and whenever no weapon is held, so the array
    /// needs at least one entry.
    /// </summary>
    [Header("Add all Body Layers here(Ignore legs)")]
    public AnimLayer[] layers;
    Animator an;

    /// <summary>
    /// Layer chosen by the last WeaponChanged call; attack reads its attackAmount.
    /// </summary>
    AnimLayer currentLayer;


    [Header("Bones")]

    public Transform headBone;
    public Transform leftArmBone;
    public Transform leftHandBone;
    /// <summary>
    /// Euler limits in degrees within 0–360. Each minimum lies just below 360, so the allowed range
    /// wraps through 0: Z runs from 340 round to 80 and Y from 330 round to 20.
    /// </summary>
    private const float leftArmMinZRotation = 340f, leftArmMaxZRotation = 80f, leftArmMinYRotation = 330f, leftArmMaxYRotation = 20f;



    public bool isAttacking;

    //Define Procedural Attack Settings.
    [System.Serializable]
    public class ProceduralAttackData
    {
        /// <summary>
        /// Bounds for a randomized two-part swing. calcAttack draws each target rotation between
        /// its Min and Max vectors and each speed between its bounds.
        /// </summary>
        public Vector3 rot1Min, rot1Max, rot2Min, rot2Max;
        public float rot1SpeedMin = 4.1f, rot1SpeedMax = 5.9f, rot2SpeedMin = 9.1f, rot2SpeedMax = 10.9f;
        public Vector3 rotTarget1, rotTarget2;
        [HideInInspector]
        public float rotTarget1Speed, rotTarget2Speed;
        public bool secondPart;

        public void calcAttack()
        {
            rotTarget1 = randomVector3(rot1Min, rot1Max);
            rotTarget2 = randomVector3(rot2Min, rot2Max);

            rotTarget1Speed = Random.Range(rot1SpeedMin, rot1SpeedMax);
            rotTarget2Speed = Random.Range(rot2SpeedMin, rot2SpeedMax);
        }
        /// <summary>
        /// Each axis is drawn on its own, so min (0,0,0) and max (10,20,30) can give (4,17,2).
        /// </summary>
        Vector3 randomVector3(Vector3 min, Vector3 max)
        {
            return new Vector3(Random.Range(min.x, max.x), Random.Range(min.y, max.y), Random.Range(min.z, max.z));
        }


    }

    public ProceduralAttackData[] attacks;
    int selectedAttack = -1;

    

    bool damageAllowed;

    /// <summary>
    /// Bone rotations in Euler degrees, carried from Update to LateUpdate so mouse input can build
    /// up in them.
    /// </summary>
    Vector3 lastHeadRotation, lastArmRotation, lastHandRotation;

    /// <summary>
    /// Exposes the melee damage window; it is true only while the one-second window from
    /// enableDamage is open.
    /// </summary>
    public bool AttackAllowed { get { return damageAllowed; } }

    void Awake()
    {
        // The Animator has to be on this same GameObject.
        an = gameObject.GetComponent<Animator>();
        //Set default layer
        currentLayer = layers[0];
    }


    void Update()
    {
        // Update runs before the Animator writes this frame's pose. These reads therefore pick up
        // the rotations left from the previous frame, including those set in LateUpdate, which
        // lets mouse input accumulate from frame to frame.
        if (gameObject.GetComponent<CharacterMovementController>())
        {
            lastHeadRotation = headBone.localRotation.eulerAngles;
            lastArmRotation = leftArmBone.localRotation.eulerAngles;
            lastHandRotation = leftHandBone.localRotation.eulerAngles;
        }

    }

    void LateUpdate()
    {

        if (gameObject.GetComponent<CharacterMovementController>())
        {
            //Rotate the head, even if attacking
            if (Input.GetKey(KeyCode.Mouse1))
            {
                // While the right mouse button is held, horizontal mouse movement turns the head
                // about its local Y axis, scaled by deltaTime and the controller's mouseSpeed.
                lastHeadRotation.y += Input.GetAxis("Mouse X") * Time.deltaTime * gameObject.GetComponent<CharacterMovementController>().mouseSpeed;
            
            
                headBone.transform.localRotation = Quaternion.Euler(lastHeadRotation);
            }
            else
            {
                if (Input.GetKey(KeyCode.E)) //Shield aim
                {
                    //Aim with the shield
                    leftHandBone.transform.localRotation = Quaternion.Lerp(Quaternion.Euler(lastHandRotation), Quaternion.Euler(0, 0, 90), Time.deltaTime * 5); //Twist Hand/Wrist 90 Degrees
                    // Horizontal mouse swings the arm on Z and vertical mouse on Y. X is zeroed
                    // every frame to drop any animated roll.
                    lastArmRotation.z += Input.GetAxis("Mouse X") * Time.deltaTime * gameObject.GetComponent<CharacterMovementController>().mouseSpeed;
                    lastArmRotation.y += Input.GetAxis("Mouse Y") * Time.deltaTime * gameObject.GetComponent<CharacterMovementController>().mouseSpeed;
                    lastArmRotation.x = 0;

                    //Limit Axis
                    
                    //Mouse X Limit
                    if (lastArmRotation.z < leftArmMinZRotation && lastArmRotation.z > 320)
                    {
                        lastArmRotation.z = leftArmMinZRotation;
                    }

                    // Values between 80 and 340 are out of range. The check above sends the
                    // 320–340 band to the lower limit 340 and this one sends the rest to 80; for
                    // example z = 335 becomes 340 and z = 150 becomes 80.
                    if (lastArmRotation.z > leftArmMaxZRotation && lastArmRotation.z<leftArmMinZRotation)
                    {
                        lastArmRotation.z = leftArmMaxZRotation;
                    }

                    //Mouse Y Limit
                    if (lastArmRotation.y < leftArmMinYRotation && lastArmRotation.y>310)
                    {
                        lastArmRotation.y = leftArmMinYRotation;
                    }

                    // Same scheme on Y: the 310–330 band goes to 330 and the rest of 20–330 goes
                    // to 20, so y = 325 becomes 330 and y = 100 becomes 20.
                    if (lastArmRotation.y > leftArmMaxYRotation && lastArmRotation.y<leftArmMinYRotation)
                    {
                        lastArmRotation.y = leftArmMaxYRotation;
                    }
                    
                    leftArmBone.transform.localRotation = Quaternion.Euler(lastArmRotation);

                    // The Shield is looked up among the children each frame. If there is one, it
                    // is moved to its aim pose while E is held and back to its default pose
                    // otherwise.
                    if (gameObject.GetComponentInChildren<Shield>())
                    {
                        gameObject.GetComponentInChildren<Shield>().transform.localPosition = gameObject.GetComponentInChildren<Shield>().aimHoldPosition;
                        gameObject.GetComponentInChildren<Shield>().transform.localRotation = Quaternion.Euler(gameObject.GetComponentInChildren<Shield>().aimHoldRotation);                 
                    }
                }

                if (!Input.GetKey(KeyCode.E))
                {
                    if (gameObject.GetComponentInChildren<Shield>())
                    {
                        gameObject.GetComponentInChildren<Shield>().transform.localPosition = gameObject.GetComponentInChildren<Shield>().defaultHoldPosition;
                        gameObject.GetComponentInChildren<Shield>().transform.localRotation = Quaternion.Euler(gameObject.GetComponentInChildren<Shield>().defaultHoldRotation);

                    }
                }

            }

            //In FP, rotate head up/down on y axis(but only if not E, else Bow Target Bug), smoothen x(y bone axis) rotation back to 0
            if (gameObject.GetComponent<CharacterMovementController>().isFirstPerson && !Input.GetKey(KeyCode.E))
            {
                
                lastHeadRotation.z -= Input.GetAxis("Mouse Y") * Time.deltaTime * gameObject.GetComponent<CharacterMovementController>().mouseSpeed;
                
                //Clamp the first-person head tilt at 85 degrees
                if (lastHeadRotation.z>85 && lastHeadRotation.z < 180)
                {
                    // Only the upper side is limited. The 180 bound keeps wrapped values from the
                    // other side, such as 350, from being snapped to 85.
                    lastHeadRotation.z = 85;
                }
                if (!Input.GetKey(KeyCode.Mouse1))
                {
                    // When not free-looking, yaw eases back toward 0 by a deltaTime*5 fraction per
                    // frame, taking the short way around 360.
                    lastHeadRotation.y = Mathf.LerpAngle(lastHeadRotation.y, 0, Time.deltaTime * 5);
                }
                headBone.localRotation = Quaternion.Euler(lastHeadRotation);
            }
        }
        
    }

    private float angleDistance(float angle1, float angle2)
    {
        // Shortest unsigned angle between two headings; 350 and 10 give 20.
        return Mathf.Abs(Mathf.DeltaAngle(angle1, angle2));
    }


    public void WeaponChanged(Weapon weapon)
    {
        // No weapon: every layer is turned off, then layer 0 is turned on and the fist hitbox is
        // enabled. currentLayer is left as it was.
        if (weapon == null)
        {
            for (int i = 0; i < layers.Length; i++)
            {
                setAnimWeight(layers[i].name, 0);
            }
            setAnimWeight(layers[0].name, 1);

            //Fistweapon hitbox
            if (gameObject.GetComponent<CharacterMovementController>())
            {
                gameObject.GetComponent<CharacterMovementController>().fistWeapon.SetActive(true);
            }

            return;
        }

        WeaponType weaponType = weapon.type;
        // Every layer is turned off and then turned on again if its activeTypes contains the type.
        // If several layers match, each ends at weight 1 and currentLayer ends as the last one. If
        // none match, all weights stay 0 and currentLayer is unchanged.
        for (int i = 0; i < layers.Length; i++)
        {
            //Disable fistweapon hitbox
            if (gameObject.GetComponent<CharacterMovementController>())
            {
                gameObject.GetComponent<CharacterMovementController>().fistWeapon.SetActive(false);
            }

            setAnimWeight(layers[i].name, 0);
            for (int j = 0; j < layers[i].activeTypes.Length; j++)
            {
                
                if (layers[i].activeTypes[j] == weaponType)
                {
                    
                    setAnimWeight(layers[i].name, 1);
                    currentLayer = layers[i];                    
                }
               
            }
        }
    }

    public void attack()
    {
        // Needs a CharacterMovementController on this GameObject; behaviours not listed here do
        // nothing.
        switch (gameObject.GetComponent<CharacterMovementController>().weaponBehaviour)
        {
            case CharacterMovementController.WeaponBehaviour.Melee:
                // Integer Random.Range excludes its upper bound, so the +1 makes attackAmount
                // itself reachable. With 3, the IsAttacking parameter gets 1, 2 or 3.
                int attack = Random.Range(1, currentLayer.attackAmount + 1);
                an.SetInteger("IsAttacking", attack);
                enableDamage();
                break;
            case CharacterMovementController.WeaponBehaviour.Bow:
                // Ranged behaviours only set the shooting flag and open no damage window; nothing
                // in this class sets the flag back to false.
                an.SetBool("IsShooting", true);
                break;
            case CharacterMovementController.WeaponBehaviour.Crossbow:
                an.SetBool("IsShooting", true);
                break;
            case CharacterMovementController.WeaponBehaviour.HandCannon:
                an.SetBool("IsShooting", true);
                break;
        }

        

    }



    void enableDamage()
    {
        damageAllowed = true;

        // Damage closes one second later no matter how long the animation runs. A new attack
        // inside that window cancels the earlier close, so the newer window lasts its full second.
        CancelInvoke("blockDamage");
        Invoke("blockDamage", 1);
    }
    /// <summary>
    /// Called by name through Invoke in enableDamage, so renaming it breaks the delayed close.
    /// </summary>
    void blockDamage()
    {
        damageAllowed = false;
    }

    public void setAnimWeight(string layerName, float weight)
    {
        // The layer index is looked up by name on every call.
        an.SetLayerWeight(an.GetLayerIndex(layerName), weight);
    }
}
