/*
 * Turns a character into physics bodies, either as a whole limp ragdoll or by cutting a single
 * limb loose with a blood spray. Both paths share bodyParts, where a part whose mesh is null
 * counts as already removed, and both release held weapons and shields and strip armor physics.
 * destroyBodyPart falls back to createCompleteRagdoll when the dismemberment setting is off. Start
 * turns off collisions between several named physics layers.
 */
using UnityEngine;
using UnityEngine.Events;

public class CharacterBodyParts : MonoBehaviour
{
    [System.Serializable]
    public class BodyPart
    {
        /// <summary>
        /// bone carries the Rigidbody, Collider and optional CharacterJoint that physics uses. mesh
        /// is the visible piece detached with it and is set to null once the part is cut off. Only
        /// parts marked removeable can be cut off.
        /// </summary>
        public GameObject bone;
        public GameObject mesh;

        public bool removeable;

        public BodyPart(GameObject bone, GameObject mesh, bool removeable)
        {
            this.bone = bone;
            this.mesh = mesh;
            this.removeable = removeable;
        }

        public BodyPart()
        {
        }
    }

    public BodyPart[] bodyParts;

    public GameObject rightHand, leftHand; //Needed to get weapons

    public GameObject middleBone; //Needed if splashblood and middlebone was dismembered

    /// <summary>
    /// Prefab and material for the blood spray spawned where a limb is cut off, used only when
    /// Settings.blood is on.
    /// </summary>
    public ParticleSystem bloodParticleSystemPrefab;
    public Material bloodParticleSystemMaterial;

    [HideInInspector]
    public UnityEvent onCreateCompleteRagdoll;

    /// <summary>
    /// Set by the first createCompleteRagdoll call so that later calls do nothing.
    /// </summary>
    bool isRagdoll;

    const bool destroyBlood = true; //Destroy Instantiated BloodSplash over time; True = smooth performance
    const bool destroyBodyParts = true; //Dismemberment; Destroy Body Parts; True = smooth performance

    void Start()
    {
        // Layer collision rules apply to the whole physics scene rather than to this object, so
        // every instance repeats the same settings.
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Character_ArmatureCollider"), LayerMask.NameToLayer("Character_MovementCollider"));
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Character_ArmatureCollider"), LayerMask.NameToLayer("Weapon_HelpCollider"));
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Projectile_Collider"), LayerMask.NameToLayer("Weapon_HelpCollider"));
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Projectile_Collider"), LayerMask.NameToLayer("Character_MovementCollider"));
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("CatapultProjectile_Collider"), LayerMask.NameToLayer("Character_MovementCollider"));
    }

    public void createCompleteRagdoll()
    {
        if (!isRagdoll)
        {
            isRagdoll = true;
            //Remove Armor Colliders if Armor is changeable
            foreach (Armor armor in gameObject.GetComponentsInChildren<Armor>())
            {
                // Each Armor child loses its MeshCollider and Rigidbody, keeping only its visuals.
                if (armor.GetComponent<MeshCollider>()) { Destroy(armor.GetComponent<MeshCollider>()); }
                if (armor.GetComponent<Rigidbody>()) { Destroy(armor.GetComponent<Rigidbody>()); }
            }

            //Enable Ragdoll
            gameObject.GetComponent<Animator>().enabled = false; //Deactivate Main Animator       
            if (gameObject.GetComponent<CharacterController>())
            {
                // Destroy takes effect at the end of the frame, so the CharacterController checks
                // in the loop below still find it and keep the bone colliders from hitting it.
                Destroy(gameObject.GetComponent<CharacterController>());
            }

            // Parts already cut off by destroyBodyPart have a null mesh and are skipped here. The
            // rest become free-falling rigidbodies with no constraints.
            for (int i = 0; i < bodyParts.Length; i++)
            {
                if (bodyParts[i].mesh != null) //Skip GameObjects without mesh(f.ex Headrest on PlayerHead)
                {
                    if (gameObject.GetComponent<CharacterController>()) { Physics.IgnoreCollision(bodyParts[i].bone.GetComponent<Collider>(), gameObject.GetComponent<CharacterController>()); }
                    bodyParts[i].bone.GetComponent<Rigidbody>().useGravity = true;
                    bodyParts[i].bone.GetComponent<Rigidbody>().isKinematic = false;
                    bodyParts[i].bone.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
                }
            }

            //Release Weapon
            if (gameObject.GetComponentInChildren<Weapon>())
            {
                // Called a second time because the character can hold two Weapon children; each
                // reset detaches one of them.
                gameObject.GetComponentInChildren<Weapon>().resetWeapon();
                if (gameObject.GetComponentInChildren<Weapon>())
                {
                    gameObject.GetComponentInChildren<Weapon>().resetWeapon();
                }

            }

            //Release Shield
            if (gameObject.GetComponentInChildren<Shield>())
            {
                gameObject.GetComponentInChildren<Shield>().resetShield();
            }

            //Destroy Unit Class; Stop Follow/Defend/Escort etc...
            if (gameObject.GetComponent<Unit>())
            {
                Destroy(gameObject.GetComponent<Unit>());
            }

            // Listeners run after weapons, shield and Unit have been released but before the
            // object is scheduled for removal.
            if (onCreateCompleteRagdoll != null) { onCreateCompleteRagdoll.Invoke(); }

            //Destroy Ragdol Agents(AI) after set time
            Destroy(gameObject, Random.Range(20f, 30f));

            if (gameObject.GetComponent<Rider_AI>()) { Destroy(gameObject.GetComponent<Rider_AI>()); }

        }
    }

    public void destroyBodyPart(GameObject part)
    {
        //Create Ragdoll if dismemberment settings are deactivated
        if (!Settings.dismemberment)
        {
            // With dismemberment off, a hit on any part ends in a full ragdoll.
            createCompleteRagdoll();
        }
         else
        {
            //Create Broken Ragdol, disassemble body part that was hit
            for (int i = 0; i < bodyParts.Length; i++)
            {
                // Only the first entry whose bone matches, that can be removed and that is not
                // already detached (null mesh) is handled; the break below ends the search.
                if (bodyParts[i].bone == part && bodyParts[i].removeable && bodyParts[i].mesh != null)
                {
                    //Show Body Parts
                    if (gameObject.GetComponent<CombineSkinnedMeshes>())
                    {
                        gameObject.GetComponent<CombineSkinnedMeshes>().showPartMeshes();
                    }

                    GameObject rbRigidbodyPart = null;
                    // The hit position is read before the bone is unparented. The spray is
                    // attached to the bone's parent so it stays with the body, or to middleBone
                    // when that parent has no Rigidbody.
                    Vector3 pos = bodyParts[i].bone.transform.position;
                    rbRigidbodyPart = bodyParts[i].bone.transform.parent.gameObject;

                    if (!rbRigidbodyPart.GetComponent<Rigidbody>()) //usually resolves in spine, make lower spine rigidbody and confirm blood creation on hit
                    {
                        rbRigidbodyPart = middleBone; //middlebone
                        
                    }

                    //Spawn Blood Splash(Only if blood is enabled in settings)
                    if (Settings.blood)
                    {
                        // The spray takes the hit bone's local rotation and is forced to unit
                        // scale under its new parent.
                        GameObject bloodSplash = Instantiate(bloodParticleSystemPrefab.gameObject);
                        bloodSplash.transform.position = pos;
                        bloodSplash.transform.SetParent(rbRigidbodyPart.transform);
                        bloodSplash.transform.localRotation = part.transform.localRotation;
                        bloodSplash.transform.localScale = new Vector3(1, 1, 1);
                        bloodSplash.GetComponent<ParticleSystemRenderer>().sharedMaterial = bloodParticleSystemMaterial;

                        if (destroyBlood)
                        {
                            Destroy(bloodSplash, Random.Range(10f, 20f));
                        }
                    }

                    //Create and set timer Variable
                        bodyParts[i].mesh.transform.SetParent(null);
                        // Mesh and bone move to the scene root and share one random lifetime of
                        // 20–30 seconds, so both disappear together.
                        bodyParts[i].bone.transform.SetParent(null);

                        float partDestroyTime = Random.Range(20f, 30f);

                        Destroy(bodyParts[i].mesh, partDestroyTime);
                        Destroy(bodyParts[i].bone, partDestroyTime);
                    



                    if (gameObject.GetComponent<CharacterController>()) { Physics.IgnoreCollision(bodyParts[i].bone.GetComponent<Collider>(), gameObject.GetComponent<CharacterController>()); }
                    bodyParts[i].bone.GetComponent<Rigidbody>().useGravity = true;
                    bodyParts[i].bone.GetComponent<Rigidbody>().isKinematic = false;
                    bodyParts[i].bone.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
                    // Removing the joint is what lets the limb separate from the body instead of
                    // hanging from it.
                    if (bodyParts[i].bone.GetComponent<CharacterJoint>())
                    {
                        Destroy(bodyParts[i].bone.GetComponent<CharacterJoint>()); //Destroy Character Joint
                    }


                    // A weapon held by the cut limb: if ignoreOtherWeaponHit is set, only its
                    // Weapon component is destroyed and the object stays; otherwise resetWeapon
                    // releases it.
                    if (bodyParts[i].bone.GetComponentInChildren<Weapon>())
                    {
                        if (bodyParts[i].bone.GetComponentInChildren<Weapon>().ignoreOtherWeaponHit)
                        {
                            //Destroy Weapon if possible, collider could still be logn enough if destroyBodyParts = false
                            Destroy(bodyParts[i].bone.GetComponentInChildren<Weapon>());
                        }
                        else
                        {
                            bodyParts[i].bone.GetComponentInChildren<Weapon>().resetWeapon();
                        }

                    }

                    if (bodyParts[i].bone.GetComponentInChildren<Shield>())
                    {
                        bodyParts[i].bone.GetComponentInChildren<Shield>().resetShield();
                    }

                    //Remove Armor Colliders
                    Armor[] armorPart = bodyParts[i].bone.GetComponentsInChildren<Armor>();
                    for (int k = 0; k < armorPart.Length; k++)
                    {
                        if (armorPart[k].GetComponent<MeshCollider>()) { Destroy(armorPart[k].GetComponent<MeshCollider>()); }
                        if (armorPart[k].GetComponent<Rigidbody>()) { Destroy(armorPart[k].GetComponent<Rigidbody>()); }
                    }
                    // Clearing mesh marks the part as removed, so later hits on it and the ragdoll
                    // loop skip it.
                    bodyParts[i].mesh = null;

                    //Gameobjects have to look like Dummy_Prefab Setting!, ignoreColliders have an[IgnoreAnimation] tag at the end!
                    if (bodyParts[i].bone.transform.childCount > 0) //Spine_Lower/Hips
                    {
                        // Walks down the chain of first children. Each child with a Rigidbody is
                        // loosened, gets [IgnoreAnimation] appended to its name, and has its own
                        // mesh unparented. The walk stops at a child without a Rigidbody or at the
                        // end of the chain, and branches past child 0 are never visited.
                        GameObject nextObject = bodyParts[i].bone.transform.GetChild(0).gameObject;

                        while (nextObject != null && nextObject.GetComponent<Rigidbody>())
                        {
                            if (gameObject.GetComponent<CharacterController>()) { Physics.IgnoreCollision(nextObject.GetComponent<Collider>(), gameObject.GetComponent<CharacterController>()); }
                            nextObject.name += "[IgnoreAnimation]";
                            nextObject.GetComponent<Rigidbody>().useGravity = true;
                            nextObject.GetComponent<Rigidbody>().isKinematic = false;
                            nextObject.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;

                            for (int k = 0; k < bodyParts.Length; k++)
                            {
                                if (nextObject == bodyParts[k].bone)
                                {
                                    if (bodyParts[k].mesh != null)
                                    {
                                        bodyParts[k].mesh.transform.SetParent(null);
                                    }
                                }
                            }

                            if (nextObject.transform.childCount > 0)
                            {
                                if (nextObject.transform.GetChild(0))
                                {
                                    nextObject = nextObject.transform.GetChild(0).gameObject;
                                }
                            }
                            else
                            {
                                nextObject = null;
                            }
                        }
                    }

                    break;

                }

            }

        }

    }

    public void createBloodSplash(GameObject part, Vector3 localHitPoint)
    {
    }

    void Update()
    {
    }
}
