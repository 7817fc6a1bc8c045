// Stand-in for Unity: physics (plain, real).
// Box, mesh and character-controller colliders; rigidbodies that fall, take AddForce and
// stop at what they hit (swept, so fast projectiles do not pass through thin things); collision and
// trigger enter/exit messages; CharacterController.Move; Raycast, OverlapSphere, layers and masks.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		Impulse = 1,
		Acceleration = 5
	}

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezeRotationX = 16,
		FreezeRotationY = 32,
		FreezeRotationZ = 64,
		FreezePosition = 14,
		FreezeRotation = 112,
		FreezeAll = 126
	}

	public enum CollisionDetectionMode
	{
		Discrete = 0,
		Continuous = 1,
		ContinuousDynamic = 2
	}

	public enum RigidbodyInterpolation
	{
		Extrapolate = 2
	}

	[Flags]
	public enum CollisionFlags
	{
		None = 0,
		Sides = 1,
		Below = 4
	}

	/// <summary>Layers by a fixed table: Unity's built-in ones and the names the scripts use.</summary>
	public struct LayerMask
	{
		/// <summary>
		/// Unity reads layer names from the project's Tags and Layers settings. This stub always
		/// uses this table, so renaming or adding a layer in the editor has no effect here.
		/// </summary>
		static readonly string[] names =
		{
			"Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
			"TerrainPlane", "PlacementLayer", "Character_MovementCollider", "Character_ArmatureCollider",
			"Weapon_HelpCollider", "Projectile_Collider", "CatapultProjectile_Collider", "HwachaProjectile_Collider"
		};

		/// <summary>The layer's index, or -1 for a name that is not a layer.</summary>
		public static int NameToLayer(string layerName)
		{
			for (int i = 0; i < names.Length; i++)
			{
				if (names[i] != null && names[i] == layerName)
				{
					return i;
				}
			}
			return -1;
		}

		public static int GetMask(params string[] layerNames)
		{
			int m = 0;
			foreach (string n in layerNames)
			{
				int layer = NameToLayer(n);
				if (layer >= 0)
				{
					m |= 1 << layer;
				}
			}
			return m;
		}
	}

	public struct RaycastHit
	{
		Vector3 hitPoint;
		Collider hitCollider;

		internal RaycastHit(Collider collider, Vector3 point)
		{
			hitCollider = collider;
			hitPoint = point;
		}

		public Vector3 point
		{
			get { return hitPoint; }
			set { hitPoint = value; }
		}

		public Rigidbody rigidbody
		{
			get { return hitCollider != null ? hitCollider.attachedRigidbody : null; }
		}

		/// <summary>As in Unity: the rigidbody's transform when the collider has one, else the collider's.</summary>
		public Transform transform
		{
			get
			{
				Rigidbody body = rigidbody;
				if (body != null)
				{
					return body.transform;
				}
				return hitCollider != null ? hitCollider.transform : null;
			}
		}
	}

	public struct ContactPoint
	{
		Vector3 contactPoint;

		internal ContactPoint(Vector3 point)
		{
			contactPoint = point;
		}

		public Vector3 point
		{
			get { return contactPoint; }
		}
	}

	/// <summary>What a script's OnCollisionEnter/Exit is told about the other side.</summary>
	public class Collision
	{
		Collider other;
		Rigidbody otherBody;
		ContactPoint[] points;

		internal Collision(Collider other, Rigidbody otherBody, ContactPoint[] points)
		{
			this.other = other;
			this.otherBody = otherBody;
			this.points = points;
		}

		/// <summary>As in Unity: the other rigidbody's transform when it has one, else the other collider's.</summary>
		public Transform transform
		{
			get { return otherBody != null ? otherBody.transform : other.transform; }
		}

		public GameObject gameObject
		{
			get { return otherBody != null ? otherBody.gameObject : other.gameObject; }
		}

		public ContactPoint[] contacts
		{
			get { return points; }
		}
	}

	public class Collider : Component
	{
		bool enabledFlag = true;
		public bool isTrigger;
		[NonSerialized] internal Shape shape = new Shape();
		[NonSerialized] internal HashSet<int> ignored;
		[NonSerialized] internal Rigidbody body;
		[NonSerialized] internal Transform rootTransform;
		[NonSerialized] internal int layer;
		[NonSerialized] internal bool large;
		[NonSerialized] internal int slot;
		[NonSerialized] internal Vector3 lastMin, lastMax;
		[NonSerialized] internal int lastStep = -10;
		[NonSerialized] internal bool still;
		/// <summary>In the step: 0 no rigidbody, 1 character controller, 2 kinematic rigidbody, 3 moving rigidbody.</summary>
		[NonSerialized] internal int bodyKind;

		public bool enabled
		{
			get { return enabledFlag; }
			set { enabledFlag = value; }
		}

		/// <summary>The nearest Rigidbody on this object or a parent.</summary>
		public Rigidbody attachedRigidbody
		{
			get { return Physics.findBody(this); }
		}

		public Bounds bounds
		{
			get
			{
				updateShape();
				if (shape.kind == Shape.None)
				{
					return new Bounds(transform.position, Vector3.zero);
				}
				return new Bounds((shape.min + shape.max) * 0.5f, shape.max - shape.min);
			}
		}

		/// <summary>Recomputes the world-space shape from the transform.</summary>
		internal void updateShape()
		{
			build(transform.localToWorldMatrix, Physics.findBody(this));
		}

		/// <summary>The world-space shape through the transform's frame; body is the attached rigidbody.</summary>
		internal virtual void build(Matrix4x4 m, Rigidbody body)
		{
			shape.kind = Shape.None;
		}

		internal bool live
		{
			get { return !destroyed && enabledFlag && gameObjectRef != null && gameObject.activeInHierarchy; }
		}

		internal static float length(float x, float y, float z)
		{
			return Mathf.Sqrt(x * x + y * y + z * z);
		}
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override void build(Matrix4x4 m, Rigidbody body)
		{
			Vector3 c0 = new Vector3(m.m00, m.m10, m.m20), c1 = new Vector3(m.m01, m.m11, m.m21), c2 = new Vector3(m.m02, m.m12, m.m22);
			float s0 = c0.magnitude, s1 = c1.magnitude, s2 = c2.magnitude;
			Vector3 ax = s0 > 1e-9f ? c0 / s0 : Vector3.right;
			Vector3 ay = s1 > 1e-9f ? c1 / s1 : Vector3.up;
			Vector3 az = s2 > 1e-9f ? c2 / s2 : Vector3.forward;
			Vector3 half = new Vector3(Mathf.Abs(size.x) * s0 * 0.5f, Mathf.Abs(size.y) * s1 * 0.5f, Mathf.Abs(size.z) * s2 * 0.5f);
			shape.setBox(m.MultiplyPoint3x4(center), ax, ay, az, half);
		}
	}

	/// <summary>A collider made of the mesh's triangles (through the transform, scale included); convex ones,
	/// and any on a moving rigidbody, act as the convex hull of the vertices.</summary>
	public sealed class MeshCollider : Collider
	{
		public Mesh sharedMesh;
		public bool convex;
		[NonSerialized] Mesh gridMesh;
		[NonSerialized] Vector3[] gridVertices;
		[NonSerialized] int[] gridTriangles;
		[NonSerialized] int axisU, axisV, cellsU, cellsV;
		[NonSerialized] float minU, minV, sizeU, sizeV;
		[NonSerialized] int[] cellStart;
		[NonSerialized] int[] cellItems;
		[NonSerialized] int[] stamps;
		[NonSerialized] int stamp;
		[NonSerialized] internal Vector3[] world;
		[NonSerialized] Matrix4x4 worldMatrix;
		[NonSerialized] Matrix4x4 inverseMatrix;
		[NonSerialized] bool worldValid;
		[NonSerialized] Vector3 worldMin, worldMax;
		[NonSerialized] internal List<int> found = new List<int>();

		internal override void build(Matrix4x4 matrix, Rigidbody body)
		{
			Mesh m = sharedMesh;
			if (ReferenceEquals(m, null) || m.destroyed || m.vertexData.Length == 0)
			{
				shape.kind = Shape.None;
				return;
			}
			Vector3[] v = m.vertexData;
			int[] t = m.triangleData;
			if (!ReferenceEquals(m, gridMesh) || !ReferenceEquals(v, gridVertices) || !ReferenceEquals(t, gridTriangles))
			{
				buildGrid(m, v, t);
			}
			if (!worldValid || !same(matrix, worldMatrix))
			{
				if (world == null || world.Length != v.Length)
				{
					world = new Vector3[v.Length];
				}
				Vector3 mn = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), mx = -mn;
				for (int i = 0; i < v.Length; i++)
				{
					Vector3 p = matrix.MultiplyPoint3x4(v[i]);
					world[i] = p;
					mn = Vector3.Min(mn, p);
					mx = Vector3.Max(mx, p);
				}
				worldMin = mn;
				worldMax = mx;
				worldMatrix = matrix;
				inverseMatrix = matrix.inverse;
				worldValid = true;
			}
			shape.mesh = this;
			shape.radius = 0f;
			shape.min = worldMin;
			shape.max = worldMax;
			if (convex || (body != null && !body.isKinematic))
			{
				shape.setConvex(world);
			}
			else
			{
				shape.kind = Shape.Mesh;
			}
		}

		static bool same(Matrix4x4 a, Matrix4x4 b)
		{
			return a.m00 == b.m00 && a.m01 == b.m01 && a.m02 == b.m02 && a.m03 == b.m03
				&& a.m10 == b.m10 && a.m11 == b.m11 && a.m12 == b.m12 && a.m13 == b.m13
				&& a.m20 == b.m20 && a.m21 == b.m21 && a.m22 == b.m22 && a.m23 == b.m23;
		}

		static float axis(Vector3 v, int a)
		{
			return a == 0 ? v.x : a == 1 ? v.y : v.z;
		}

		/// <summary>Buckets the triangles on a grid over the mesh's two widest local axes.</summary>
		void buildGrid(Mesh m, Vector3[] v, int[] t)
		{
			gridMesh = m;
			gridVertices = v;
			gridTriangles = t;
			worldValid = false;
			int count = t.Length / 3;
			Vector3 mn = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), mx = -mn;
			foreach (Vector3 p in v)
			{
				mn = Vector3.Min(mn, p);
				mx = Vector3.Max(mx, p);
			}
			Vector3 ext = mx - mn;
			int small = ext.x <= ext.y && ext.x <= ext.z ? 0 : ext.y <= ext.z ? 1 : 2;
			axisU = small == 0 ? 1 : 0;
			axisV = small == 2 ? 1 : 2;
			int n = Mathf.Clamp((int)Math.Sqrt(count / 2.0) + 1, 1, 128);
			minU = axis(mn, axisU);
			minV = axis(mn, axisV);
			float extU = axis(ext, axisU), extV = axis(ext, axisV);
			cellsU = extU > 1e-6f ? n : 1;
			cellsV = extV > 1e-6f ? n : 1;
			sizeU = extU > 1e-6f ? extU / cellsU : 1f;
			sizeV = extV > 1e-6f ? extV / cellsV : 1f;
			cellStart = new int[cellsU * cellsV + 1];
			stamps = new int[count];
			stamp = 0;
			for (int pass = 0; pass < 2; pass++)
			{
				int[] fill = pass == 1 ? (int[])cellStart.Clone() : null;
				for (int i = 0; i < count; i++)
				{
					int a = t[i * 3], b = t[i * 3 + 1], c = t[i * 3 + 2];
					if (a < 0 || b < 0 || c < 0 || a >= v.Length || b >= v.Length || c >= v.Length)
					{
						continue;
					}
					int u0, u1, v0, v1;
					cellRange(Mathf.Min(axis(v[a], axisU), Mathf.Min(axis(v[b], axisU), axis(v[c], axisU))), Mathf.Max(axis(v[a], axisU), Mathf.Max(axis(v[b], axisU), axis(v[c], axisU))), minU, sizeU, cellsU, out u0, out u1);
					cellRange(Mathf.Min(axis(v[a], axisV), Mathf.Min(axis(v[b], axisV), axis(v[c], axisV))), Mathf.Max(axis(v[a], axisV), Mathf.Max(axis(v[b], axisV), axis(v[c], axisV))), minV, sizeV, cellsV, out v0, out v1);
					for (int cu = u0; cu <= u1; cu++)
					{
						for (int cv = v0; cv <= v1; cv++)
						{
							int cell = cu * cellsV + cv;
							if (pass == 0)
							{
								cellStart[cell + 1]++;
							}
							else
							{
								cellItems[fill[cell]++] = i;
							}
						}
					}
				}
				if (pass == 0)
				{
					for (int c = 0; c < cellsU * cellsV; c++)
					{
						cellStart[c + 1] += cellStart[c];
					}
					cellItems = new int[cellStart[cellsU * cellsV]];
				}
			}
		}

		static void cellRange(float lo, float hi, float origin, float size, int cells, out int first, out int last)
		{
			first = Mathf.Clamp((int)Math.Floor((lo - origin) / size), 0, cells - 1);
			last = Mathf.Clamp((int)Math.Floor((hi - origin) / size), 0, cells - 1);
		}

		/// <summary>Fills found with the triangles whose grid cells meet the world-space box (updateShape first).</summary>
		internal List<int> query(Vector3 mn, Vector3 mx)
		{
			found.Clear();
			if (cellItems == null || !worldValid)
			{
				return found;
			}
			Vector3 lmn = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), lmx = -lmn;
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = new Vector3((i & 1) == 0 ? mn.x : mx.x, (i & 2) == 0 ? mn.y : mx.y, (i & 4) == 0 ? mn.z : mx.z);
				Vector3 p = inverseMatrix.MultiplyPoint3x4(corner);
				lmn = Vector3.Min(lmn, p);
				lmx = Vector3.Max(lmx, p);
			}
			float lu = axis(lmn, axisU), hu = axis(lmx, axisU), lv = axis(lmn, axisV), hv = axis(lmx, axisV);
			if (hu < minU - sizeU || lu > minU + sizeU * (cellsU + 1) || hv < minV - sizeV || lv > minV + sizeV * (cellsV + 1))
			{
				return found;
			}
			int u0, u1, v0, v1;
			cellRange(lu, hu, minU, sizeU, cellsU, out u0, out u1);
			cellRange(lv, hv, minV, sizeV, cellsV, out v0, out v1);
			stamp++;
			if (stamp == int.MaxValue)
			{
				Array.Clear(stamps, 0, stamps.Length);
				stamp = 1;
			}
			for (int cu = u0; cu <= u1; cu++)
			{
				for (int cv = v0; cv <= v1; cv++)
				{
					int cell = cu * cellsV + cv;
					for (int k = cellStart[cell]; k < cellStart[cell + 1]; k++)
					{
						int tri = cellItems[k];
						if (stamps[tri] != stamp)
						{
							stamps[tri] = stamp;
							found.Add(tri);
						}
					}
				}
			}
			return found;
		}

		/// <summary>Puts triangle i (world space) into s.</summary>
		internal void triangle(int i, Shape s)
		{
			s.setTriangle(world[gridTriangles[i * 3]], world[gridTriangles[i * 3 + 1]], world[gridTriangles[i * 3 + 2]]);
		}
	}

	/// <summary>An upright capsule moved by Move: the horizontal motion is kept unless something blocks it,
	/// then it rests on the ground below or falls.</summary>
	public sealed class CharacterController : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		public float stepOffset = 0.3f;

		/// <summary>
		/// Unlike Unity's Move, this one sends no OnControllerColliderHit, and the stub's
		/// controller has no slopeLimit or skinWidth.
		/// </summary>
		public CollisionFlags Move(Vector3 motion)
		{
			return Physics.moveController(this, motion);
		}

		internal override void build(Matrix4x4 m, Rigidbody body)
		{
			float sy = length(m.m01, m.m11, m.m21);
			float sxz = Mathf.Max(length(m.m00, m.m10, m.m20), length(m.m02, m.m12, m.m22));
			float r = Mathf.Abs(radius) * sxz;
			float halfSegment = Mathf.Max(0f, Mathf.Abs(height) * sy * 0.5f - r);
			Vector3 c = m.MultiplyPoint3x4(center);
			shape.setCapsule(c - Vector3.up * halfSegment, c + Vector3.up * halfSegment, r);
		}
	}

	public class Rigidbody : Component
	{
		/// <summary>
		/// Neither this field nor interpolation is read anywhere. Every free body is swept here
		/// whatever its mode, while Unity's default, Discrete, can let a fast body pass through a
		/// thin collider.
		/// </summary>
		public CollisionDetectionMode collisionDetectionMode;
		public RigidbodyInterpolation interpolation;
		bool gravityFlag = true;
		bool kinematicFlag;
		RigidbodyConstraints constraintFlags;
		[NonSerialized] Vector3 massCenter;
		[NonSerialized] internal Vector3 linear;
		[NonSerialized] internal Vector3 force;
		[NonSerialized] internal Vector3 acceleration;
		[NonSerialized] internal Vector3 deltaVelocity;
		[NonSerialized] internal bool sleeping;
		[NonSerialized] internal int restSteps;
		[NonSerialized] internal List<Collider> colliders = new List<Collider>();
		[NonSerialized] internal int slot;
		[NonSerialized] internal int depth;
		[NonSerialized] internal Vector3 startPosition;
		[NonSerialized] internal Quaternion startRotation;

		public bool useGravity
		{
			get { return gravityFlag; }
			set
			{
				gravityFlag = value;
				sleeping = false;
			}
		}

		public bool isKinematic
		{
			get { return kinematicFlag; }
			set
			{
				kinematicFlag = value;
				sleeping = false;
			}
		}

		public RigidbodyConstraints constraints
		{
			get { return constraintFlags; }
			set
			{
				constraintFlags = value;
				sleeping = false;
			}
		}

		public Vector3 velocity
		{
			get { return linear; }
			set
			{
				linear = value;
				sleeping = false;
			}
		}

		/// <summary>
		/// Only stored. Unity uses the centre of mass to turn off-centre forces and contacts into
		/// rotation, but this stub never rotates a body.
		/// </summary>
		public Vector3 centerOfMass
		{
			get { return massCenter; }
			set { massCenter = value; }
		}

		public void AddForce(Vector3 force)
		{
			AddForce(force, ForceMode.Force);
		}

		/// <summary>
		/// The stub keeps no mass. Force goes straight into acceleration and Impulse straight into
		/// velocity, which is what Unity does only for a mass of 1, because Unity divides both by
		/// Rigidbody.mass. Any other mode value, such as Unity's VelocityChange (2), also lands in
		/// the default branch as a velocity change.
		/// </summary>
		public void AddForce(Vector3 force, ForceMode mode)
		{
			switch (mode)
			{
				case ForceMode.Force:
					this.force += force;
					break;
				case ForceMode.Acceleration:
					acceleration += force;
					break;
				default:
					deltaVelocity += force;
					break;
			}
			sleeping = false;
		}

		/// <summary>Moved by physics: not kinematic and not frozen in place.</summary>
		internal bool free
		{
			get { return !kinematicFlag && (constraintFlags & RigidbodyConstraints.FreezePosition) != RigidbodyConstraints.FreezePosition; }
		}
	}

	/// <summary>Kept as data.</summary>
	public class CharacterJoint : Component
	{
		/// <summary>
		/// Nothing reads this flag and no bodies are joined in this stub, unlike Unity, where a
		/// CharacterJoint constrains its rigidbody to the connected one.
		/// </summary>
		public bool enablePreprocessing = true;
	}

	public static class Physics
	{
		const int defaultRaycastLayers = ~(1 << 2);
		/// <summary>A swept shape stops this far before what it hits.</summary>
		internal const float skin = 0.01f;
		/// <summary>Shapes this close count as touching (Unity's default contact offset).</summary>
		const float contactOffset = 0.01f;
		const float friction = 0.6f;
		/// <summary>Candidates for queries between physics steps are taken this much wider (things moved since).</summary>
		const float queryMargin = 1f;

		static Vector3 gravityValue = new Vector3(0f, -9.81f, 0f);
		static readonly int[] layerIgnore = new int[32];

		// The step's snapshot: live colliders with world shapes, filed on a grid over x and z.
		static readonly List<Collider> colliders = new List<Collider>();
		static readonly List<Rigidbody> bodies = new List<Rigidbody>();
		static readonly List<Rigidbody> moving = new List<Rigidbody>();
		static readonly List<int> largeList = new List<int>();
		const float cellSize = 4f;
		static readonly Dictionary<long, int> cellIndex = new Dictionary<long, int>();
		static readonly List<List<int>> cells = new List<List<int>>();
		static int cellCount;
		static int[] seen = new int[0];
		static int seenStamp;
		static float slack;
		static int cacheFrame = -1;
		static int cacheCount = -1;
		static int stepCount;

		static Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();
		static Dictionary<long, Contact> nextContacts = new Dictionary<long, Contact>();
		static List<Contact> contactList = new List<Contact>();
		static List<Contact> nextList = new List<Contact>();
		static readonly List<Contact> entered = new List<Contact>();
		static readonly List<Contact> exited = new List<Contact>();
		static readonly List<Collider> candidates = new List<Collider>();
		static readonly List<Collider> obstacles = new List<Collider>();
		static readonly Shape scratch = new Shape();
		static readonly Shape moved = new Shape();

		sealed class Contact
		{
			internal Collider a;
			internal Collider b;
			internal Vector3 point;
			internal bool trigger;
		}

		public static Vector3 gravity
		{
			get { return gravityValue; }
			set { gravityValue = value; }
		}

		// ---- public API ----

		public static void IgnoreCollision(Collider collider1, Collider collider2)
		{
			if (collider1 == null || collider2 == null)
			{
				return;
			}
			if (collider1.ignored == null)
			{
				collider1.ignored = new HashSet<int>();
			}
			if (collider2.ignored == null)
			{
				collider2.ignored = new HashSet<int>();
			}
			collider1.ignored.Add(collider2.GetInstanceID());
			collider2.ignored.Add(collider1.GetInstanceID());
		}

		public static void IgnoreLayerCollision(int layer1, int layer2)
		{
			if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31)
			{
				return;
			}
			layerIgnore[layer1] |= 1 << layer2;
			layerIgnore[layer2] |= 1 << layer1;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			return raycast(ray.origin, ray.direction, out hitInfo, maxDistance, defaultRaycastLayers);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return raycast(origin, direction, out hitInfo, maxDistance, layerMask);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius)
		{
			return OverlapSphere(position, radius, -1);
		}

		/// <summary>Every live collider (triggers too) on the mask's layers that the sphere touches.</summary>
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
		{
			ensureCache();
			Shape sphere = new Shape();
			sphere.setCapsule(position, position, Mathf.Abs(radius));
			Vector3 margin = Vector3.one * queryMargin;
			queryCache(sphere.min - margin, sphere.max + margin, candidates);
			List<Collider> result = new List<Collider>();
			foreach (Collider c in candidates)
			{
				if (!c.live || (layerMask & (1 << (c.gameObject.layer & 31))) == 0)
				{
					continue;
				}
				c.updateShape();
				if (overlaps(c.shape, sphere.min, sphere.max, 0f) && shapeDistance(sphere, c.shape, 0f) <= 0f)
				{
					result.Add(c);
				}
			}
			// Found cell by cell; handed back in creation order.
			result.Sort((x, y) => x.GetInstanceID().CompareTo(y.GetInstanceID()));
			return result.ToArray();
		}

		// ---- queries ----

		/// <summary>Nearest hit of every live collider on the mask's layers (triggers too, as Unity's default).
		/// A ray that starts inside a capsule or box does not hit it.</summary>
		static bool raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			if (direction.sqrMagnitude < 1e-20f)
			{
				return false;
			}
			Vector3 dir = direction.normalized;
			float best = maxDistance;
			bool found = false;
			List<Component> all = Engine.liveComponents;
			for (int i = 0; i < all.Count; i++)
			{
				Collider c = all[i] as Collider;
				if (ReferenceEquals(c, null) || c.destroyed || !c.enabled || (layerMask & (1 << (c.gameObject.layer & 31))) == 0 || !c.gameObject.activeInHierarchy)
				{
					continue;
				}
				c.updateShape();
				if (rayCollider(c, origin, dir, best, out float t, out _))
				{
					best = t;
					hitInfo = new RaycastHit(c, origin + dir * t);
					found = true;
				}
			}
			return found;
		}

		/// <summary>Ray against one collider's current shape; t in [0, maxT].</summary>
		static bool rayCollider(Collider c, Vector3 o, Vector3 dir, float maxT, out float t, out Vector3 n)
		{
			Shape s = c.shape;
			t = 0f;
			n = Vector3.zero;
			if (s.kind == Shape.None || !rayBox(o, dir, s.min, s.max, maxT))
			{
				return false;
			}
			if (s.kind == Shape.Capsule)
			{
				return Geometry.rayCapsule(o, dir, s.p0, s.p1, s.radius, maxT, out t, out n);
			}
			if (s.kind == Shape.Box)
			{
				return Geometry.rayObb(o, dir, s, maxT, out t, out n);
			}
			MeshCollider mc = s.mesh;
			float enter = 0f, exit = maxT;
			clipToBox(o, dir, s.min, s.max, ref enter, ref exit);
			Vector3 a = o + dir * enter, b = o + dir * exit;
			bool hit = false;
			float best = maxT;
			foreach (int tri in mc.query(Vector3.Min(a, b) - Vector3.one * 1e-3f, Vector3.Max(a, b) + Vector3.one * 1e-3f))
			{
				mc.triangle(tri, scratch);
				if (Geometry.rayTriangle(o, dir, scratch.p0, scratch.p1, scratch.p2, best, out float tt, out Vector3 nn))
				{
					best = tt;
					t = tt;
					n = nn;
					hit = true;
				}
			}
			return hit;
		}

		static bool rayBox(Vector3 o, Vector3 dir, Vector3 mn, Vector3 mx, float maxT)
		{
			float enter = 0f, exit = maxT;
			return clipToBox(o, dir, mn, mx, ref enter, ref exit);
		}

		/// <summary>Narrows [enter, exit] to the part of the ray inside the axis-aligned box.</summary>
		static bool clipToBox(Vector3 o, Vector3 dir, Vector3 mn, Vector3 mx, ref float enter, ref float exit)
		{
			for (int a = 0; a < 3; a++)
			{
				float oa = a == 0 ? o.x : a == 1 ? o.y : o.z;
				float da = a == 0 ? dir.x : a == 1 ? dir.y : dir.z;
				float lo = (a == 0 ? mn.x : a == 1 ? mn.y : mn.z) - 1e-4f;
				float hi = (a == 0 ? mx.x : a == 1 ? mx.y : mx.z) + 1e-4f;
				if (Math.Abs(da) < 1e-12f)
				{
					if (oa < lo || oa > hi)
					{
						return false;
					}
					continue;
				}
				float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
				if (t1 > t2)
				{
					float tmp = t1;
					t1 = t2;
					t2 = tmp;
				}
				enter = Math.Max(enter, t1);
				exit = Math.Min(exit, t2);
				if (enter > exit)
				{
					return false;
				}
			}
			return true;
		}

		static bool overlaps(Shape s, Vector3 mn, Vector3 mx, float margin)
		{
			return s.min.x - margin <= mx.x && s.max.x + margin >= mn.x
				&& s.min.y - margin <= mx.y && s.max.y + margin >= mn.y
				&& s.min.z - margin <= mx.z && s.max.z + margin >= mn.z;
		}

		/// <summary>Surface distance between a convex shape and a shape (a mesh is taken triangle by triangle),
		/// stopping early once below stopBelow.</summary>
		static float shapeDistance(Shape a, Shape b, float stopBelow)
		{
			if (b.kind == Shape.Mesh)
			{
				Vector3 m = Vector3.one * (contactOffset + 1e-3f);
				float best = float.MaxValue;
				foreach (int tri in b.mesh.query(a.min - m, a.max + m))
				{
					b.mesh.triangle(tri, scratch);
					if (!overlaps(scratch, a.min, a.max, contactOffset) || Geometry.planeApart(a, Vector3.zero, scratch, 0f))
					{
						continue;
					}
					float d = Geometry.distance(a, Vector3.zero, scratch, out Vector3 pa, out Vector3 pb, out Vector3 n);
					if (d < best)
					{
						best = d;
						if (best <= stopBelow)
						{
							break;
						}
					}
				}
				return best;
			}
			return Geometry.distance(a, Vector3.zero, b, out Vector3 qa, out Vector3 qb, out Vector3 qn);
		}

		// ---- the step snapshot ----

		internal static Rigidbody findBody(Collider c)
		{
			for (Transform t = c.transform; t != null; t = t.parentTransform)
			{
				Rigidbody r = t.GetComponent<Rigidbody>();
				if (r != null)
				{
					return r;
				}
			}
			return null;
		}

		static long pairKey(int a, int b)
		{
			return a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
		}

		/// <summary>Takes every live collider and rigidbody of the scene with world shapes.</summary>
		static void gather()
		{
			colliders.Clear();
			bodies.Clear();
			List<Component> all = Engine.liveComponents;
			for (int i = 0; i < all.Count; i++)
			{
				Component c = all[i];
				if (c.destroyed || c.gameObjectRef == null)
				{
					continue;
				}
				if (c is Collider col)
				{
					if (col.enabled && c.gameObject.activeSelf)
					{
						colliders.Add(col);
					}
				}
				else if (c is Rigidbody rb)
				{
					if (c.gameObject.activeInHierarchy)
					{
						rb.slot = bodies.Count;
						rb.colliders.Clear();
						bodies.Add(rb);
					}
				}
			}
			int kept = 0;
			for (int i = 0; i < colliders.Count; i++)
			{
				// One walk up the parents: active, attached rigidbody, root and world frame.
				Collider c = colliders[i];
				Transform t = c.transform;
				Matrix4x4 f = Matrix4x4.TRS(t.localPosition, t.localRotation, t.localScale);
				Rigidbody body = null;
				bool active = true;
				Transform root = t;
				for (Transform p = t; p != null; p = p.parentTransform)
				{
					GameObject go = p.gameObjectRef;
					active &= go.activeSelfFlag;
					if (body == null)
					{
						foreach (Component k in go.components)
						{
							if (k is Rigidbody r && !r.destroyed)
							{
								body = r;
								break;
							}
						}
					}
					if (!ReferenceEquals(p, t))
					{
						f = Matrix4x4.TRS(p.localPosition, p.localRotation, p.localScale) * f;
					}
					root = p;
				}
				if (!active)
				{
					continue;
				}
				colliders[kept] = c;
				c.slot = kept++;
				c.body = c is CharacterController ? null : body;
				c.bodyKind = c is CharacterController ? 1 : body == null ? 0 : body.isKinematic ? 2 : 3;
				if (c.body != null)
				{
					c.body.colliders.Add(c);
				}
				c.rootTransform = root;
				c.layer = c.gameObject.layer & 31;
				c.build(f, body);
			}
			colliders.RemoveRange(kept, colliders.Count - kept);
			cacheFrame = Time.frameCount;
			cacheCount = all.Count;
		}

		/// <summary>Files the snapshot on a grid of cellSize squares over x and z; wide colliders (ground, walls)
		/// are listed apart.</summary>
		static void index()
		{
			int n = colliders.Count;
			if (seen.Length < n)
			{
				seen = new int[Math.Max(n, seen.Length * 2)];
				seenStamp = 0;
			}
			for (int i = 0; i < cellCount; i++)
			{
				cells[i].Clear();
			}
			cellCount = 0;
			cellIndex.Clear();
			largeList.Clear();
			for (int i = 0; i < n; i++)
			{
				Collider c = colliders[i];
				Shape s = c.shape;
				c.large = false;
				if (s.kind == Shape.None)
				{
					continue;
				}
				int x0 = cell(s.min.x), x1 = cell(s.max.x), z0 = cell(s.min.z), z1 = cell(s.max.z);
				if ((long)(x1 - x0 + 1) * (z1 - z0 + 1) > 16)
				{
					c.large = true;
					largeList.Add(i);
					continue;
				}
				for (int x = x0; x <= x1; x++)
				{
					for (int z = z0; z <= z1; z++)
					{
						long key = ((long)x << 32) ^ (uint)z;
						if (!cellIndex.TryGetValue(key, out int k))
						{
							k = cellCount++;
							if (k == cells.Count)
							{
								cells.Add(new List<int>());
							}
							cellIndex[key] = k;
						}
						cells[k].Add(i);
					}
				}
			}
			slack = 0f;
		}

		static int cell(float v)
		{
			return (int)Math.Floor(Mathf.Clamp(v, -1e8f, 1e8f) / cellSize);
		}

		/// <summary>Queries between steps use the last snapshot; rebuilt when it is from another frame or things were added.</summary>
		static void ensureCache()
		{
			List<Component> all = Engine.liveComponents;
			if (cacheFrame != Time.frameCount || cacheCount != all.Count)
			{
				gather();
				index();
			}
		}

		/// <summary>Snapshot colliders whose bounds meet the box (cells taken wider by what moved this step).</summary>
		static void queryCache(Vector3 mn, Vector3 mx, List<Collider> result)
		{
			result.Clear();
			foreach (int i in largeList)
			{
				if (overlaps(colliders[i].shape, mn, mx, 0f))
				{
					result.Add(colliders[i]);
				}
			}
			if (++seenStamp == int.MaxValue)
			{
				Array.Clear(seen, 0, seen.Length);
				seenStamp = 1;
			}
			int x0 = cell(mn.x - slack), x1 = cell(mx.x + slack), z0 = cell(mn.z - slack), z1 = cell(mx.z + slack);
			if ((long)(x1 - x0 + 1) * (z1 - z0 + 1) > cellIndex.Count)
			{
				for (int i = 0; i < colliders.Count; i++)
				{
					if (!colliders[i].large && colliders[i].shape.kind != Shape.None && overlaps(colliders[i].shape, mn, mx, 0f))
					{
						result.Add(colliders[i]);
					}
				}
				return;
			}
			for (int x = x0; x <= x1; x++)
			{
				for (int z = z0; z <= z1; z++)
				{
					if (!cellIndex.TryGetValue(((long)x << 32) ^ (uint)z, out int k))
					{
						continue;
					}
					foreach (int i in cells[k])
					{
						if (seen[i] != seenStamp)
						{
							seen[i] = seenStamp;
							if (overlaps(colliders[i].shape, mn, mx, 0f))
							{
								result.Add(colliders[i]);
							}
						}
					}
				}
			}
		}

		static bool layersIgnored(Collider a, Collider b)
		{
			if ((layerIgnore[a.layer] & (1 << b.layer)) != 0)
			{
				return true;
			}
			return a.ignored != null && a.ignored.Contains(b.GetInstanceID());
		}

		// ---- the fixed step ----

		/// <summary>One physics step: moves the free rigidbodies (swept), then finds what touches and sends
		/// OnCollisionEnter/Exit and OnTriggerEnter/Exit.</summary>
		internal static void step(float dt)
		{
			stepCount++;
			gather();
			index();
			integrate(dt);
			index();
			findContacts();
			deliver();
		}

		static void integrate(float dt)
		{
			moving.Clear();
			foreach (Rigidbody b in bodies)
			{
				if (b.free)
				{
					Transform t = b.transform;
					b.startPosition = t.position;
					b.startRotation = t.rotation;
					b.depth = 0;
					for (Transform p = t.parentTransform; p != null; p = p.parentTransform)
					{
						b.depth++;
					}
					moving.Add(b);
				}
				else
				{
					b.force = Vector3.zero;
					b.acceleration = Vector3.zero;
					b.deltaVelocity = Vector3.zero;
				}
			}
			// Parents first: a body's own pose is put back if a parent body moved it (dynamic bodies do not follow parents).
			moving.Sort((x, y) => x.depth != y.depth ? x.depth.CompareTo(y.depth) : x.slot.CompareTo(y.slot));
			foreach (Rigidbody b in moving)
			{
				Transform t = b.transform;
				if ((t.position - b.startPosition).sqrMagnitude > 1e-12f || t.rotation != b.startRotation)
				{
					t.position = b.startPosition;
					t.rotation = b.startRotation;
					foreach (Collider c in b.colliders)
					{
						c.updateShape();
					}
				}
				if (b.sleeping && (stepCount + b.GetInstanceID()) % 30 != 0)
				{
					continue;
				}
				simulate(b, dt);
			}
		}

		/// <summary>
		/// Only the position is integrated, with gravity, forces and sliding friction. Rotation is
		/// never changed, unlike Unity, where torque, off-centre forces and contacts spin a body.
		/// </summary>
		static void simulate(Rigidbody b, float dt)
		{
			Transform t = b.transform;
			RigidbodyConstraints fc = b.constraints;
			Vector3 v = b.linear + (b.acceleration + b.force + (b.useGravity ? gravityValue : Vector3.zero)) * dt + b.deltaVelocity;
			b.force = Vector3.zero;
			b.acceleration = Vector3.zero;
			b.deltaVelocity = Vector3.zero;
			v = freeze(v, fc, RigidbodyConstraints.FreezePositionX, RigidbodyConstraints.FreezePositionY, RigidbodyConstraints.FreezePositionZ);
			Vector3 d = v * dt;
			Vector3 total = depenetrate(b);
			bool blocked = false;
			for (int iter = 0; iter < 3 && d.sqrMagnitude > 1e-14f; iter++)
			{
				float toi = 1f;
				Vector3 n = Vector3.zero, p = Vector3.zero;
				bool hit = sweepBody(b, d, ref toi, ref n, ref p);
				Vector3 stepMove = d * toi;
				if (stepMove.sqrMagnitude > 0f)
				{
					t.position += stepMove;
					foreach (Collider c in b.colliders)
					{
						c.shape.translate(stepMove);
					}
					total += stepMove;
				}
				if (!hit)
				{
					break;
				}
				blocked = true;
				// Stops against the surface and slides along it; friction takes friction x the stopped speed off the
				// sliding speed (so a body at rest on a slope under about 30 degrees stays).
				float vn = Vector3.Dot(v, n);
				float keep = 1f;
				if (vn < 0f)
				{
					v -= n * vn;
					float vt = v.magnitude;
					keep = vt > 1e-6f ? Mathf.Max(0f, vt + friction * vn) / vt : 0f;
					v *= keep;
				}
				Vector3 rest = d * (1f - toi);
				float rn = Vector3.Dot(rest, n);
				if (rn < 0f)
				{
					rest -= n * rn;
				}
				d = freeze(rest * keep, fc, RigidbodyConstraints.FreezePositionX, RigidbodyConstraints.FreezePositionY, RigidbodyConstraints.FreezePositionZ);
			}
			slack = Mathf.Max(slack, Mathf.Abs(total.x));

			// A body that keeps resting on something goes to sleep; it is looked at again every 30 steps or when pushed.
			if (blocked && v.sqrMagnitude < 0.01f && total.sqrMagnitude < 1e-5f)
			{
				b.restSteps++;
				if (b.restSteps >= 10)
				{
					b.sleeping = true;
					v = Vector3.zero;
				}
			}
			else
			{
				b.restSteps = 0;
				b.sleeping = false;
			}
			b.linear = v;
		}

		static Vector3 freeze(Vector3 v, RigidbodyConstraints c, RigidbodyConstraints x, RigidbodyConstraints y, RigidbodyConstraints z)
		{
			if ((c & x) != 0)
			{
				v.x = 0f;
			}
			if ((c & y) != 0)
			{
				v.y = 0f;
			}
			if ((c & z) != 0)
			{
				v.z = 0f;
			}
			return v;
		}

		/// <summary>Pushes a body out of what blocks it and it overlaps (as Unity's physics does with a body that starts
		/// inside a collider), each time the shortest way along the world's axes or the other box's (frozen axes kept);
		/// returns the move.</summary>
		static Vector3 depenetrate(Rigidbody b)
		{
			Vector3 moved = Vector3.zero;
			foreach (Collider c in b.colliders)
			{
				Shape s = c.shape;
				if (c.isTrigger || s.kind == Shape.None || s.kind == Shape.Mesh)
				{
					continue;
				}
				queryCache(s.min, s.max, candidates);
				foreach (Collider o in candidates.ToArray())
				{
					Vector3 pa, pb, n;
					if (o.isTrigger || o.body == b || o.shape.kind == Shape.None || o.shape.kind == Shape.Mesh || layersIgnored(c, o)
						|| (o.body != null && o.body.free && o.rootTransform == c.rootTransform)
						|| Geometry.distance(s, Vector3.zero, o.shape, out pa, out pb, out n) > 0f)
					{
						continue;
					}
					float reach = (s.max - s.min).magnitude + (o.shape.max - o.shape.min).magnitude;
					Vector3 best = Vector3.zero;
					foreach (Vector3 axis in o.shape.kind == Shape.Box ? new[] { Vector3.right, Vector3.up, Vector3.forward, o.shape.ax, o.shape.ay, o.shape.az } : new[] { Vector3.right, Vector3.up, Vector3.forward })
					{
						foreach (Vector3 dir in new[] { axis.normalized, -axis.normalized })
						{
							// From outside, reach away along dir, cast back to where the shapes meet.
							float toi = 1f;
							Vector3 normal = Vector3.zero, point = Vector3.zero;
							s.translate(dir * reach);
							Geometry.cast(s, -dir * reach, o.shape, false, ref toi, ref normal, ref point);
							s.translate(-dir * reach);
							Vector3 outMove = dir * reach * (1f - toi);
							if (best == Vector3.zero || outMove.sqrMagnitude < best.sqrMagnitude)
							{
								best = outMove;
							}
						}
					}
					best = freeze(best, b.constraints, RigidbodyConstraints.FreezePositionX, RigidbodyConstraints.FreezePositionY, RigidbodyConstraints.FreezePositionZ);
					b.transform.position += best;
					foreach (Collider own in b.colliders)
					{
						own.shape.translate(best);
					}
					moved += best;
				}
			}
			return moved;
		}

		/// <summary>Earliest hit of the body's colliders moved along d against what blocks them.</summary>
		static bool sweepBody(Rigidbody b, Vector3 d, ref float toi, ref Vector3 normal, ref Vector3 point)
		{
			bool hit = false;
			Vector3 sk = Vector3.one * skin;
			foreach (Collider c in b.colliders)
			{
				Shape s = c.shape;
				if (c.isTrigger || s.kind == Shape.None || s.kind == Shape.Mesh)
				{
					continue;
				}
				Vector3 mn = Vector3.Min(s.min, s.min + d) - sk, mx = Vector3.Max(s.max, s.max + d) + sk;
				queryCache(mn, mx, candidates);
				foreach (Collider o in candidates)
				{
					if (o.isTrigger || o.body == b || o.shape.kind == Shape.None || layersIgnored(c, o))
					{
						continue;
					}
					if (o.body != null && o.body.free && o.rootTransform == c.rootTransform)
					{
						// The parts of one ragdoll do not stop each other.
						continue;
					}
					hit |= castAgainst(s, d, o.shape, true, ref toi, ref normal, ref point);
				}
			}
			return hit;
		}

		/// <summary>Casts a convex shape along d against a shape (a mesh triangle by triangle).</summary>
		static bool castAgainst(Shape s, Vector3 d, Shape o, bool keepOut, ref float toi, ref Vector3 normal, ref Vector3 point)
		{
			if (o.kind != Shape.Mesh)
			{
				return Geometry.cast(s, d, o, keepOut, ref toi, ref normal, ref point);
			}
			Vector3 sk = Vector3.one * skin;
			Vector3 mn = Vector3.Min(s.min, s.min + d) - sk, mx = Vector3.Max(s.max, s.max + d) + sk;
			bool hit = false;
			MeshCollider mc = o.mesh;
			foreach (int tri in mc.query(mn, mx))
			{
				mc.triangle(tri, scratch);
				if (overlaps(scratch, mn, mx, 0f) && !Geometry.planeApart(s, d, scratch, Physics.skin))
				{
					hit |= Geometry.cast(s, d, scratch, keepOut, ref toi, ref normal, ref point);
				}
			}
			return hit;
		}

		// ---- contacts and messages ----

		/// <summary>Unity sends collision messages when one side is a moving (non-kinematic) rigidbody. Here two
		/// kinematic rigidbodies under different roots also count (a weapon carried by animation striking a
		/// kinematic bone), and triggers need a rigidbody or a character controller on one side.</summary>
		static bool wantsContact(Collider a, Collider b)
		{
			Rigidbody ra = a.body, rb = b.body;
			if (ra != null && ReferenceEquals(ra, rb))
			{
				return false;
			}
			if (a.isTrigger || b.isTrigger)
			{
				if (ra == null && rb == null && !(a is CharacterController) && !(b is CharacterController))
				{
					return false;
				}
			}
			else
			{
				bool da = ra != null && !ra.isKinematic, db = rb != null && !rb.isKinematic;
				if (!da && !db && (ra == null || rb == null || a.rootTransform == b.rootTransform))
				{
					return false;
				}
			}
			if (layersIgnored(a, b))
			{
				return false;
			}
			return true;
		}

		static void findContacts()
		{
			nextContacts.Clear();
			nextList.Clear();
			entered.Clear();
			int n = colliders.Count;
			// Pairs of colliders that have not moved since the last step keep what they had.
			foreach (Collider c in colliders)
			{
				Shape s = c.shape;
				c.still = c.lastStep == stepCount - 1 && s.min.x == c.lastMin.x && s.min.y == c.lastMin.y && s.min.z == c.lastMin.z
					&& s.max.x == c.lastMax.x && s.max.y == c.lastMax.y && s.max.z == c.lastMax.z;
				c.lastMin = s.min;
				c.lastMax = s.max;
				c.lastStep = stepCount;
			}
			for (int k = 0; k < cellCount; k++)
			{
				List<int> list = cells[k];
				for (int x = 0; x < list.Count; x++)
				{
					Collider a = colliders[list[x]];
					for (int y = x + 1; y < list.Count; y++)
					{
						Collider b = colliders[list[y]];
						// A pair sharing several cells is looked at in the one holding the larger of their minimum corners.
						if (overlaps(b.shape, a.shape.min, a.shape.max, contactOffset)
							&& cellIndex[((long)cell(Math.Max(a.shape.min.x, b.shape.min.x)) << 32) ^ (uint)cell(Math.Max(a.shape.min.z, b.shape.min.z))] == k)
						{
							pair(a, b);
						}
					}
				}
			}
			for (int x = 0; x < largeList.Count; x++)
			{
				Collider a = colliders[largeList[x]];
				for (int y = 0; y < n; y++)
				{
					Collider b = colliders[y];
					if (b.shape.kind != Shape.None && (!b.large || y > largeList[x]) && overlaps(b.shape, a.shape.min, a.shape.max, contactOffset))
					{
						pair(a, b);
					}
				}
			}
			exited.Clear();
			foreach (Contact c in contactList)
			{
				// Only when both are still in the scene and enabled (no exit for a destroyed or disabled one, as in Unity 5).
				if (!nextContacts.ContainsKey(pairKey(c.a.GetInstanceID(), c.b.GetInstanceID())) && c.a.lastStep == stepCount && c.b.lastStep == stepCount)
				{
					exited.Add(c);
				}
			}
			Dictionary<long, Contact> d = contacts;
			contacts = nextContacts;
			nextContacts = d;
			List<Contact> l = contactList;
			contactList = nextList;
			nextList = l;
		}

		static void pair(Collider a, Collider b)
		{
			if (!a.isTrigger && !b.isTrigger && a.bodyKind != 3 && b.bodyKind != 3 && (a.bodyKind != 2 || b.bodyKind != 2))
			{
				return;
			}
			if (!wantsContact(a, b))
			{
				return;
			}
			Vector3 point;
			if (a.still && b.still)
			{
				if (!contacts.TryGetValue(pairKey(a.GetInstanceID(), b.GetInstanceID()), out Contact kept))
				{
					return;
				}
				point = kept.point;
			}
			else if (!touching(a, b, out point))
			{
				return;
			}
			Collider first = a.slot < b.slot ? a : b, second = a.slot < b.slot ? b : a;
			long key = pairKey(first.GetInstanceID(), second.GetInstanceID());
			if (nextContacts.ContainsKey(key))
			{
				return;
			}
			bool isNew = !contacts.TryGetValue(key, out Contact c);
			if (isNew)
			{
				c = new Contact();
				c.trigger = a.isTrigger || b.isTrigger;
				entered.Add(c);
			}
			c.a = first;
			c.b = second;
			c.point = point;
			nextContacts[key] = c;
			nextList.Add(c);
		}

		/// <summary>Whether two colliders touch (within the contact offset), with a point between them.</summary>
		static bool touching(Collider a, Collider b, out Vector3 point)
		{
			point = Vector3.zero;
			Shape sa = a.shape, sb = b.shape;
			if (sa.kind == Shape.Mesh && sb.kind == Shape.Mesh)
			{
				return false;
			}
			if (sa.kind == Shape.Mesh)
			{
				Shape tmp = sa;
				sa = sb;
				sb = tmp;
			}
			bool found = false;
			float best = float.MaxValue;
			if (sb.kind == Shape.Mesh)
			{
				Vector3 m = Vector3.one * (contactOffset + 1e-3f);
				foreach (int tri in sb.mesh.query(sa.min - m, sa.max + m))
				{
					sb.mesh.triangle(tri, scratch);
					if (!overlaps(scratch, sa.min, sa.max, contactOffset) || Geometry.planeApart(sa, Vector3.zero, scratch, contactOffset))
					{
						continue;
					}
					float d = Geometry.distance(sa, Vector3.zero, scratch, out Vector3 pa, out Vector3 pb, out _);
					if (d <= contactOffset && d < best)
					{
						best = d;
						point = (pa + pb) * 0.5f;
						found = true;
					}
				}
			}
			else
			{
				float d = Geometry.distance(sa, Vector3.zero, sb, out Vector3 pa, out Vector3 pb, out _);
				if (d <= contactOffset)
				{
					point = (pa + pb) * 0.5f;
					found = true;
				}
			}
			return found;
		}

		/// <summary>
		/// Only Enter and Exit messages are sent. Unity also sends OnCollisionStay and
		/// OnTriggerStay every step for pairs that keep touching, and this stub never does.
		/// </summary>
		static void deliver()
		{
			foreach (Contact c in entered)
			{
				send(c, c.trigger ? "OnTriggerEnter" : "OnCollisionEnter");
			}
			foreach (Contact c in exited)
			{
				send(c, c.trigger ? "OnTriggerExit" : "OnCollisionExit");
			}
			entered.Clear();
			exited.Clear();
		}

		static void send(Contact c, string message)
		{
			if (c.trigger)
			{
				sendSide(c.a, message, c.b);
				sendSide(c.b, message, c.a);
				return;
			}
			// Each Collision carries a single contact point midway between the two surfaces, while
			// Unity's can list several. relativeVelocity and impulse are not provided.
			sendSide(c.a, message, new Collision(c.b, c.b.body, new[] { new ContactPoint(c.point) }));
			sendSide(c.b, message, new Collision(c.a, c.a.body, new[] { new ContactPoint(c.point) }));
		}

		/// <summary>To the scripts on the collider's object and on its rigidbody's object.</summary>
		static void sendSide(Collider c, string message, object arg)
		{
			if (c.gameObjectRef == null)
			{
				return;
			}
			sendTo(c.gameObject, message, arg);
			if (c.body != null && !ReferenceEquals(c.body.gameObject, c.gameObject))
			{
				sendTo(c.body.gameObject, message, arg);
			}
		}

		static void sendTo(GameObject go, string message, object arg)
		{
			if (go == null)
			{
				return;
			}
			foreach (Component comp in go.components.ToArray())
			{
				if (comp is MonoBehaviour && !comp.destroyed)
				{
					Engine.send(comp, message, arg);
				}
			}
		}

		// ---- CharacterController ----

		/// <summary>Keeps the horizontal motion unless a non-trigger collider that is not the controller's own
		/// (its object and children) blocks it (climbing what is lower than stepOffset), then rests on the
		/// ground found below the capsule's centre or moves by the vertical motion (falling).</summary>
		internal static CollisionFlags moveController(CharacterController cc, Vector3 motion)
		{
			if (!cc.live)
			{
				return CollisionFlags.None;
			}
			ensureCache();
			Transform t = cc.transform;
			Vector3 start = t.position;
			cc.updateShape();
			Shape s = cc.shape;
			float r = s.radius;
			Vector3 h = new Vector3(motion.x, 0f, motion.z);
			float v = motion.y;
			float reach = h.magnitude + Math.Abs(v) + cc.stepOffset + queryMargin;
			Vector3 margin = Vector3.one * reach;
			queryCache(s.min - margin, s.max + margin, candidates);
			cc.layer = cc.gameObject.layer & 31;
			obstacles.Clear();
			foreach (Collider o in candidates)
			{
				if (ReferenceEquals(o, cc) || !o.live || o.isTrigger || o.transform.IsChildOf(t))
				{
					continue;
				}
				o.layer = o.gameObject.layer & 31;
				if (layersIgnored(cc, o))
				{
					continue;
				}
				o.updateShape();
				if (o.shape.kind != Shape.None && overlaps(o.shape, s.min - margin, s.max + margin, 0f))
				{
					obstacles.Add(o);
				}
			}

			CollisionFlags flags = CollisionFlags.None;
			Vector3 pos = start;
			if (h.sqrMagnitude > 1e-14f)
			{
				// Moved raised by stepOffset (as Unity's controller steps up, across, then down), so the ground and
				// anything lower than a step do not stop it.
				Vector3 lift = Vector3.up * Mathf.Max(cc.stepOffset, 0f);
				moved.setCapsule(s.p0 + lift, s.p1 + lift, r);
				Vector3 d = h;
				for (int iter = 0; iter < 3 && d.sqrMagnitude > 1e-14f; iter++)
				{
					float toi = 1f;
					Vector3 n = Vector3.zero, p = Vector3.zero;
					bool hit = false;
					foreach (Collider o in obstacles)
					{
						hit |= castAgainst(moved, d, o.shape, false, ref toi, ref n, ref p);
					}
					Vector3 stepMove = d * toi;
					moved.translate(stepMove);
					pos += stepMove;
					if (!hit)
					{
						break;
					}
					flags |= CollisionFlags.Sides;
					n.y = 0f;
					if (n.sqrMagnitude < 1e-8f)
					{
						break;
					}
					n = n.normalized;
					Vector3 rest = d * (1f - toi);
					float rn = Vector3.Dot(rest, n);
					if (rn < 0f)
					{
						rest -= n * rn;
					}
					d = rest;
				}
			}

			// The ground: the nearest surface straight below the capsule's centre.
			Vector3 centre = (s.p0 + s.p1) * 0.5f + (pos - start);
			float bottom = s.p0.y - r;
			float below = centre.y - bottom;
			float groundY = float.MinValue;
			bool ground = false;
			float rayLength = below + Math.Max(0f, -v) + 0.05f;
			foreach (Collider o in obstacles)
			{
				if (rayCollider(o, centre, Vector3.down, rayLength, out float tt, out Vector3 nn))
				{
					float y = centre.y - tt;
					if (y > groundY)
					{
						groundY = y;
						ground = true;
					}
				}
			}
			if (v <= 0f && ground && groundY >= bottom + v - 0.01f)
			{
				pos.y += groundY - bottom;
				flags |= CollisionFlags.Below;
			}
			else
			{
				// Upward motion is applied without sweeping against anything above, so a ceiling
				// does not stop it here and CollisionFlags.Above is never reported. Unity blocks
				// the move and sets Above (value 2) in that case.
				pos.y += v;
			}
			t.position = pos;
			cc.updateShape();
			return flags;
		}
	}

	/// <summary>A world-space shape: a segment with a radius (character controller), an
	/// oriented box, one triangle, a convex point cloud, or a triangle mesh (through its MeshCollider).</summary>
	internal sealed class Shape
	{
		internal const int None = 0, Capsule = 1, Box = 2, Triangle = 3, Convex = 4, Mesh = 5;
		internal int kind;
		/// <summary>Capsule: the segment p0-p1 (p0 the lower end for a controller); triangle: p0, p1, p2; box: centre in p0.</summary>
		internal Vector3 p0, p1, p2;
		internal Vector3 ax, ay, az;
		internal Vector3 half;
		internal float radius;
		internal bool point;
		internal Vector3[] points = new Vector3[0];
		internal int count;
		internal Vector3 min, max;
		internal MeshCollider mesh;

		internal void setCapsule(Vector3 a, Vector3 b, float r)
		{
			kind = Capsule;
			p0 = a;
			p1 = b;
			radius = r;
			point = a.x == b.x && a.y == b.y && a.z == b.z;
			Vector3 e = new Vector3(r, r, r);
			min = Vector3.Min(a, b) - e;
			max = Vector3.Max(a, b) + e;
		}

		internal void setBox(Vector3 c, Vector3 x, Vector3 y, Vector3 z, Vector3 h)
		{
			kind = Box;
			p0 = c;
			ax = x;
			ay = y;
			az = z;
			half = h;
			radius = 0f;
			point = false;
			Vector3 e = new Vector3(
				Math.Abs(x.x) * h.x + Math.Abs(y.x) * h.y + Math.Abs(z.x) * h.z,
				Math.Abs(x.y) * h.x + Math.Abs(y.y) * h.y + Math.Abs(z.y) * h.z,
				Math.Abs(x.z) * h.x + Math.Abs(y.z) * h.y + Math.Abs(z.z) * h.z);
			min = c - e;
			max = c + e;
		}

		internal void setTriangle(Vector3 a, Vector3 b, Vector3 c)
		{
			kind = Triangle;
			p0 = a;
			p1 = b;
			p2 = c;
			radius = 0f;
			point = false;
			min = Vector3.Min(a, Vector3.Min(b, c));
			max = Vector3.Max(a, Vector3.Max(b, c));
		}

		internal void setConvex(Vector3[] source)
		{
			kind = Convex;
			radius = 0f;
			point = false;
			if (points.Length < source.Length)
			{
				points = new Vector3[source.Length];
			}
			count = source.Length;
			Vector3 mn = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), mx = -mn;
			for (int i = 0; i < count; i++)
			{
				points[i] = source[i];
				mn = Vector3.Min(mn, source[i]);
				mx = Vector3.Max(mx, source[i]);
			}
			min = mn;
			max = mx;
		}

		internal Vector3 centre
		{
			get
			{
				switch (kind)
				{
					case Capsule:
						return (p0 + p1) * 0.5f;
					case Box:
						return p0;
					case Triangle:
						return (p0 + p1 + p2) / 3f;
					default:
						return (min + max) * 0.5f;
				}
			}
		}

		/// <summary>The farthest point of the core (without the radius) along d.</summary>
		internal Vector3 support(Vector3 d)
		{
			switch (kind)
			{
				case Capsule:
					return Vector3.Dot(p0, d) >= Vector3.Dot(p1, d) ? p0 : p1;
				case Box:
					return p0 + ax * (Vector3.Dot(ax, d) >= 0f ? half.x : -half.x) + ay * (Vector3.Dot(ay, d) >= 0f ? half.y : -half.y) + az * (Vector3.Dot(az, d) >= 0f ? half.z : -half.z);
				case Triangle:
				{
					float a = Vector3.Dot(p0, d), b = Vector3.Dot(p1, d), c = Vector3.Dot(p2, d);
					return a >= b && a >= c ? p0 : b >= c ? p1 : p2;
				}
				default:
				{
					Vector3 best = points[0];
					float bd = Vector3.Dot(best, d);
					for (int i = 1; i < count; i++)
					{
						float x = Vector3.Dot(points[i], d);
						if (x > bd)
						{
							bd = x;
							best = points[i];
						}
					}
					return best;
				}
			}
		}

		internal void translate(Vector3 d)
		{
			p0 += d;
			p1 += d;
			p2 += d;
			min += d;
			max += d;
			if (kind == Convex)
			{
				for (int i = 0; i < count; i++)
				{
					points[i] += d;
				}
			}
		}
	}

	/// <summary>Closest points (segments, boxes, triangles, GJK for the rest), conservative-advancement casts and ray tests.</summary>
	internal static class Geometry
	{
		static readonly Vector3[] sw = new Vector3[4], sa = new Vector3[4], sb = new Vector3[4];
		static readonly float[] lam = new float[4];
		static readonly Vector3[] tw = new Vector3[4], ta = new Vector3[4], tb = new Vector3[4];
		static readonly float[] tl = new float[4];
		static readonly int[,] faces = { { 0, 1, 2, 3 }, { 0, 1, 3, 2 }, { 0, 2, 3, 1 }, { 1, 2, 3, 0 } };

		/// <summary>Surface distance between two convex shapes, A moved by offA (negative when they overlap),
		/// with the surface points and the normal from B towards A.</summary>
		internal static float distance(Shape A, Vector3 offA, Shape B, out Vector3 pa, out Vector3 pb, out Vector3 n)
		{
			float d = coreDistance(A, offA, B, out pa, out pb);
			if (d > 1e-6f)
			{
				n = (pa - pb) / d;
			}
			else
			{
				n = A.centre + offA - B.centre;
				n = n.sqrMagnitude > 1e-12f ? n.normalized : Vector3.up;
			}
			pa -= n * A.radius;
			pb += n * B.radius;
			return d - A.radius - B.radius;
		}

		static float coreDistance(Shape A, Vector3 offA, Shape B, out Vector3 pa, out Vector3 pb)
		{
			if (A.kind == Shape.Capsule && B.kind == Shape.Capsule)
			{
				segmentSegment(A.p0 + offA, A.p1 + offA, B.p0, B.p1, out pa, out pb);
				return (pa - pb).magnitude;
			}
			if (A.kind == Shape.Capsule && A.point && B.kind == Shape.Box)
			{
				pa = A.p0 + offA;
				pb = closestOnBox(B, pa);
				return (pa - pb).magnitude;
			}
			if (B.kind == Shape.Capsule && B.point && A.kind == Shape.Box)
			{
				pb = B.p0;
				pa = closestOnBox(A, pb - offA) + offA;
				return (pa - pb).magnitude;
			}
			if (A.kind == Shape.Capsule && A.point && B.kind == Shape.Triangle)
			{
				pa = A.p0 + offA;
				pb = closestOnTriangle(pa, B.p0, B.p1, B.p2);
				return (pa - pb).magnitude;
			}
			if (B.kind == Shape.Capsule && B.point && A.kind == Shape.Triangle)
			{
				pb = B.p0;
				pa = closestOnTriangle(pb, A.p0 + offA, A.p1 + offA, A.p2 + offA);
				return (pa - pb).magnitude;
			}
			if (A.kind == Shape.Capsule && B.kind == Shape.Triangle)
			{
				return segmentTriangle(A.p0 + offA, A.p1 + offA, B.p0, B.p1, B.p2, out pa, out pb);
			}
			if (B.kind == Shape.Capsule && A.kind == Shape.Triangle)
			{
				return segmentTriangle(B.p0, B.p1, A.p0 + offA, A.p1 + offA, A.p2 + offA, out pb, out pa);
			}
			return gjk(A, offA, B, out pa, out pb);
		}

		/// <summary>Moves A along d (t from 0 to 1) and finds where it first comes within skin of B, if before toi.
		/// Shapes that already overlap are let through, except that with keepOut a triangle (ground) is not
		/// entered further from its side.</summary>
		internal static bool cast(Shape A, Vector3 d, Shape B, bool keepOut, ref float toi, ref Vector3 normal, ref Vector3 point)
		{
			float t = 0f;
			float length = d.magnitude;
			Vector3 n = Vector3.up, pa = Vector3.zero, pb = Vector3.zero;
			for (int i = 0; i < 32; i++)
			{
				float dist = distance(A, d * t, B, out pa, out pb, out n);
				if (t == 0f && dist <= 0f)
				{
					if (keepOut && B.kind == Shape.Triangle)
					{
						Vector3 tn = Vector3.Cross(B.p1 - B.p0, B.p2 - B.p0);
						if (tn.sqrMagnitude > 1e-20f)
						{
							tn = tn.normalized;
							if (Vector3.Dot(A.centre - B.p0, tn) < 0f)
							{
								tn = -tn;
							}
							if (Vector3.Dot(d, tn) < 0f && toi > 0f)
							{
								toi = 0f;
								normal = tn;
								point = pb;
								return true;
							}
						}
					}
					return false;
				}
				// Distance along a straight move is convex in t, so it falls at most at this rate from here on.
				float rate = Vector3.Dot(d, n);
				if (rate >= 0f)
				{
					return false;
				}
				// Never closer than half the skin; a hit once the shapes are within skin and still closing in
				// (not when they only slide along each other).
				float advance = (dist - Physics.skin * 0.5f) / -rate;
				if (dist <= Physics.skin && advance * length < Physics.skin)
				{
					break;
				}
				t += advance;
				if (t >= toi)
				{
					return false;
				}
			}
			if (t >= toi)
			{
				return false;
			}
			toi = t;
			normal = n;
			point = (pa + pb) * 0.5f;
			return true;
		}

		/// <summary>Whether shape A, swept along d, stays more than margin to one side of the triangle's plane.</summary>
		internal static bool planeApart(Shape A, Vector3 d, Shape tri, float margin)
		{
			Vector3 n = Vector3.Cross(tri.p1 - tri.p0, tri.p2 - tri.p0);
			float l = n.magnitude;
			if (l < 1e-12f)
			{
				return false;
			}
			n /= l;
			float plane = Vector3.Dot(n, tri.p0);
			float hi = Vector3.Dot(n, A.support(n)) + A.radius;
			float lo = Vector3.Dot(n, A.support(-n)) - A.radius;
			float dn = Vector3.Dot(n, d);
			return lo + Math.Min(0f, dn) > plane + margin || hi + Math.Max(0f, dn) < plane - margin;
		}

		// ---- closest points ----

		/// <summary>Closest points of segment p-q and triangle a-b-c (the same point where the segment pierces it).</summary>
		static float segmentTriangle(Vector3 p, Vector3 q, Vector3 a, Vector3 b, Vector3 c, out Vector3 ps, out Vector3 pt)
		{
			Vector3 n = Vector3.Cross(b - a, c - a);
			float dp = Vector3.Dot(n, p - a), dq = Vector3.Dot(n, q - a);
			if (dp * dq <= 0f && dp != dq)
			{
				Vector3 x = p + (q - p) * (dp / (dp - dq));
				Vector3 y = closestOnTriangle(x, a, b, c);
				if ((x - y).sqrMagnitude < 1e-10f)
				{
					ps = pt = x;
					return 0f;
				}
			}
			ps = p;
			pt = closestOnTriangle(p, a, b, c);
			float best = (ps - pt).sqrMagnitude;
			Vector3 y2 = closestOnTriangle(q, a, b, c);
			float dd = (q - y2).sqrMagnitude;
			if (dd < best)
			{
				best = dd;
				ps = q;
				pt = y2;
			}
			edgeSegment(p, q, a, b, ref best, ref ps, ref pt);
			edgeSegment(p, q, b, c, ref best, ref ps, ref pt);
			edgeSegment(p, q, c, a, ref best, ref ps, ref pt);
			return Mathf.Sqrt(best);
		}

		static void edgeSegment(Vector3 p, Vector3 q, Vector3 a, Vector3 b, ref float best, ref Vector3 ps, ref Vector3 pt)
		{
			segmentSegment(p, q, a, b, out Vector3 x, out Vector3 y);
			float dd = (x - y).sqrMagnitude;
			if (dd < best)
			{
				best = dd;
				ps = x;
				pt = y;
			}
		}

		internal static void segmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
		{
			Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
			float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
			float s, t;
			if (a <= 1e-12f && e <= 1e-12f)
			{
				s = t = 0f;
			}
			else if (a <= 1e-12f)
			{
				s = 0f;
				t = Mathf.Clamp01(f / e);
			}
			else
			{
				float c = Vector3.Dot(d1, r);
				if (e <= 1e-12f)
				{
					t = 0f;
					s = Mathf.Clamp01(-c / a);
				}
				else
				{
					float b = Vector3.Dot(d1, d2);
					float denom = a * e - b * b;
					s = denom > 1e-12f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
					t = (b * s + f) / e;
					if (t < 0f)
					{
						t = 0f;
						s = Mathf.Clamp01(-c / a);
					}
					else if (t > 1f)
					{
						t = 1f;
						s = Mathf.Clamp01((b - c) / a);
					}
				}
			}
			c1 = p1 + d1 * s;
			c2 = p2 + d2 * t;
		}

		static Vector3 closestOnBox(Shape box, Vector3 p)
		{
			Vector3 d = p - box.p0;
			float x = Mathf.Clamp(Vector3.Dot(d, box.ax), -box.half.x, box.half.x);
			float y = Mathf.Clamp(Vector3.Dot(d, box.ay), -box.half.y, box.half.y);
			float z = Mathf.Clamp(Vector3.Dot(d, box.az), -box.half.z, box.half.z);
			return box.p0 + box.ax * x + box.ay * y + box.az * z;
		}

		internal static Vector3 closestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
		{
			triangleWeights(a - p, b - p, c - p, out float u, out float v, out float w);
			return a * u + b * v + c * w;
		}

		/// <summary>Weights of the point of triangle (a, b, c) nearest the origin (Ericson's regions).</summary>
		static void triangleWeights(Vector3 a, Vector3 b, Vector3 c, out float u, out float v, out float w)
		{
			Vector3 ab = b - a, ac = c - a;
			float d1 = Vector3.Dot(ab, -a), d2 = Vector3.Dot(ac, -a);
			if (d1 <= 0f && d2 <= 0f)
			{
				u = 1f;
				v = w = 0f;
				return;
			}
			float d3 = Vector3.Dot(ab, -b), d4 = Vector3.Dot(ac, -b);
			if (d3 >= 0f && d4 <= d3)
			{
				v = 1f;
				u = w = 0f;
				return;
			}
			float vc = d1 * d4 - d3 * d2;
			if (vc <= 0f && d1 >= 0f && d3 <= 0f)
			{
				float t = d1 / (d1 - d3);
				u = 1f - t;
				v = t;
				w = 0f;
				return;
			}
			float d5 = Vector3.Dot(ab, -c), d6 = Vector3.Dot(ac, -c);
			if (d6 >= 0f && d5 <= d6)
			{
				w = 1f;
				u = v = 0f;
				return;
			}
			float vb = d5 * d2 - d1 * d6;
			if (vb <= 0f && d2 >= 0f && d6 <= 0f)
			{
				float t = d2 / (d2 - d6);
				u = 1f - t;
				v = 0f;
				w = t;
				return;
			}
			float va = d3 * d6 - d5 * d4;
			if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f)
			{
				float t = (d4 - d3) / ((d4 - d3) + (d5 - d6));
				u = 0f;
				v = 1f - t;
				w = t;
				return;
			}
			float sum = va + vb + vc;
			if (sum <= 1e-20f)
			{
				// A degenerate (flat) triangle: the best of its edges.
				float best = float.MaxValue;
				u = 1f;
				v = w = 0f;
				edge(a, b, 0, 1, ref best, ref u, ref v, ref w);
				edge(b, c, 1, 2, ref best, ref u, ref v, ref w);
				edge(a, c, 0, 2, ref best, ref u, ref v, ref w);
				return;
			}
			float inv = 1f / sum;
			v = vb * inv;
			w = vc * inv;
			u = 1f - v - w;
		}

		static void edge(Vector3 a, Vector3 b, int ia, int ib, ref float best, ref float u, ref float v, ref float w)
		{
			Vector3 ab = b - a;
			float l = Vector3.Dot(ab, ab);
			float t = l < 1e-20f ? 0f : Mathf.Clamp01(-Vector3.Dot(a, ab) / l);
			float dd = (a + ab * t).sqrMagnitude;
			if (dd < best)
			{
				best = dd;
				u = v = w = 0f;
				weight(ia, 1f - t, ref u, ref v, ref w);
				weight(ib, t, ref u, ref v, ref w);
			}
		}

		static void weight(int i, float x, ref float u, ref float v, ref float w)
		{
			if (i == 0)
			{
				u = x;
			}
			else if (i == 1)
			{
				v = x;
			}
			else
			{
				w = x;
			}
		}

		// ---- GJK ----

		/// <summary>Distance between the cores of two convex shapes (A moved by offA) with the closest points; 0 when they overlap.</summary>
		static float gjk(Shape A, Vector3 offA, Shape B, out Vector3 pa, out Vector3 pb)
		{
			Vector3 d = A.centre + offA - B.centre;
			if (d.sqrMagnitude < 1e-12f)
			{
				d = Vector3.right;
			}
			sa[0] = A.support(-d) + offA;
			sb[0] = B.support(d);
			sw[0] = sa[0] - sb[0];
			lam[0] = 1f;
			int n = 1;
			Vector3 v = sw[0];
			float vv = v.sqrMagnitude;
			for (int iter = 0; iter < 48; iter++)
			{
				if (vv < 1e-14f)
				{
					break;
				}
				Vector3 pA = A.support(-v) + offA;
				Vector3 pB = B.support(v);
				Vector3 w = pA - pB;
				if (vv - Vector3.Dot(v, w) <= 1e-5f * vv + 1e-8f)
				{
					break;
				}
				bool repeat = false;
				for (int k = 0; k < n; k++)
				{
					if ((sw[k] - w).sqrMagnitude < 1e-14f)
					{
						repeat = true;
					}
				}
				if (repeat)
				{
					break;
				}
				sw[n] = w;
				sa[n] = pA;
				sb[n] = pB;
				n++;
				Vector3 nv = reduce(ref n);
				if (n == 4)
				{
					vv = 0f;
					break;
				}
				float nvv = nv.sqrMagnitude;
				v = nv;
				if (nvv >= vv)
				{
					vv = nvv;
					break;
				}
				vv = nvv;
			}
			pa = Vector3.zero;
			pb = Vector3.zero;
			float total = 0f;
			for (int k = 0; k < n; k++)
			{
				pa += sa[k] * lam[k];
				pb += sb[k] * lam[k];
				total += lam[k];
			}
			if (total > 0f && Math.Abs(total - 1f) > 1e-4f)
			{
				pa /= total;
				pb /= total;
			}
			return vv < 1e-14f ? 0f : Mathf.Sqrt(vv);
		}

		/// <summary>The point of the simplex nearest the origin; keeps only the vertices it needs (n = 4: origin inside).</summary>
		static Vector3 reduce(ref int n)
		{
			if (n == 2)
			{
				Vector3 ab = sw[1] - sw[0];
				float l = Vector3.Dot(ab, ab);
				float t = l < 1e-20f ? 0f : Mathf.Clamp01(-Vector3.Dot(sw[0], ab) / l);
				return keep(ref n, 0, 1f - t, 1, t, 2, 0f);
			}
			if (n == 3)
			{
				triangleWeights(sw[0], sw[1], sw[2], out float u, out float v, out float w);
				return keep(ref n, 0, u, 1, v, 2, w);
			}
			float best = float.MaxValue;
			int bestFace = -1;
			float bu = 0f, bv = 0f, bw = 0f;
			for (int f = 0; f < 4; f++)
			{
				Vector3 a = sw[faces[f, 0]], b = sw[faces[f, 1]], c = sw[faces[f, 2]], o = sw[faces[f, 3]];
				Vector3 nrm = Vector3.Cross(b - a, c - a);
				float so = Vector3.Dot(-a, nrm), sd = Vector3.Dot(o - a, nrm);
				bool outside = sd * sd < 1e-24f || so * sd < 0f;
				if (!outside)
				{
					continue;
				}
				triangleWeights(a, b, c, out float u, out float v, out float w);
				float dd = (a * u + b * v + c * w).sqrMagnitude;
				if (dd < best)
				{
					best = dd;
					bestFace = f;
					bu = u;
					bv = v;
					bw = w;
				}
			}
			if (bestFace < 0)
			{
				return Vector3.zero;
			}
			return keep(ref n, faces[bestFace, 0], bu, faces[bestFace, 1], bv, faces[bestFace, 2], bw);
		}

		static Vector3 keep(ref int n, int i0, float w0, int i1, float w1, int i2, float w2)
		{
			int m = 0;
			Vector3 v = Vector3.zero;
			take(i0, w0, n, ref m, ref v);
			take(i1, w1, n, ref m, ref v);
			take(i2, w2, n, ref m, ref v);
			if (m == 0)
			{
				take(i0, 1f, n, ref m, ref v);
			}
			for (int k = 0; k < m; k++)
			{
				sw[k] = tw[k];
				sa[k] = ta[k];
				sb[k] = tb[k];
				lam[k] = tl[k];
			}
			n = m;
			return v;
		}

		static void take(int i, float w, int n, ref int m, ref Vector3 v)
		{
			if (w > 0f && i < n)
			{
				tw[m] = sw[i];
				ta[m] = sa[i];
				tb[m] = sb[i];
				tl[m] = w;
				v += sw[i] * w;
				m++;
			}
		}

		// ---- rays ----

		internal static bool raySphere(Vector3 o, Vector3 dir, Vector3 c, float r, out float t)
		{
			Vector3 m = o - c;
			float b = Vector3.Dot(m, dir);
			float cc = Vector3.Dot(m, m) - r * r;
			t = 0f;
			if (cc <= 0f)
			{
				return false;
			}
			float disc = b * b - cc;
			if (disc < 0f)
			{
				return false;
			}
			t = -b - Mathf.Sqrt(disc);
			return t >= 0f;
		}

		internal static bool rayCapsule(Vector3 o, Vector3 dir, Vector3 p0, Vector3 p1, float r, float maxT, out float t, out Vector3 n)
		{
			t = 0f;
			n = Vector3.zero;
			segmentSegment(o, o, p0, p1, out Vector3 x, out Vector3 y);
			if ((x - y).sqrMagnitude <= r * r)
			{
				return false;
			}
			float best = float.MaxValue;
			Vector3 ab = p1 - p0;
			float l = Vector3.Dot(ab, ab);
			if (l > 1e-12f)
			{
				Vector3 ao = o - p0;
				Vector3 dp = dir - ab * (Vector3.Dot(dir, ab) / l);
				Vector3 op = ao - ab * (Vector3.Dot(ao, ab) / l);
				float qa = Vector3.Dot(dp, dp), qb = 2f * Vector3.Dot(dp, op), qc = Vector3.Dot(op, op) - r * r;
				float disc = qb * qb - 4f * qa * qc;
				if (qa > 1e-12f && disc >= 0f)
				{
					float tt = (-qb - Mathf.Sqrt(disc)) / (2f * qa);
					if (tt >= 0f)
					{
						Vector3 p = o + dir * tt;
						float s = Vector3.Dot(p - p0, ab) / l;
						if (s >= 0f && s <= 1f)
						{
							best = tt;
							n = (p - (p0 + ab * s)).normalized;
						}
					}
				}
			}
			if (raySphere(o, dir, p0, r, out float t0) && t0 < best)
			{
				best = t0;
				n = (o + dir * t0 - p0).normalized;
			}
			if (raySphere(o, dir, p1, r, out float t1) && t1 < best)
			{
				best = t1;
				n = (o + dir * t1 - p1).normalized;
			}
			if (best > maxT)
			{
				return false;
			}
			t = best;
			return true;
		}

		internal static bool rayObb(Vector3 o, Vector3 dir, Shape box, float maxT, out float t, out Vector3 n)
		{
			t = 0f;
			n = Vector3.zero;
			Vector3 m = o - box.p0;
			float enter = float.MinValue, exit = float.MaxValue;
			if (!slab(m, dir, box.ax, box.half.x, ref enter, ref exit, ref n) || !slab(m, dir, box.ay, box.half.y, ref enter, ref exit, ref n) || !slab(m, dir, box.az, box.half.z, ref enter, ref exit, ref n))
			{
				return false;
			}
			if (enter > exit || enter < 0f || enter > maxT)
			{
				return false;
			}
			t = enter;
			return true;
		}

		static bool slab(Vector3 m, Vector3 dir, Vector3 axis, float half, ref float enter, ref float exit, ref Vector3 enterNormal)
		{
			float oi = Vector3.Dot(m, axis), di = Vector3.Dot(dir, axis);
			if (Math.Abs(di) < 1e-12f)
			{
				return oi >= -half && oi <= half;
			}
			float t1 = (-half - oi) / di, t2 = (half - oi) / di;
			Vector3 nrm = -axis;
			if (t1 > t2)
			{
				float tmp = t1;
				t1 = t2;
				t2 = tmp;
				nrm = axis;
			}
			if (t1 > enter)
			{
				enter = t1;
				enterNormal = nrm;
			}
			exit = Math.Min(exit, t2);
			return true;
		}

		/// <summary>Both faces count; the normal faces the ray's origin.</summary>
		internal static bool rayTriangle(Vector3 o, Vector3 dir, Vector3 a, Vector3 b, Vector3 c, float maxT, out float t, out Vector3 n)
		{
			// Unity's raycasts skip the back faces of mesh colliders by default, since
			// Physics.queriesHitBackfaces is false. This stub hits a triangle from either side.
			t = 0f;
			n = Vector3.zero;
			Vector3 e1 = b - a, e2 = c - a;
			Vector3 p = Vector3.Cross(dir, e2);
			float det = Vector3.Dot(e1, p);
			if (Math.Abs(det) < 1e-14f)
			{
				return false;
			}
			float inv = 1f / det;
			Vector3 s = o - a;
			float u = Vector3.Dot(s, p) * inv;
			if (u < -1e-6f || u > 1f + 1e-6f)
			{
				return false;
			}
			Vector3 q = Vector3.Cross(s, e1);
			float v = Vector3.Dot(dir, q) * inv;
			if (v < -1e-6f || u + v > 1f + 1e-6f)
			{
				return false;
			}
			float tt = Vector3.Dot(e2, q) * inv;
			if (tt < 0f || tt > maxT)
			{
				return false;
			}
			t = tt;
			n = Vector3.Cross(e1, e2).normalized;
			if (Vector3.Dot(n, dir) > 0f)
			{
				n = -n;
			}
			return true;
		}
	}
}
