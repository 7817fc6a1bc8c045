/*
 * Scrolls the map camera along x by the horizontal input axis, clamped between minPos.x and
 * maxPos.x, and on a left click over a collider whose parents hold an unlocked CampaignLevelNode
 * opens that node's preview through the scene's CampaignLevelSelection.
 */
using UnityEngine;

public class CampaignLevelSelectionCamera : MonoBehaviour {
    public Vector3 minPos;
    public Vector3 maxPos;

    const float speed = 1f;

    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {
        //Clamp the camera
        var p = gameObject.transform.position;
        // The step is per frame: at full axis input the camera moves speed units every frame, and
        // y and z are never changed.
        p.x += Input.GetAxis("Horizontal") * speed;
        if (p.x < minPos.x) { p.x = minPos.x; }
        if (p.x > maxPos.x) { p.x = maxPos.x; }
        gameObject.transform.position = p;

        //Check Input
        RaycastHit hit;
        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 1000f)){
            if (Input.GetKeyDown(KeyCode.Mouse0)) {
                if(hit.transform.GetComponentInParent<CampaignLevelNode>() != null && !hit.transform.GetComponentInParent<CampaignLevelNode>().locked)
                    FindObjectOfType<CampaignLevelSelection>().Play(hit.transform.GetComponentInParent<CampaignLevelNode>());
            }
        }
    }
}
