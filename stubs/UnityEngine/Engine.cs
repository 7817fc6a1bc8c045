// Stand-in for Unity: the player loop. Messages by name, lifecycle, coroutines, Invoke, Instantiate, Destroy, scenes.
// The host drives it: registerScene, start, frame, reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal IEnumerator routine;
		internal object waitFor;
		internal float resumeTime;
		internal bool endOfFrame;
		internal bool done;
	}

	public class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public static class Engine
	{
		class InvokeEntry
		{
			public MonoBehaviour owner;
			public string method;
			public float at;
		}

		class SceneEntry
		{
			public string name;
			public Action build;
		}

		/// <summary>Where Debug.Log lines go; the host prints them.</summary>
		public static Action<string> log = Console.WriteLine;
		/// <summary>The host's pointer events for the next frame (run in its Update phase, as Unity's EventSystem does).</summary>
		public static Action uiEvents;
		public static bool quitRequested;
		public static string dataPath;
		internal static bool assetMode;
		static List<SceneEntry> scenes = new List<SceneEntry>();
		static List<GameObject> objects = new List<GameObject>();
		static List<Component> components = new List<Component>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<InvokeEntry> invokes = new List<InvokeEntry>();
		static List<Object> pendingDestroy = new List<Object>();
		static List<KeyValuePair<Object, float>> timedDestroy = new List<KeyValuePair<Object, float>>();
		static List<Component> batch;
		static int pendingScene = -1;
		static AsyncOperation pendingOperation;
		static int activeScene = -1;
		static float fixedAccumulator;
		static Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
		static Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		// ---- host API ----

		public static void registerScene(string name, Action build)
		{
			scenes.Add(new SceneEntry { name = name, build = build });
		}

		/// <summary>Builds prefabs and other assets: objects made inside get no messages and are not in the scene.</summary>
		public static T asset<T>(Func<T> make)
		{
			bool before = assetMode;
			assetMode = true;
			try
			{
				return make();
			}
			finally
			{
				assetMode = before;
			}
		}

		/// <summary>Clears every object, timer and scene state (tests start each run clean).</summary>
		public static void reset()
		{
			objects.Clear();
			components.Clear();
			coroutines.Clear();
			invokes.Clear();
			pendingDestroy.Clear();
			timedDestroy.Clear();
			batch = null;
			uiEvents = null;
			pendingScene = -1;
			pendingOperation = null;
			activeScene = -1;
			fixedAccumulator = 0f;
			quitRequested = false;
			Time.reset();
			// Every reset reseeds the random generator with 0, so each run gives the same numbers,
			// whereas Unity seeds Random differently at each launch.
			Random.InitState(0);
			Input.reset();
			PlayerPrefs.reload();
			SceneManager.clearEvents();
			EventSystems.EventSystem.reset();
			Cursor.visible = true;
			Cursor.lockState = CursorLockMode.None;
		}

		public static void start(string sceneName)
		{
			int index = sceneIndex(sceneName);
			if (index < 0)
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
				return;
			}
			loadNow(index, false);
		}

		/// <summary>Every component in the scene (not assets), in creation order; check destroyed and activeInHierarchy.</summary>
		internal static List<Component> liveComponents
		{
			get { return components; }
		}

		public static IEnumerable<GameObject> liveObjects()
		{
			return objects.Where(o => !o.destroyed).ToList();
		}

		public static IEnumerable<GameObject> roots()
		{
			return liveObjects().Where(o => o.transform.parent == null);
		}

		/// <summary>Runs one frame of 1/60 s real time.</summary>
		public static void frame()
		{
			// A frame always advances exactly 1/60 s of real time, whatever the host's clock says,
			// whereas Unity measures the real time that passed between frames.
			float real = 1f / 60f;
			Time.frameCount++;
			Time.unscaledDeltaTime = real;
			Time.realtimeSinceStartup += real;
			Time.unscaledTime += real;
			float dt = real * Time.timeScale;

			fixedAccumulator += dt;
			Behaviour[] all = behaviours();
			int steps = 0;
			// At most 20 fixed steps run per frame here, whereas Unity limits the catch-up by
			// capping the time fed to the fixed steps with Time.maximumDeltaTime.
			while (Time.fixedDeltaTime > 0f && fixedAccumulator >= Time.fixedDeltaTime && steps < 20)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				steps++;
				Time.deltaTime = Time.fixedDeltaTime;
				forEachStarted(all, "FixedUpdate");
				Physics.step(Time.fixedDeltaTime);
			}

			Time.deltaTime = dt;
			Time.time += dt;

			// Components made from here on are not started, so this frame's Update and LateUpdate skip them anyway.
			all = behaviours();
			foreach (Behaviour b in all)
			{
				if (!b.started && b.awoken && !b.destroyed && b.isActiveAndEnabled)
				{
					b.started = true;
					object r = send(b, "Start");
					if (r is IEnumerator e && b is MonoBehaviour mb)
					{
						startCoroutine(mb, e);
					}
				}
			}
			// The EventSystem dispatches input to the UI within the frame, as one of the Updates.
			Action events = uiEvents;
			uiEvents = null;
			events?.Invoke();
			forEachStarted(all, "Update");
			runCoroutines(false);
			runInvokes();
			Animator.step(dt);
			forEachStarted(all, "LateUpdate");
			runCoroutines(true);
			Input.endFrame();

			for (int i = timedDestroy.Count - 1; i >= 0; i--)
			{
				if (timedDestroy[i].Value <= Time.time)
				{
					pendingDestroy.Add(timedDestroy[i].Key);
					timedDestroy.RemoveAt(i);
				}
			}
			while (pendingDestroy.Count > 0)
			{
				Object[] list = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (Object o in list)
				{
					destroyNow(o);
				}
			}
			components.RemoveAll(c => c.destroyed);
			objects.RemoveAll(o => o.destroyed);

			if (pendingScene >= 0)
			{
				int index = pendingScene;
				AsyncOperation op = pendingOperation;
				pendingScene = -1;
				pendingOperation = null;
				loadNow(index, true);
				if (op != null)
				{
					op.progress = 1f;
					op.isDone = true;
				}
			}
		}

		// ---- scenes ----

		internal static int sceneIndex(string name)
		{
			return scenes.FindIndex(s => s.name == name);
		}

		internal static string sceneName(int index)
		{
			return index >= 0 && index < scenes.Count ? scenes[index].name : "";
		}

		internal static int activeSceneIndex
		{
			get { return activeScene; }
		}

		internal static AsyncOperation requestLoad(int index, string name)
		{
			if (index < 0 || index >= scenes.Count)
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return null;
			}
			pendingScene = index;
			pendingOperation = new AsyncOperation();
			pendingOperation.progress = 0.9f;
			return pendingOperation;
		}

		static void loadNow(int index, bool levelWasLoaded)
		{
			foreach (GameObject root in roots().ToList())
			{
				if (!root.dontDestroy)
				{
					destroyNow(root);
				}
			}
			components.RemoveAll(c => c.destroyed);
			objects.RemoveAll(o => o.destroyed);
			activeScene = index;
			// Unity prints no such line when it loads a scene; here it reaches the host through
			// Debug.Log.
			Debug.Log("Loading scene " + scenes[index].name);
			List<Component> saved = beginBatch();
			try
			{
				scenes[index].build();
			}
			catch (Exception e)
			{
				logException(e);
			}
			endBatch(saved);
			SceneManager.raiseLoaded(SceneManager.GetActiveScene());
			foreach (Behaviour b in behaviours())
			{
				if (!b.destroyed && levelWasLoaded)
				{
					send(b, "OnLevelWasLoaded", index);
				}
			}
		}

		// ---- objects and lifecycle ----

		internal static void register(GameObject go)
		{
			if (!go.asset)
			{
				objects.Add(go);
			}
		}

		internal static void componentAdded(Component c)
		{
			if (c.gameObject.asset)
			{
				return;
			}
			components.Add(c);
			if (batch != null)
			{
				batch.Add(c);
			}
			else if (c is Behaviour b)
			{
				syncOne(b);
			}
		}

		static List<Component> beginBatch()
		{
			List<Component> saved = batch;
			batch = new List<Component>();
			return saved;
		}

		static void endBatch(List<Component> saved)
		{
			List<Component> list = batch;
			batch = saved;
			foreach (Component c in list)
			{
				serializedDefaults(c, 0);
			}
			foreach (Component c in list)
			{
				if (c is Behaviour b && !c.destroyed)
				{
					syncOne(b);
				}
			}
		}

		static Behaviour[] behaviours()
		{
			return components.OfType<Behaviour>().ToArray();
		}

		static void forEachStarted(Behaviour[] all, string message)
		{
			foreach (Behaviour b in all)
			{
				if (b.started && !b.destroyed && b.isActiveAndEnabled)
				{
					send(b, message);
				}
			}
		}

		internal static IEnumerable<Object> findObjects(Type type)
		{
			if (typeof(GameObject).IsAssignableFrom(type))
			{
				return liveObjects().Where(o => o.activeInHierarchy).Cast<Object>().ToList();
			}
			return components.Where(c => !c.destroyed && type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy).Cast<Object>().ToList();
		}

		internal static void sync(GameObject go)
		{
			if (go.asset || go.destroyed)
			{
				return;
			}
			foreach (Behaviour b in go.GetComponentsInChildren<Behaviour>(true))
			{
				syncOne(b);
			}
		}

		static void syncOne(Behaviour b)
		{
			if (b.destroyed || b.gameObject.asset)
			{
				return;
			}
			if (batch != null && batch.Contains(b))
			{
				return;
			}
			bool active = b.gameObject.activeInHierarchy;
			if (active && !b.awoken)
			{
				b.awoken = true;
				send(b, "Awake");
			}
			bool shouldBeEnabled = active && b.enabledRaw && b.awoken && !b.destroyed;
			if (shouldBeEnabled && !b.enableSent)
			{
				b.enableSent = true;
				send(b, "OnEnable");
			}
			else if (!shouldBeEnabled && b.enableSent)
			{
				b.enableSent = false;
				send(b, "OnDisable");
			}
			if (!b.gameObject.activeInHierarchy && b is MonoBehaviour mb)
			{
				stopCoroutines(mb);
			}
		}

		internal static void enabledChanged(Behaviour b)
		{
			syncOne(b);
		}

		internal static void destroy(Object obj, float t)
		{
			if (obj == null)
			{
				return;
			}
			if (t > 0f)
			{
				timedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
			}
			else if (!pendingDestroy.Contains(obj))
			{
				pendingDestroy.Add(obj);
			}
		}

		internal static void destroyNow(Object obj)
		{
			if (obj == null)
			{
				return;
			}
			if (obj is GameObject go)
			{
				List<Component> all = go.GetComponentsInChildren<Component>(true).ToList();
				foreach (Behaviour b in all.OfType<Behaviour>())
				{
					if (b.enableSent)
					{
						b.enableSent = false;
						send(b, "OnDisable");
					}
				}
				foreach (Behaviour b in all.OfType<Behaviour>())
				{
					if (b.awoken)
					{
						send(b, "OnDestroy");
					}
				}
				if (go.transform.parent != null)
				{
					go.transform.parent.children.Remove(go.transform);
				}
				foreach (Component c in all)
				{
					c.destroyed = true;
					c.gameObject.destroyed = true;
				}
			}
			else if (obj is Component c)
			{
				if (c is Behaviour b)
				{
					if (b.enableSent)
					{
						b.enableSent = false;
						send(b, "OnDisable");
					}
					if (b.awoken)
					{
						send(b, "OnDestroy");
					}
				}
				c.destroyed = true;
				c.gameObject.components.Remove(c);
			}
			else
			{
				obj.destroyed = true;
			}
		}

		// ---- messages ----

		static MethodInfo findMethod(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			if (methodCache.TryGetValue(key, out MethodInfo found))
			{
				return found;
			}
			MethodInfo m = null;
			for (Type t = type; t != null && m == null; t = t.BaseType)
			{
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && !x.IsGenericMethod && x.GetParameters().Length <= 1);
			}
			methodCache[key] = m;
			return m;
		}

		/// <summary>Sends a message by name to one component, as Unity does; an exception is logged and the frame goes on.</summary>
		public static object send(Component c, string name, params object[] args)
		{
			MethodInfo m = findMethod(c.GetType(), name);
			if (m == null)
			{
				return null;
			}
			ParameterInfo[] ps = m.GetParameters();
			object[] actual = new object[ps.Length];
			for (int i = 0; i < ps.Length; i++)
			{
				actual[i] = i < args.Length ? args[i] : (ps[i].ParameterType.IsValueType ? Activator.CreateInstance(ps[i].ParameterType) : null);
			}
			try
			{
				return m.Invoke(c, actual);
			}
			catch (TargetInvocationException e)
			{
				logException(e.InnerException ?? e);
			}
			catch (Exception e)
			{
				logException(e);
			}
			return null;
		}

		internal static void logException(Exception e)
		{
			string where = e.StackTrace == null ? "" : e.StackTrace.Split('\n').FirstOrDefault(l => l.Contains(" in ") || l.Contains("at ")) ?? "";
			// An exception is logged as one line with its type, its message and the first frame of
			// its stack, whereas Unity's console keeps the whole stack trace.
			log(e.GetType().Name + ": " + e.Message + " " + where.Trim());
		}

		// ---- coroutines ----

		internal static Coroutine startCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
			{
				return null;
			}
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { owner = owner, routine = routine };
			co.stack.Push(routine);
			coroutines.Add(co);
			step(co);
			return co;
		}

		static void step(Coroutine co)
		{
			co.waitFor = null;
			co.resumeTime = 0f;
			co.endOfFrame = false;
			while (co.stack.Count > 0)
			{
				IEnumerator top = co.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					logException(e);
					co.done = true;
					return;
				}
				if (!more)
				{
					co.stack.Pop();
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested)
				{
					co.stack.Push(nested);
					continue;
				}
				if (current is WaitForSeconds w)
				{
					co.resumeTime = Time.time + w.seconds;
				}
				else if (current is WaitForEndOfFrame)
				{
					co.endOfFrame = true;
				}
				else if (current is Coroutine || current is AsyncOperation)
				{
					co.waitFor = current;
				}
				return;
			}
			co.done = true;
		}

		static bool ready(Coroutine co)
		{
			if (co.waitFor is Coroutine other)
			{
				return other.done;
			}
			if (co.waitFor is AsyncOperation op)
			{
				return op.isDone;
			}
			return Time.time >= co.resumeTime;
		}

		static void runCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done)
				{
					continue;
				}
				if (co.owner == null || !co.owner.gameObject.activeInHierarchy)
				{
					co.done = true;
					continue;
				}
				if (co.endOfFrame == endOfFrame && ready(co))
				{
					step(co);
				}
			}
			coroutines.RemoveAll(c => c.done);
		}

		internal static void stopCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine co in coroutines)
			{
				if (co.owner == owner && co.routine == routine)
				{
					co.done = true;
				}
			}
		}

		internal static void stopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine co in coroutines)
			{
				if (co.owner == (object)owner)
				{
					co.done = true;
				}
			}
		}

		// ---- Invoke ----

		internal static void invoke(MonoBehaviour owner, string method, float time)
		{
			invokes.Add(new InvokeEntry { owner = owner, method = method, at = Time.time + time });
		}

		internal static void cancelInvoke(MonoBehaviour owner, string method)
		{
			invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
		}

		static void runInvokes()
		{
			foreach (InvokeEntry entry in invokes.ToArray())
			{
				if (!invokes.Contains(entry))
				{
					continue;
				}
				if (entry.owner == null)
				{
					invokes.Remove(entry);
					continue;
				}
				if (entry.at <= Time.time)
				{
					invokes.Remove(entry);
					// A name with no matching method is skipped silently here, whereas Unity logs
					// an error that the invoked method couldn't be called.
					send(entry.owner, entry.method);
				}
			}
		}

		// ---- Instantiate ----

		internal static Object instantiate(Object original, Vector3? position, Quaternion? rotation, Transform parent)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				Object copy = original.shallowCopy();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<Component> saved = beginBatch();
			bool before = assetMode;
			assetMode = false;
			GameObject root;
			try
			{
				root = copyObject(source, map);
				foreach (KeyValuePair<object, object> pair in map.ToList())
				{
					if (pair.Key is Component c)
					{
						copyFields(c, (Component)pair.Value, map);
					}
				}
			}
			finally
			{
				assetMode = before;
			}
			root.name = source.name + "(Clone)";
			if (parent != null)
			{
				root.transform.SetParent(parent, false);
			}
			if (position.HasValue)
			{
				root.transform.position = position.Value;
				root.transform.rotation = rotation.Value;
			}
			endBatch(saved);
			return original is GameObject ? root : (Object)map[original];
		}

		static GameObject copyObject(GameObject source, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(source.name, true);
			go.tag = source.tag;
			go.layer = source.layer;
			go.activeSelfFlag = source.activeSelfFlag;
			map[source] = go;
			foreach (Component c in source.components)
			{
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.gameObjectRef = go;
				go.components.Add(copy);
				map[c] = copy;
				if (c is Behaviour b)
				{
					((Behaviour)copy).enabledRaw = b.enabledRaw;
				}
				componentAdded(copy);
			}
			Transform t = source.transform, ct = go.transform;
			ct.localPosition = t.localPosition;
			ct.localRotation = t.localRotation;
			ct.localScale = t.localScale;
			foreach (Transform child in t.children)
			{
				GameObject cc = copyObject(child.gameObject, map);
				cc.transform.parentTransform = ct;
				ct.children.Add(cc.transform);
			}
			return go;
		}

		static bool stubType(Type t)
		{
			return t.Assembly == typeof(Object).Assembly;
		}

		static FieldInfo[] serializedFields(Type type)
		{
			if (fieldCache.TryGetValue(type, out FieldInfo[] found))
			{
				return found;
			}
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized || f.IsDefined(typeof(CompilerGeneratedAttribute)) && !stubType(t))
					{
						continue;
					}
					if (stubType(t) || ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && serializable(f.FieldType)))
					{
						list.Add(f);
					}
				}
			}
			fieldCache[type] = list.ToArray();
			return fieldCache[type];
		}

		static bool serializable(Type t)
		{
			if (typeof(Delegate).IsAssignableFrom(t))
			{
				return false;
			}
			if (t.IsArray)
			{
				return serializable(t.GetElementType());
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return serializable(t.GetGenericArguments()[0]);
			}
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || (t.IsSerializable && !t.IsGenericType && !t.IsAbstract && !t.IsInterface);
		}

		static void copyFields(object source, object target, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in serializedFields(source.GetType()))
			{
				f.SetValue(target, cloneValue(f.GetValue(source), map, 0));
			}
		}

		static object cloneValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum)
			{
				return v;
			}
			if (v is Object o)
			{
				return map.TryGetValue(o, out object mapped) ? mapped : o;
			}
			Type t = v.GetType();
			if (t.IsValueType || depth > 8)
			{
				return v;
			}
			if (v is Array a)
			{
				Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					copy.SetValue(cloneValue(a.GetValue(i), map, depth + 1), i);
				}
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)v)
				{
					list.Add(cloneValue(item, map, depth + 1));
				}
				return list;
			}
			if (t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && t.Namespace != "System" && !(t.Namespace ?? "").StartsWith("System."))
			{
				object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
				foreach (FieldInfo f in serializedFields(t))
				{
					f.SetValue(copy, cloneValue(f.GetValue(v), map, depth + 1));
				}
				return copy;
			}
			return v;
		}

		/// <summary>Unity's loader makes null serialized arrays, lists and strings empty and null [Serializable] classes new.</summary>
		static void serializedDefaults(object target, int depth)
		{
			if (target == null || depth > 3 || stubType(target.GetType()))
			{
				return;
			}
			foreach (FieldInfo f in serializedFields(target.GetType()))
			{
				Type t = f.FieldType;
				object v = f.GetValue(target);
				if (v == null)
				{
					if (t.IsArray)
					{
						v = Array.CreateInstance(t.GetElementType(), 0);
					}
					else if (t == typeof(string))
					{
						v = "";
					}
					else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
					{
						v = Activator.CreateInstance(t);
					}
					else if (t.IsClass && !typeof(Object).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
					{
						v = Activator.CreateInstance(t);
					}
					f.SetValue(target, v);
				}
				if (v != null && t.IsClass && t.IsSerializable && !t.IsArray && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && !t.IsGenericType)
				{
					serializedDefaults(v, depth + 1);
				}
			}
		}
	}
}
