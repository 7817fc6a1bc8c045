// Stand-in for Unity: rendering, camera, audio, particles (plain data, no drawing).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// ---- camera ----

	/// <summary>A plain perspective camera: projects with fieldOfView (vertical) and the aspect of Screen; draws nothing.</summary>
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;

		/// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
		public static Camera main
		{
			get
			{
				foreach (Component c in Engine.liveComponents)
				{
					if (c is Camera cam && !cam.destroyed && cam.isActiveAndEnabled && cam.gameObject.CompareTag("MainCamera"))
					{
						return cam;
					}
				}
				return null;
			}
		}

		public float aspect
		{
			get { return (float)Screen.width / Screen.height; }
		}

		public void Render()
		{
		}

		float halfHeight
		{
			get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }
		}

		/// <summary>Screen pixel (0,0 bottom-left) to a ray from the near plane through that pixel.</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			float nx = position.x / Screen.width * 2f - 1f;
			float ny = position.y / Screen.height * 2f - 1f;
			Vector3 local = new Vector3(nx * halfHeight * aspect, ny * halfHeight, 1f);
			Quaternion rot = transform.rotation;
			return new Ray(transform.position + rot * (local * nearClipPlane), rot * local);
		}

		/// <summary>World point to screen pixels; z is the distance along the camera's forward axis.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float z = local.z;
			float nx = local.x / (z * halfHeight * aspect);
			float ny = local.y / (z * halfHeight);
			return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, z);
		}
	}

	// ---- meshes ----

	public struct BoneWeight
	{
		public int boneIndex0;
		public int boneIndex1;
		public int boneIndex2;
		public int boneIndex3;
	}

	public struct CombineInstance
	{
		public Mesh mesh;
		public Matrix4x4 transform;
	}

	/// <summary>Real mesh data. Arrays are copied in and out, as Unity does, so the stored ones are never changed in place.</summary>
	public sealed class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];
		int[] tris = new int[0];
		Vector3[] norms = new Vector3[0];
		Vector4[] tans = new Vector4[0];
		Vector2[] uvs = new Vector2[0];
		BoneWeight[] weights = new BoneWeight[0];
		Matrix4x4[] poses = new Matrix4x4[0];
		Bounds meshBounds;

		public Mesh()
		{
			name = "";
		}

		/// <summary>The stored vertices and triangles without a copy (for colliders).</summary>
		internal Vector3[] vertexData
		{
			get { return verts; }
		}

		internal int[] triangleData
		{
			get { return tris; }
		}

		public Vector3[] vertices
		{
			get { return (Vector3[])verts.Clone(); }
			set
			{
				verts = copy(value);
				RecalculateBounds();
			}
		}

		public int[] triangles
		{
			get { return (int[])tris.Clone(); }
			set { tris = copy(value); }
		}

		public Vector3[] normals
		{
			get { return (Vector3[])norms.Clone(); }
			set { norms = copy(value); }
		}

		public Vector4[] tangents
		{
			get { return (Vector4[])tans.Clone(); }
			set { tans = copy(value); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])uvs.Clone(); }
			set { uvs = copy(value); }
		}

		public BoneWeight[] boneWeights
		{
			get { return (BoneWeight[])weights.Clone(); }
			set { weights = copy(value); }
		}

		public Matrix4x4[] bindposes
		{
			get { return (Matrix4x4[])poses.Clone(); }
			set { poses = copy(value); }
		}

		public Bounds bounds
		{
			get { return meshBounds; }
		}

		static T[] copy<T>(T[] value)
		{
			return value == null ? new T[0] : (T[])value.Clone();
		}

		public void RecalculateBounds()
		{
			if (verts.Length == 0)
			{
				meshBounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Bounds b = new Bounds(verts[0], Vector3.zero);
			foreach (Vector3 v in verts)
			{
				b.Encapsulate(v);
			}
			meshBounds = b;
		}

		/// <summary>
		/// Concatenates the meshes into this one: vertices through each instance's transform (a default
		/// CombineInstance has the zero matrix, as in Unity), normals and tangents turned with it, uv
		/// copied, triangles re-indexed. A channel missing in one mesh but present in another is padded
		/// with zeros. Everything is merged into one submesh.
		/// </summary>
		public void CombineMeshes(CombineInstance[] combine)
		{
			bool hasNormals = false, hasTangents = false, hasUv = false;
			foreach (CombineInstance ci in combine)
			{
				if (ci.mesh != null)
				{
					hasNormals |= ci.mesh.norms.Length > 0;
					hasTangents |= ci.mesh.tans.Length > 0;
					hasUv |= ci.mesh.uvs.Length > 0;
				}
			}
			List<Vector3> v = new List<Vector3>();
			List<Vector3> n = new List<Vector3>();
			List<Vector4> t = new List<Vector4>();
			List<Vector2> u = new List<Vector2>();
			List<int> tri = new List<int>();
			for (int i = 0; i < combine.Length; i++)
			{
				Mesh m = combine[i].mesh;
				if (m == null)
				{
					Debug.LogError("Combine mesh instance " + i + " is null.");
					continue;
				}
				Matrix4x4 matrix = combine[i].transform;
				Matrix4x4 inv = matrix.inverse;
				int offset = v.Count;
				int count = m.verts.Length;
				for (int k = 0; k < count; k++)
				{
					v.Add(matrix.MultiplyPoint3x4(m.verts[k]));
					if (hasNormals)
					{
						n.Add(k < m.norms.Length ? normalTransform(inv, m.norms[k]) : Vector3.zero);
					}
					if (hasTangents)
					{
						if (k < m.tans.Length)
						{
							Vector4 s = m.tans[k];
							Vector3 d = matrix.MultiplyVector(new Vector3(s.x, s.y, s.z)).normalized;
							t.Add(new Vector4(d.x, d.y, d.z, s.w));
						}
						else
						{
							t.Add(new Vector4(0f, 0f, 0f, 0f));
						}
					}
					if (hasUv)
					{
						u.Add(k < m.uvs.Length ? m.uvs[k] : Vector2.zero);
					}
				}
				foreach (int index in m.tris)
				{
					tri.Add(index + offset);
				}
			}
			verts = v.ToArray();
			norms = n.ToArray();
			tans = t.ToArray();
			uvs = u.ToArray();
			tris = tri.ToArray();
			weights = new BoneWeight[0];
			poses = new Matrix4x4[0];
			RecalculateBounds();
		}

		/// <summary>A normal goes through the inverse transpose of the matrix, so non-uniform scale keeps it perpendicular.</summary>
		static Vector3 normalTransform(Matrix4x4 inv, Vector3 d)
		{
			return new Vector3(inv.m00 * d.x + inv.m10 * d.y + inv.m20 * d.z, inv.m01 * d.x + inv.m11 * d.y + inv.m21 * d.z, inv.m02 * d.x + inv.m12 * d.y + inv.m22 * d.z).normalized;
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		[NonSerialized] bool ownsMesh;

		/// <summary>As in Unity: the first read makes this filter its own copy of the shared mesh (or a new mesh if none).</summary>
		public Mesh mesh
		{
			get
			{
				if (sharedMesh == null)
				{
					sharedMesh = new Mesh();
					ownsMesh = true;
				}
				else if (!ownsMesh)
				{
					Mesh copy = (Mesh)sharedMesh.shallowCopy();
					copy.name = sharedMesh.name + " Instance";
					sharedMesh = copy;
					ownsMesh = true;
				}
				return sharedMesh;
			}
			set
			{
				sharedMesh = value;
				ownsMesh = true;
			}
		}
	}

	// ---- materials and textures ----

	public sealed class Shader : Object
	{
		Shader()
		{
		}

		/// <summary>Every name is found: art is blank.</summary>
		public static Shader Find(string name)
		{
			Shader shader = new Shader();
			shader.name = name;
			return shader;
		}
	}

	public class Material : Object
	{
		public Material(Shader shader)
		{
			name = "";
		}

		/// <summary>Art is blank: no material carries a texture.</summary>
		public Texture GetTexture(string propertyName)
		{
			return null;
		}
	}

	public enum TextureFormat
	{
		RGBA32 = 4,
		ARGB32 = 5
	}

	public class Texture : Object
	{
		internal int textureWidth;
		internal int textureHeight;

		public int width
		{
			get { return textureWidth; }
		}

		public int height
		{
			get { return textureHeight; }
		}
	}

	/// <summary>Pixels kept as data, bottom row first as in Unity; nothing is ever rendered, so what is read is blank.</summary>
	public class Texture2D : Texture
	{
		Color32[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			name = "";
			textureWidth = width;
			textureHeight = height;
			pixels = new Color32[width * height];
		}

		/// <summary>Copies the rect of the active RenderTexture (or the screen) to (destX, destY); both are blank.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			int sourceWidth = RenderTexture.active != null ? RenderTexture.active.width : Screen.width;
			int sourceHeight = RenderTexture.active != null ? RenderTexture.active.height : Screen.height;
			int x0 = (int)source.x, y0 = (int)source.y;
			for (int y = 0; y < (int)source.height; y++)
			{
				for (int x = 0; x < (int)source.width; x++)
				{
					int tx = destX + x, ty = destY + y;
					bool inSource = x0 + x >= 0 && x0 + x < sourceWidth && y0 + y >= 0 && y0 + y < sourceHeight;
					if (inSource && tx >= 0 && tx < textureWidth && ty >= 0 && ty < textureHeight)
					{
						pixels[ty * textureWidth + tx] = new Color32(0, 0, 0, 0);
					}
				}
			}
		}

		public void Apply()
		{
		}

		public byte[] EncodeToPNG()
		{
			return Png.encode(textureWidth, textureHeight, pixels);
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;

		public RenderTexture(int width, int height, int depth)
		{
			name = "";
			textureWidth = width;
			textureHeight = height;
		}
	}

	public sealed class Sprite : Object
	{
		Sprite()
		{
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			Sprite sprite = new Sprite();
			sprite.name = "";
			return sprite;
		}
	}

	// ---- renderers ----

	/// <summary>Holds its materials and enabled flag; draws nothing.</summary>
	public class Renderer : Component
	{
		public bool enabled = true;
		Material[] materialList = new Material[0];

		public Material sharedMaterial
		{
			get { return materialList.Length > 0 ? materialList[0] : null; }
			set
			{
				if (materialList.Length == 0)
				{
					materialList = new Material[1];
				}
				materialList[0] = value;
			}
		}

		/// <summary>A copy of the array, as in Unity: set it back to change it.</summary>
		public Material[] sharedMaterials
		{
			get { return (Material[])materialList.Clone(); }
			set { materialList = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		/// <summary>The world-space box around the mesh (the MeshFilter's, or the skinned mesh).</summary>
		public Bounds bounds
		{
			get
			{
				Mesh m = this is SkinnedMeshRenderer s ? s.sharedMesh : GetComponent<MeshFilter>()?.sharedMesh;
				if (m == null)
				{
					return new Bounds(transform.position, Vector3.zero);
				}
				Matrix4x4 world = transform.localToWorldMatrix;
				Bounds local = m.bounds;
				Vector3 lo = local.min, hi = local.max;
				Bounds result = new Bounds(world.MultiplyPoint3x4(lo), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					result.Encapsulate(world.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
				}
				return result;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
		public Transform[] bones = new Transform[0];
		public bool updateWhenOffscreen;
	}

	public class ParticleSystemRenderer : Renderer
	{
	}

	public class TrailRenderer : Renderer
	{
	}

	public class TextMesh : Component
	{
		public string text = "";
		public Color color = Color.white;
		public int fontSize;
	}

	public class Cloth : Component
	{
		public Vector3 randomAcceleration;
	}

	// ---- particles ----

	/// <summary>No particles, and no script asks whether one plays: Play and Stop do nothing.</summary>
	public class ParticleSystem : Component
	{
		public bool playOnAwake = true;
		public bool loop = true;

		public void Play()
		{
		}

		public void Stop()
		{
		}
	}

	// ---- audio ----

	public enum AudioRolloffMode
	{
		Linear
	}

	/// <summary>A blank clip: only a name and a length.</summary>
	public sealed class AudioClip : Object
	{
		float clipLength;

		AudioClip()
		{
		}

		public float length
		{
			get { return clipLength; }
		}

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip.clipLength = frequency > 0 ? (float)lengthSamples / frequency : 0f;
			return clip;
		}
	}

	/// <summary>
	/// Plays as state only: isPlaying holds until the clip's length has passed (audio runs in real
	/// time, so unscaled time, as in Unity), or forever when looping. It plays on enable (Unity's
	/// playOnAwake, which no script turns off); disabling stops it.
	/// </summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public AudioRolloffMode rolloffMode;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		float volumeValue = 1f;
		float spatialBlendValue;
		[NonSerialized] bool playing;
		[NonSerialized] float startedAt;

		public float volume
		{
			get { return volumeValue; }
			set { volumeValue = Mathf.Clamp01(value); }
		}

		public float spatialBlend
		{
			get { return spatialBlendValue; }
			set { spatialBlendValue = Mathf.Clamp01(value); }
		}

		public bool isPlaying
		{
			get { return playing && clip != null && (loop || Time.unscaledTime - startedAt < clip.length); }
		}

		public void Play()
		{
			if (!isActiveAndEnabled)
			{
				Debug.LogWarning("Can not play a disabled audio source");
				return;
			}
			playing = clip != null;
			startedAt = Time.unscaledTime;
		}

		public void Stop()
		{
			playing = false;
		}

		void OnEnable()
		{
			Play();
		}

		void OnDisable()
		{
			playing = false;
		}
	}

	public class AudioChorusFilter : Behaviour
	{
		public float wetMix1 = 0.5f;
		public float wetMix2 = 0.5f;
		public float wetMix3 = 0.5f;
	}
}

namespace UnityEngine.AI
{
	// The scripts have `using UnityEngine.AI;` but use none of its types; this keeps the namespace.
	internal static class NavigationPlaceholder
	{
	}
}
