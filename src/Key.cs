using UnityEngine;

public class Key : MonoBehaviour {
    void Update() {
        CharacterMovementController player = FindObjectOfType<CharacterMovementController>();
        // Pickup radius is 2 units around the player found each frame.
        if (player != null && Vector3.Distance(gameObject.transform.position, player.transform.position) < 2) {
            player.gameObject.AddComponent<KeyOwner>();

            //show the "blue key" notice if its a campaign level
            try {
                FindObjectOfType<HUD>().showKeyNotice();
            } catch { }

            Destroy(gameObject);
        }
    }
}
