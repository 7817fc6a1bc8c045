// Stand-in for Unity: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform, ScriptableObject, attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] internal bool destroyed;
		[NonSerialized] string objectName;
		[NonSerialized] static int nextId = 1;
		[NonSerialized] internal int id = nextId++;

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		internal Object shallowCopy()
		{
			Object copy = (Object)MemberwiseClone();
			copy.id = nextId++;
			copy.destroyed = false;
			return copy;
		}

		public int GetInstanceID()
		{
			return id;
		}

		static bool isNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool an = isNull(a), bn = isNull(b);
			if (an || bn)
			{
				return an && bn;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !isNull(o);
		}

		public override bool Equals(object other)
		{
			return other is Object o ? this == o : other == null && destroyed;
		}

		public override int GetHashCode()
		{
			return id;
		}

		public override string ToString()
		{
			// The type part is the short class name, as in "Cube (GameObject)"; Unity prints the
			// full name with its namespace, as in "Cube (UnityEngine.GameObject)".
			return name + " (" + GetType().Name + ")";
		}

		public static Object Instantiate(Object original)
		{
			return Engine.instantiate(original, null, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Engine.instantiate(original, position, rotation, null);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Engine.instantiate(original, null, null, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Engine.instantiate(original, position, rotation, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Engine.instantiate(original, null, null, parent);
		}

		public static void Destroy(Object obj)
		{
			Engine.destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			Engine.destroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			Engine.destroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
			{
				go.transform.root.gameObject.dontDestroy = true;
			}
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			return Engine.findObjects(type).FirstOrDefault();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return Engine.findObjects(typeof(T)).Cast<T>().ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		[NonSerialized] internal List<Component> components = new List<Component>();
		[NonSerialized] internal bool activeSelfFlag = true;
		[NonSerialized] internal bool dontDestroy;
		[NonSerialized] internal bool asset;
		public string tag = "Untagged";
		public int layer;

		public GameObject(string name) : this(name, new Type[0])
		{
		}

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			asset = Engine.assetMode;
			Engine.register(this);
			Type transformType = components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform);
			AddComponent(transformType);
			foreach (Type t in components)
			{
				if (t != transformType)
				{
					AddComponent(t);
				}
			}
		}

		internal GameObject(string name, bool noTransform)
		{
			this.name = name;
			asset = Engine.assetMode;
			Engine.register(this);
		}

		public Transform transform
		{
			get { return (Transform)components[0]; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return activeSelfFlag; }
		}

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parentTransform)
				{
					if (!t.gameObject.activeSelfFlag)
					{
						return false;
					}
				}
				return !destroyed;
			}
		}

		public void SetActive(bool value)
		{
			if (value == activeSelfFlag)
			{
				return;
			}
			activeSelfFlag = value;
			Engine.sync(this);
		}

		public bool CompareTag(string t)
		{
			// A tag that is not defined is simply compared here, while Unity reports it as an
			// error.
			return tag == t;
		}

		public Component AddComponent(Type type)
		{
			// No component named by a RequireComponent attribute is added, unlike Unity, which
			// adds the required components along with this one.
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObjectRef = this;
			components.Add(c);
			c.name = name;
			Engine.componentAdded(c);
			return c;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public T GetComponent<T>()
		{
			return transform.GetComponent<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return transform.GetComponentInChildren<T>();
		}

		public T GetComponentInParent<T>()
		{
			return transform.GetComponentInParent<T>();
		}

		public T[] GetComponents<T>()
		{
			return transform.GetComponents<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return transform.GetComponentsInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return transform.GetComponentsInChildren<T>(includeInactive);
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in Engine.liveObjects())
			{
				if (go.activeInHierarchy && Transform.matchesPath(go.transform, name))
				{
					return go;
				}
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return Engine.liveObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject gameObjectRef;

		public GameObject gameObject
		{
			get { return gameObjectRef; }
		}

		public Transform transform
		{
			get { return gameObjectRef.transform; }
		}

		public override string name
		{
			get { return gameObjectRef != null ? gameObjectRef.name : base.name; }
			set
			{
				if (gameObjectRef != null)
				{
					gameObjectRef.name = value;
				}
				else
				{
					base.name = value;
				}
			}
		}

		public T GetComponent<T>()
		{
			foreach (Component c in gameObject.components)
			{
				if (c is T t && !c.destroyed)
				{
					return t;
				}
			}
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			return gameObject.components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> result = new List<T>();
			collect(transform, includeInactive, result);
			return result.ToArray();
		}

		static void collect<T>(Transform t, bool includeInactive, List<T> result)
		{
			if (!includeInactive && !t.gameObject.activeInHierarchy)
			{
				return;
			}
			foreach (Component c in t.gameObject.components)
			{
				if (c is T x && !c.destroyed)
				{
					result.Add(x);
				}
			}
			foreach (Transform child in t.children.ToArray())
			{
				collect(child, includeInactive, result);
			}
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				T c = t.GetComponent<T>();
				if (c != null && !c.Equals(null))
				{
					return c;
				}
			}
			return default(T);
		}
	}

	public class Behaviour : Component
	{
		[NonSerialized] bool enabledFlag = true;
		[NonSerialized] internal bool awoken;
		[NonSerialized] internal bool started;
		[NonSerialized] internal bool enableSent;

		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				if (value == enabledFlag)
				{
					return;
				}
				enabledFlag = value;
				Engine.enabledChanged(this);
			}
		}

		public bool isActiveAndEnabled
		{
			get { return enabledFlag && gameObject != null && gameObject.activeInHierarchy; }
		}

		internal bool enabledRaw
		{
			get { return enabledFlag; }
			set { enabledFlag = value; }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.startCoroutine(this, routine);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			Engine.stopCoroutine(this, routine);
		}

		public void StopAllCoroutines()
		{
			Engine.stopCoroutines(this);
		}

		public void Invoke(string methodName, float time)
		{
			Engine.invoke(this, methodName, time);
		}

		public void CancelInvoke()
		{
			Engine.cancelInvoke(this, null);
		}

		public void CancelInvoke(string methodName)
		{
			Engine.cancelInvoke(this, methodName);
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			// Only the constructor runs here; Unity's CreateInstance also calls Awake and OnEnable
			// on the new object.
			return Activator.CreateInstance<T>();
		}
	}

	public enum Space
	{
		World,
		Self
	}

	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform parentTransform;
		[NonSerialized] internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.parentTransform != null)
				{
					t = t.parentTransform;
				}
				return t;
			}
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToList().GetEnumerator();
		}

		public void SetParent(Transform p)
		{
			SetParent(p, true);
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p != null && p.IsChildOf(this))
			{
				return; // a hierarchy cannot hold a cycle: the parent stays
			}
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			if (parentTransform != null)
			{
				parentTransform.children.Remove(this);
			}
			parentTransform = p;
			if (p != null)
			{
				p.children.Add(this);
			}
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = p != null ? p.lossyScale : Vector3.one;
				localScale = new Vector3(div(scale.x, ps.x), div(scale.y, ps.y), div(scale.z, ps.z));
			}
			Engine.sync(gameObject);
		}

		static float div(float a, float b)
		{
			return b == 0f ? a : a / b;
		}

		public bool IsChildOf(Transform p)
		{
			for (Transform t = this; t != null; t = t.parentTransform)
			{
				if (t == p)
				{
					return true;
				}
			}
			return false;
		}

		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.name == part);
				if (t == null)
				{
					return null;
				}
			}
			return t;
		}

		public Transform FindChild(string path)
		{
			return Find(path);
		}

		internal static bool matchesPath(Transform t, string path)
		{
			string[] parts = path.Split('/');
			for (int i = parts.Length - 1; i >= 0; i--)
			{
				if (t == null || t.name != parts[i])
				{
					return false;
				}
				t = t.parentTransform;
			}
			return !path.StartsWith("/") || t == null;
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			get
			{
				Vector3 s = localScale;
				for (Transform t = parentTransform; t != null; t = t.parentTransform)
				{
					s = Vector3.Scale(s, t.localScale);
				}
				return s;
			}
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
			set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
			set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 m = Matrix4x4.TRS(localPosition, localRotation, localScale);
				return parentTransform == null ? m : parentTransform.localToWorldMatrix * m;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get { return localToWorldMatrix.inverse; }
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = localRotation * Vector3.Scale(p, localScale) + localPosition;
			return parentTransform == null ? v : parentTransform.TransformPoint(v);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (parentTransform != null)
			{
				p = parentTransform.InverseTransformPoint(p);
			}
			Vector3 v = Quaternion.Inverse(localRotation) * (p - localPosition);
			return new Vector3(div(v.x, localScale.x), div(v.y, localScale.y), div(v.z, localScale.z));
		}

		public Vector3 TransformDirection(Vector3 d)
		{
			return rotation * d;
		}

		public void Rotate(Vector3 eulers)
		{
			Rotate(eulers, Space.Self);
		}

		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self)
			{
				localRotation = localRotation * q;
			}
			else
			{
				rotation = q * rotation;
			}
		}

		public void Rotate(float x, float y, float z)
		{
			Rotate(new Vector3(x, y, z), Space.Self);
		}

		public void LookAt(Transform target)
		{
			LookAt(target.position, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition)
		{
			LookAt(worldPosition, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 d = worldPosition - position;
			if (d.sqrMagnitude > 1e-10f)
			{
				rotation = Quaternion.LookRotation(d, worldUp);
			}
		}
	}

	/// <summary>UI layout values kept as plain data; nothing is laid out or drawn.</summary>
	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition;
		public Vector2 sizeDelta = new Vector2(100f, 100f);
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 offsetMin;
		/// <summary>
		/// These are plain fields here. In Unity, offsetMin and offsetMax are derived from the
		/// anchors, pivot, anchoredPosition and sizeDelta, and setting them changes those values.
		/// </summary>
		public Vector2 offsetMax;
		public Vector2 pivot = new Vector2(0.5f, 0.5f);

		public Rect rect
		{
			// The size is sizeDelta alone, which matches Unity only when anchorMin equals
			// anchorMax. With stretched anchors, Unity adds the parent's size times the anchor
			// spread.
			get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); }
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute
	{
		/// <summary>
		/// The header text is dropped; Unity keeps it in the attribute's header field.
		/// </summary>
		public HeaderAttribute(string header)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class TooltipAttribute : Attribute
	{
		/// <summary>
		/// The tooltip text is dropped; Unity keeps it in the attribute's tooltip field.
		/// </summary>
		public TooltipAttribute(string tooltip)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class RangeAttribute : Attribute
	{
		/// <summary>
		/// The bounds are dropped; Unity keeps them in the attribute's min and max fields.
		/// </summary>
		public RangeAttribute(float min, float max)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class TextAreaAttribute : Attribute
	{
		public TextAreaAttribute(int minLines, int maxLines)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		/// <summary>
		/// The type is ignored and never enforced, unlike Unity, which keeps it and adds that
		/// component when the script is added.
		/// </summary>
		public RequireComponent(Type type)
		{
		}
	}
}
