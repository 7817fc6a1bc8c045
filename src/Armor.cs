using UnityEngine;

/// <summary>
/// Represents an armor piece in the campaign level.
/// </summary>
public class Armor : MonoBehaviour {
    /// <summary>
    /// The default local position when this armor object has a parent.
    /// </summary>
    public Vector3 defaultPosition;
    /// <summary>
    /// The default local rotation when this armor object has a parent.
    /// </summary>
    public Vector3 defaultRotation;

    /// <summary>
    /// Places the armor at its default local position and rotation when it has a parent.
    /// </summary>
    void Start() {
        // Only parented armor is snapped; a loose piece keeps its scene placement.
        if (gameObject.transform.parent != null) {
            gameObject.transform.localPosition = defaultPosition;
            gameObject.transform.localRotation = Quaternion.Euler(defaultRotation);
        }
    }

    /// <summary>
    /// The damage multiplier of the cut weapon when an armor is able to deflect the attack.
    /// </summary>
    public const float cutWeaponMultiplier = .3f;
    /// <summary>
    /// The damage multiplier of the hit weapon when an armor is able to deflect the attack.
    /// </summary>
    public const float hitWeaponMultiplier = .75f;
}
