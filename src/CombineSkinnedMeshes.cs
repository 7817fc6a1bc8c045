/*
 * Merges every SkinnedMeshRenderer found under this object into one skinned mesh when the game
 * starts. Start stores the part renderers in partMeshRenderer and the merged renderer in
 * combinedMeshRenderer. combineMeshes hides each part and adds a new SkinnedMeshRenderer to this
 * object. showPartMeshes reads both fields to switch back to the separate parts, so it needs Start
 * to have run first.
 */
using UnityEngine;

public class CombineSkinnedMeshes : MonoBehaviour
{

	public Material material;
	[HideInInspector] public SkinnedMeshRenderer combinedMeshRenderer;
	public SkinnedMeshRenderer[] partMeshRenderer;
	public bool optimizeMesh = true;
	// Use this for initialization
	void Start ()
	{
		partMeshRenderer = gameObject.GetComponentsInChildren<SkinnedMeshRenderer> ();
		combinedMeshRenderer = combineMeshes (partMeshRenderer);

	}

	/// <summary>
	/// Reactivates every part object and disables the merged renderer, which reverses the
	/// visibility change that combineMeshes makes.
	/// </summary>
	public void showPartMeshes ()
	{

		for (int meshInd = 0; meshInd < partMeshRenderer.Length; meshInd++) {
			partMeshRenderer [meshInd].gameObject.SetActive (true);
		}
		combinedMeshRenderer.enabled = false;
	}

	/// <summary>
	/// Works in three passes: it counts array sizes, then joins the bone data, then joins the
	/// geometry. It needs at least one renderer, because smr[0] is read near the end.
	/// </summary>
	private SkinnedMeshRenderer combineMeshes (SkinnedMeshRenderer[] smr)
	{
		int numVerts = 0;
		int numNormals = 0;
		int numTangents = 0;
		int numTris = 0;
		int numUVs = 0;
		int numBones = 0;
		int numbindPoses = 0;
		int numBoneWeights = 0;
		int numRenderers = 0;

		for (var i = 0; i < smr.Length; i++) {
			numVerts += smr [i].sharedMesh.vertices.Length;
			numNormals += smr [i].sharedMesh.normals.Length;
			numTangents += smr [i].sharedMesh.tangents.Length;
			numTris += smr [i].sharedMesh.triangles.Length;
			numUVs += smr [i].sharedMesh.uv.Length;
			numBones += smr [i].bones.Length;
			numbindPoses += smr [i].sharedMesh.bindposes.Length;
			numBoneWeights += smr [i].sharedMesh.boneWeights.Length;
			numRenderers += 1;
		}

		// Slots 0, 1 and 2 are separate write cursors into bones, boneWeights and bindPoses.
		int[] indices = new int[3];
		Transform[] bones = new Transform[numBones];
		BoneWeight[] boneWeights = new BoneWeight[numBoneWeights];
		Matrix4x4[] bindPoses = new Matrix4x4[numbindPoses];
		Texture2D[] textures = new Texture2D[numRenderers];

		int boneOffset = 0;

		for (int s = 0; s < smr.Length; s++) {
			//bones Array
			for (int b = 0; b < smr [s].bones.Length; b++) {
				bones [indices [0]] = smr [s].bones [b];
				indices [0] += 1;
			}
			//boneWeights Array
			for (int bw = 0; bw < smr [s].sharedMesh.boneWeights.Length; bw++) {
				boneWeights [indices [1]] = smr [s].sharedMesh.boneWeights [bw];
				// Shifts each weight's bone index into the joined bones array. For example, if the
				// first part had 30 bones, index 2 in the second part becomes 32.
				boneWeights [indices [1]].boneIndex0 += boneOffset;
				boneWeights [indices [1]].boneIndex1 += boneOffset;
				boneWeights [indices [1]].boneIndex2 += boneOffset;
				boneWeights [indices [1]].boneIndex3 += boneOffset;
				indices [1] += 1;
			}
			//bindPoses Array
			for (int bp = 0; bp < smr [s].sharedMesh.bindposes.Length; bp++) {
				bindPoses [indices [2]] = smr [s].sharedMesh.bindposes [bp];
				indices [2] += 1;
			}
			// Adds this part's bone count so the next part's weights point past every bone copied
			// so far.
			boneOffset = boneOffset + smr [s].bones.Length;
		}

		Vector3[] verts = new Vector3[numVerts];
		Vector3[] normals = new Vector3[numNormals];
		Vector4[] tangents = new Vector4[numTangents];
		int[] tris = new int[numTris];
		Vector2[] uvs = new Vector2[numUVs];


		int v = 0;
		int n = 0;
		int nm = 0;
		int tr = 0;
		int uv = 0;
		int rend = 0;

		foreach (SkinnedMeshRenderer r in smr) {
			for (int i = 0; i < r.sharedMesh.triangles.Length; i++) {
				// Adds v, the number of vertices copied from earlier parts, before this part's
				// vertices are added. For example, if the first mesh has 100 vertices, index 0 in
				// the second mesh becomes 100.
				tris [tr++] = r.sharedMesh.triangles [i] + v;
			}
			for (int vert = 0; vert < r.sharedMesh.vertices.Length; vert++) {
				verts [v++] = r.sharedMesh.vertices [vert];
			}
			for (int norm = 0; norm < r.sharedMesh.normals.Length; norm++) {
				normals [n++] = r.sharedMesh.normals [norm];
			}
			for (int tan = 0; tan < r.sharedMesh.tangents.Length; tan++) {
				tangents [nm++] = r.sharedMesh.tangents [tan];
			}
			for (int u = 0; u < r.sharedMesh.uv.Length; u++) {
				uvs [uv++] = r.sharedMesh.uv [u];
			}

			textures [rend] = (Texture2D)r.sharedMaterial.GetTexture ("_MainTex");

			// Deactivates the part so that only the merged renderer draws.
			r.gameObject.SetActive (false);
			rend += 1;
		}

		Mesh m = new Mesh ();
		// Sets vertices before triangles, because Unity checks triangle indices against the mesh's
		// current vertex count.
		m.vertices = verts;
		m.normals = normals;
		m.triangles = tris;
		m.tangents = tangents;
		m.boneWeights = boneWeights;
		m.uv = uvs;
		m.bindposes = bindPoses;

		SkinnedMeshRenderer combinedRenderer = gameObject.AddComponent <SkinnedMeshRenderer> ();

		combinedRenderer.sharedMesh = m;
		combinedRenderer.bones = bones;
		combinedRenderer.updateWhenOffscreen = smr [0].updateWhenOffscreen;
		// Uses the material field rather than any part's own material.
		combinedRenderer.sharedMaterial = material;

		Animator animator = gameObject.GetComponent<Animator> ();
		if (animator != null) {
			// Sets the culling mode to AlwaysAnimate and then back to its earlier value, so the
			// mode is unchanged afterwards.
			AnimatorCullingMode cMode = animator.cullingMode;
			animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
			animator.cullingMode = cMode;
		}
		return combinedRenderer;
	}

}
