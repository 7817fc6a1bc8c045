using UnityEngine;

/// <summary>
/// This class implies that the attacthed player has a key to complete the campaign level.
/// It is a wrapper for the key collection class, nothing more.
/// </summary>
public class KeyOwner : MonoBehaviour {
    void Update() {
        //if this component exists at a unit, the unit died and has to drop the key
        if (gameObject.GetComponent<Unit>() == null) {
            Vector3 pos = gameObject.transform.position;
            pos.y++;
            Instantiate(Resources.Load<GameObject>(keyPrefabPath), pos, Quaternion.identity);
            // Only this component is removed, so the key drops exactly once.
            Destroy(this);
        }
    }

    /// <summary>
    /// Represents the prefab path of the key prefab that has to dropped upon death.
    /// </summary>
    static readonly string keyPrefabPath = "Prefabs/CampaignKey";
}
