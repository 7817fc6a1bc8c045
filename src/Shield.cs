/*
 * Shield carried by a unit. Start snaps it into its hold pose and recolours it for blue units.
 * OnCollisionEnter puts other units' weapons on a damage cooldown. resetShield drops it as a free
 * physics object that destroys itself after 50 to 60 seconds unless pickedUpShield cancels that.
 */
using UnityEngine;
using UnityEngine.UI;

public class Shield : MonoBehaviour
{
    public Vector3 defaultHoldPosition;
    public Vector3 defaultHoldRotation;

    public Vector3 aimHoldPosition;
    public Vector3 aimHoldRotation;

    //	The time in until the weapon will be removed, after entering the damage trigger, so that it cannot damage anyone while colliding with a model
    private const float weaponDeactivateTime = 0.3f;

    // Use this for initialization
    void Start()
    {
        // Pose and material are applied only when the shield starts with a parent. A loose shield
        // keeps its own transform.
        if (gameObject.transform.parent != null)
        {
            gameObject.transform.localPosition = defaultHoldPosition;

            gameObject.transform.localRotation = Quaternion.Euler(defaultHoldRotation);

            if (gameObject.transform.root.GetComponent<Unit>() != null && gameObject.transform.root.GetComponent<Unit>().unitType == Unit.UnitType.Blue)
            {
                // Replaces material slot 1, so the renderer needs at least two materials. The
                // edited array is assigned back to this renderer only.
                Material[] materials = gameObject.GetComponent<Renderer>().sharedMaterials;
                materials[1] = Resources.Load<Material>("Materials/BlueShield_Material");
                gameObject.GetComponent<Renderer>().sharedMaterials = materials;
            }
        }
    }


    /////////////////////////////////////////////////////
    //	Method for doing the Collision check of the shield
    /////////////////////////////////////////////////////
    void OnCollisionEnter(Collision col)
    {
        if (col.gameObject.GetComponent<Weapon>() != null)
        {
            // Weapons under the same root object as the shield, meaning its carrier's own, are
            // ignored.
            if (gameObject.transform.root != null && col.gameObject.GetComponent<Weapon>().transform.root != null && col.gameObject.GetComponent<Weapon>().transform.root == gameObject.transform.root)
            {
                return;
            }

            // Every other weapon gets the 0.3 second cooldown, and a clash sound plays at the
            // first contact point.
            col.gameObject.GetComponent<Weapon>().addDamageCooldown(weaponDeactivateTime);

            SoundEffectController.playSoundEffect(SoundEffectController.EffectType.Sword_Sword, col.contacts[0].point, 1);
        }
    }

    public void resetShield()
    {
        gameObject.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
        gameObject.GetComponent<Rigidbody>().useGravity = true;
        gameObject.GetComponent<Rigidbody>().isKinematic = false;
        gameObject.transform.SetParent(null);

        // Schedules self-destruction after a random delay between 50 and 60 seconds.
        Invoke("DestroyShield", Random.Range(50.0f, 60.0f));
    }

    public void pickedUpShield()
    {
        // Cancels the pending destroy so a picked-up shield is kept.
        CancelInvoke("DestroyShield");
    }

    void DestroyShield()
    {
        Destroy(gameObject);
    }
}
