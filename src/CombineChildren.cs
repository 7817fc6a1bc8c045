using UnityEngine;

public class CombineChildren : MonoBehaviour {

    /// Combine children meshes.

    void Start() {
        // Find all child meshes and combine them
        CombineInstance[] combine = new CombineInstance[transform.childCount];

        for (int i = 0; i < combine.Length; i++) {

            combine[i].mesh = transform.GetChild(i).GetComponent<MeshFilter>().sharedMesh;
            // Maps each child's vertices from world space into this object's local space, so the
            // merged mesh keeps the children where they were.
            combine[i].transform = transform.worldToLocalMatrix * transform.GetChild(i).transform.localToWorldMatrix;

            //disable old child
            transform.GetChild(i).gameObject.SetActive(false);
        }

        transform.gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh();
        transform.gameObject.GetComponent<MeshFilter>().sharedMesh.CombineMeshes(combine);
        // Every child is drawn with one material, child 0's; it needs at least one child carrying
        // a MeshRenderer.
        transform.gameObject.AddComponent<MeshRenderer>().sharedMaterial = transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial; //Get Material from one of the other meshes
    }
}
