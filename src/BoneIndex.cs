using UnityEngine;

/// <summary>
/// This classes is a wrapper class for the bone index of a unit.
/// </summary>
public class BoneIndex : MonoBehaviour {
    /// <summary>
    /// The bone index. -1 is invalid.
    /// </summary>
    public int index = -1;
}
