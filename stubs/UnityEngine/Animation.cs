// Stand-in for Unity: animation (plain, real). AnimationCurve, clips with keyframed transform curves and events,
// the Animator with a small controller the host builds, and the legacy Animation component.
//
// How the host builds an Animator controller (a shared asset; each Animator instance keeps its own runtime state):
//   AnimationClip swing = new AnimationClip { name = "Swing", length = 1f };            // wrapMode Default: holds the last frame
//   swing.SetCurve("Hips/Arm", typeof(Transform), "localPosition.z", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f)));
//   swing.SetCurve("Hips/Arm", typeof(Transform), "localEulerAngles.x", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 90f)));
//   swing.AddEvent(new AnimationEvent { time = 0.5f, functionName = "OnShoot" });
//   RuntimeAnimatorController c = new RuntimeAnimatorController { name = "Archer" };
//   AnimatorControllerLayer body = c.AddLayer("Base", 1f);
//   body.AddState("Swing", swing).AddCondition(AnimatorConditionMode.If, 0f, "IsAttacking");   // bool true
//   body.AddState("Attack2", other).AddCondition(AnimatorConditionMode.Equals, 2f, "IsAttacking"); // int == 2
//   animator.runtimeAnimatorController = c;
// Each frame, per layer: a state that has hasExitTime and has not played its clip to the end yet stays; otherwise the
// first state whose conditions all hold plays (a state without conditions always holds), else none. A newly chosen
// state restarts its clip at time 0. Time runs by deltaTime; a clip loops if its wrapMode is Loop, else it holds its end.
// Curves: "localPosition.x|y|z" and "localEulerAngles.x|y|z" (degrees) on typeof(Transform), on a child path relative
// to the animated object ("" is the object itself); components without a curve keep their value. A clip's length is
// what the host sets, else its last key or event time.
// Like Unity's "write defaults", every property any clip of the controller animates is first put back to the value it had
// when the Animator first ran, then the layers are applied in order (layer 0 at weight 1, others blended by their
// weight; a layer at weight 0 neither writes nor sends events). Events crossed this frame (also on loop wrap-around)
// are sent by name to every MonoBehaviour on the Animator's object while it is enabled and fireEvents is on.
// The legacy Animation plays its named clips the same way (no write defaults; a clip that does not loop stops on its last frame).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default,
		Loop
	}

	public enum AnimatorCullingMode
	{
		AlwaysAnimate
	}

	/// <summary>As Unity's editor: If tests a bool, the others compare an int or float with the threshold.</summary>
	public enum AnimatorConditionMode
	{
		If,
		Greater,
		Equals
	}

	[Serializable]
	public struct Keyframe
	{
		public float time;
		public float value;

		public Keyframe(float time, float value)
		{
			this.time = time;
			this.value = value;
		}
	}

	/// <summary>Keys sorted by time; Evaluate is Unity's cubic Hermite with flat tangents (the only keys made here), clamped outside the keys.</summary>
	[Serializable]
	public class AnimationCurve
	{
		Keyframe[] keyList;

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		public Keyframe[] keys
		{
			get { return (Keyframe[])keyList.Clone(); }
			set { keyList = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToArray(); }
		}

		public int length
		{
			get { return keyList.Length; }
		}

		public float Evaluate(float time)
		{
			Keyframe[] k = keyList;
			if (k.Length == 0)
			{
				return 0f;
			}
			if (time <= k[0].time)
			{
				return k[0].value;
			}
			if (time >= k[k.Length - 1].time)
			{
				return k[k.Length - 1].value;
			}
			int i = 0;
			while (time >= k[i + 1].time)
			{
				i++;
			}
			Keyframe a = k[i], b = k[i + 1];
			float dt = b.time - a.time;
			if (dt <= 0f)
			{
				return a.value;
			}
			float t = (time - a.time) / dt;
			float t2 = t * t, t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * a.value + (-2f * t3 + 3f * t2) * b.value;
		}
	}

	/// <summary>A method name sent to the scripts on the animated object when the clip's time passes `time`.</summary>
	public class AnimationEvent
	{
		public float time;
		public string functionName;
	}

	/// <summary>One animated transform (by path) of a clip: a curve per component, null where not animated.</summary>
	internal class ClipTrack
	{
		internal string path;
		internal AnimationCurve[] position = new AnimationCurve[3];
		internal AnimationCurve[] euler = new AnimationCurve[3];

		internal bool hasPosition
		{
			get { return position.Any(c => c != null); }
		}

		internal bool hasRotation
		{
			get { return euler.Any(c => c != null); }
		}

		static float value(AnimationCurve c, float time, float current)
		{
			return c == null ? current : c.Evaluate(time);
		}

		internal void apply(Transform t, float time, float weight)
		{
			if (hasPosition)
			{
				Vector3 v = t.localPosition;
				Vector3 s = new Vector3(value(position[0], time, v.x), value(position[1], time, v.y), value(position[2], time, v.z));
				t.localPosition = weight >= 1f ? s : Vector3.Lerp(v, s, weight);
			}
			if (hasRotation)
			{
				Quaternion q = t.localRotation;
				Vector3 e = q.eulerAngles;
				Quaternion s = Quaternion.Euler(value(euler[0], time, e.x), value(euler[1], time, e.y), value(euler[2], time, e.z));
				t.localRotation = weight >= 1f ? s : Quaternion.Slerp(q, s, weight);
			}
		}
	}

	/// <summary>A clip's track resolved on one instance's hierarchy.</summary>
	internal struct BoundTrack
	{
		internal ClipTrack track;
		internal Transform target;
	}

	public sealed class AnimationClip : Object
	{
		internal List<ClipTrack> tracks = new List<ClipTrack>();
		internal List<AnimationEvent> eventList = new List<AnimationEvent>();
		float lengthSet = -1f;
		public WrapMode wrapMode;

		/// <summary>Seconds; the host sets it, else the last key or event time.</summary>
		public float length
		{
			get
			{
				if (lengthSet >= 0f)
				{
					return lengthSet;
				}
				float last = 0f;
				foreach (ClipTrack t in tracks)
				{
					foreach (AnimationCurve c in t.position.Concat(t.euler))
					{
						if (c != null && c.length > 0)
						{
							last = Math.Max(last, c.keys[c.length - 1].time);
						}
					}
				}
				foreach (AnimationEvent e in eventList)
				{
					last = Math.Max(last, e.time);
				}
				return last;
			}
			set { lengthSet = value; }
		}

		internal bool loops
		{
			get { return wrapMode == WrapMode.Loop; }
		}

		/// <summary>Unity's API: type must be typeof(Transform); a null curve removes that property's curve.</summary>
		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
		{
			if (type != typeof(Transform))
			{
				throw new ArgumentException("AnimationClip.SetCurve: only Transform properties are animated here, not " + type);
			}
			string[] parts = propertyName.Split('.');
			string[] axes = { "x", "y", "z" };
			int axis = parts.Length == 2 ? Array.IndexOf(axes, parts[1]) : -1;
			relativePath = relativePath ?? "";
			ClipTrack track = tracks.FirstOrDefault(t => t.path == relativePath);
			if (track == null)
			{
				track = new ClipTrack { path = relativePath };
				tracks.Add(track);
			}
			AnimationCurve[] target = null;
			switch (parts[0])
			{
				case "localPosition":
					target = track.position;
					break;
				case "localEulerAngles":
					target = track.euler;
					break;
			}
			if (target == null || axis < 0 || axis >= target.Length)
			{
				throw new ArgumentException("AnimationClip.SetCurve: unknown property " + propertyName);
			}
			target[axis] = curve;
		}

		public void AddEvent(AnimationEvent evt)
		{
			int i = eventList.Count;
			while (i > 0 && eventList[i - 1].time > evt.time)
			{
				i--;
			}
			eventList.Insert(i, evt);
		}

		/// <summary>The clip time at which to sample for a running time t.</summary>
		internal float sampleTime(float t, WrapMode mode)
		{
			float len = length;
			if (len <= 0f)
			{
				return 0f;
			}
			if (mode == WrapMode.Loop)
			{
				return Mathf.Repeat(t, len);
			}
			return Mathf.Clamp(t, 0f, len);
		}

		/// <summary>Events whose time lies in [from, to) of the running time; a held clip also gives those at its end once.</summary>
		internal void crossed(float from, float to, bool loop, List<AnimationEvent> into)
		{
			float len = length;
			if (eventList.Count == 0 || to <= from)
			{
				return;
			}
			if (!loop || len <= 0f)
			{
				if ((len > 0f && from >= len) || (len <= 0f && from > 0f))
				{
					return;
				}
				foreach (AnimationEvent e in eventList)
				{
					if (e.time >= from && (e.time < to || (to >= len && e.time <= len)))
					{
						into.Add(e);
					}
				}
				return;
			}
			int first = (int)Math.Floor(from / len), last = (int)Math.Floor(to / len);
			for (int k = first; k <= last && k - first < 1000; k++)
			{
				float a = from - k * len, b = to - k * len;
				foreach (AnimationEvent e in eventList)
				{
					if (e.time >= a && e.time < b && e.time <= len)
					{
						into.Add(e);
					}
				}
			}
		}

		internal List<BoundTrack> bind(Transform root)
		{
			List<BoundTrack> list = new List<BoundTrack>();
			foreach (ClipTrack t in tracks)
			{
				Transform target = t.path == "" ? root : root.Find(t.path);
				if (target != null)
				{
					list.Add(new BoundTrack { track = t, target = target });
				}
			}
			return list;
		}

		internal static void apply(List<BoundTrack> bound, float time, float weight)
		{
			foreach (BoundTrack b in bound)
			{
				if (b.target != null)
				{
					b.track.apply(b.target, time, weight);
				}
			}
		}

		static Dictionary<string, bool> receivers = new Dictionary<string, bool>();

		static bool receives(Type type, string method)
		{
			string key = type.FullName + ":" + method;
			if (!receivers.TryGetValue(key, out bool found))
			{
				for (Type t = type; t != null && !found; t = t.BaseType)
				{
					found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Any(m => m.Name == method && !m.IsGenericMethod && m.GetParameters().Length <= 1);
				}
				receivers[key] = found;
			}
			return found;
		}

		/// <summary>Sends each event to every MonoBehaviour on the owner's object, as long as the owner stays enabled.</summary>
		internal static void send(Behaviour owner, List<KeyValuePair<AnimationClip, AnimationEvent>> events, Func<bool> allowed)
		{
			foreach (KeyValuePair<AnimationClip, AnimationEvent> pair in events)
			{
				if (owner.destroyed || !owner.isActiveAndEnabled || !allowed())
				{
					return;
				}
				string method = pair.Value.functionName;
				bool received = false;
				foreach (Component c in owner.gameObject.components.ToArray())
				{
					if (c is MonoBehaviour && !c.destroyed && receives(c.GetType(), method))
					{
						received = true;
						Engine.send(c, method);
					}
				}
				if (!received)
				{
					Debug.LogError("'" + owner.name + "' AnimationEvent '" + method + "' on animation '" + pair.Key.name + "' has no receiver! Are you missing a component?");
				}
			}
		}
	}

	public class AnimatorCondition
	{
		public AnimatorConditionMode mode;
		public string parameter;
		public float threshold;
	}

	public class AnimatorState
	{
		public string name;
		public AnimationClip clip;
		/// <summary>Once started, the state plays its clip to the end before the conditions are looked at again.</summary>
		public bool hasExitTime;
		public List<AnimatorCondition> conditions = new List<AnimatorCondition>();

		public AnimatorState(string name, AnimationClip clip)
		{
			this.name = name;
			this.clip = clip;
		}

		/// <summary>Unity's argument order (mode, threshold, parameter); returns the state so conditions chain (all must hold).</summary>
		public AnimatorState AddCondition(AnimatorConditionMode mode, float threshold, string parameter)
		{
			conditions.Add(new AnimatorCondition { mode = mode, threshold = threshold, parameter = parameter });
			return this;
		}
	}

	public class AnimatorControllerLayer
	{
		public string name;
		public float defaultWeight;
		public List<AnimatorState> states = new List<AnimatorState>();
		public AnimatorState AddState(string name, AnimationClip clip)
		{
			AnimatorState s = new AnimatorState(name, clip);
			states.Add(s);
			return s;
		}
	}

	/// <summary>The controller asset the host builds: layers of states, each state a clip and conditions on parameters.</summary>
	public class RuntimeAnimatorController : Object
	{
		public List<AnimatorControllerLayer> layers = new List<AnimatorControllerLayer>();

		public AnimatorControllerLayer AddLayer(string name, float defaultWeight)
		{
			AnimatorControllerLayer layer = new AnimatorControllerLayer { name = name, defaultWeight = defaultWeight };
			layers.Add(layer);
			return layer;
		}

		public AnimationClip[] animationClips
		{
			get { return layers.SelectMany(l => l.states).Where(s => s.clip != null).Select(s => s.clip).Distinct().ToArray(); }
		}
	}

	public class Animator : Behaviour
	{
		class LayerRun
		{
			internal AnimatorState state;
			internal float time;
			internal bool hold;
			internal bool completed;
		}

		class Pose
		{
			internal Vector3 position;
			internal Quaternion rotation;
			internal bool hasPosition, hasRotation;
		}

		RuntimeAnimatorController controller;
		public AnimatorCullingMode cullingMode;
		[NonSerialized] public bool fireEvents = true;
		[NonSerialized] Dictionary<string, float> values = new Dictionary<string, float>();
		[NonSerialized] RuntimeAnimatorController ready;
		[NonSerialized] float[] weights;
		[NonSerialized] LayerRun[] runs;
		[NonSerialized] bool bound;
		[NonSerialized] Dictionary<Transform, Pose> defaults;
		[NonSerialized] Dictionary<AnimationClip, List<BoundTrack>> clipTargets;

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return controller; }
			set
			{
				controller = value;
				ready = null;
			}
		}

		/// <summary>Per-instance layer state, made when first needed or after the controller changed.</summary>
		bool ensure()
		{
			if (controller == null)
			{
				return false;
			}
			if (ready != controller)
			{
				ready = controller;
				weights = controller.layers.Select(l => l.defaultWeight).ToArray();
				runs = controller.layers.Select(l => new LayerRun()).ToArray();
				bound = false;
			}
			return true;
		}

		void bind()
		{
			defaults = new Dictionary<Transform, Pose>();
			clipTargets = new Dictionary<AnimationClip, List<BoundTrack>>();
			foreach (AnimationClip clip in controller.animationClips)
			{
				List<BoundTrack> list = clip.bind(transform);
				clipTargets[clip] = list;
				foreach (BoundTrack b in list)
				{
					if (!defaults.TryGetValue(b.target, out Pose p))
					{
						p = new Pose { position = b.target.localPosition, rotation = b.target.localRotation };
						defaults[b.target] = p;
					}
					p.hasPosition |= b.track.hasPosition;
					p.hasRotation |= b.track.hasRotation;
				}
			}
			bound = true;
		}

		// ---- parameters ----

		float get(string name)
		{
			return values.TryGetValue(name, out float v) ? v : 0f;
		}

		public void SetBool(string name, bool value)
		{
			values[name] = value ? 1f : 0f;
		}

		public void SetInteger(string name, int value)
		{
			values[name] = value;
		}

		// ---- layers ----

		public int GetLayerIndex(string layerName)
		{
			return controller == null ? -1 : controller.layers.FindIndex(l => l.name == layerName);
		}

		public void SetLayerWeight(int layerIndex, float weight)
		{
			if (!ensure() || layerIndex < 0 || layerIndex >= weights.Length)
			{
				Debug.LogError("Invalid Layer Index '" + layerIndex + "'");
				return;
			}
			weights[layerIndex] = weight;
		}

		// ---- playing ----

		bool holds(AnimatorState s)
		{
			foreach (AnimatorCondition c in s.conditions)
			{
				float v = get(c.parameter);
				bool ok;
				switch (c.mode)
				{
					case AnimatorConditionMode.If:
						ok = v != 0f;
						break;
					case AnimatorConditionMode.Greater:
						ok = v > c.threshold;
						break;
					default:
						ok = v == c.threshold;
						break;
				}
				if (!ok)
				{
					return false;
				}
			}
			return true;
		}

		AnimatorState choose(AnimatorControllerLayer layer, LayerRun run)
		{
			if (run.state != null && run.hold && !run.completed)
			{
				return run.state;
			}
			foreach (AnimatorState s in layer.states)
			{
				if (holds(s))
				{
					return s;
				}
			}
			return null;
		}

		void advance(float dt)
		{
			if (!ensure())
			{
				return;
			}
			if (!bound)
			{
				bind();
			}
			foreach (KeyValuePair<Transform, Pose> pair in defaults)
			{
				Transform t = pair.Key;
				if (t != null)
				{
					if (pair.Value.hasPosition)
					{
						t.localPosition = pair.Value.position;
					}
					if (pair.Value.hasRotation)
					{
						t.localRotation = pair.Value.rotation;
					}
				}
			}
			List<AnimationEvent> crossed = new List<AnimationEvent>();
			List<KeyValuePair<AnimationClip, AnimationEvent>> events = new List<KeyValuePair<AnimationClip, AnimationEvent>>();
			for (int i = 0; i < runs.Length; i++)
			{
				LayerRun run = runs[i];
				AnimatorState s = choose(controller.layers[i], run);
				if (s != run.state)
				{
					run.state = s;
					run.time = 0f;
					run.completed = false;
					run.hold = s != null && s.hasExitTime;
				}
				if (s == null)
				{
					continue;
				}
				AnimationClip clip = s.clip;
				if (clip == null)
				{
					run.completed = true;
					continue;
				}
				float len = clip.length;
				float from = run.time, to = from + dt;
				if (to >= len)
				{
					run.completed = true;
				}
				run.time = clip.loops && len > 0f && to >= len ? to - (float)Math.Floor(to / len) * len : to;
				float weight = i == 0 ? 1f : Mathf.Clamp01(weights[i]);
				if (weight <= 0f)
				{
					continue;
				}
				if (clipTargets.TryGetValue(clip, out List<BoundTrack> targets))
				{
					AnimationClip.apply(targets, clip.sampleTime(to, clip.wrapMode), weight);
				}
				if (fireEvents)
				{
					crossed.Clear();
					clip.crossed(from, to, clip.loops, crossed);
					events.AddRange(crossed.Select(e => new KeyValuePair<AnimationClip, AnimationEvent>(clip, e)));
				}
			}
			if (events.Count > 0)
			{
				AnimationClip.send(this, events, () => fireEvents);
			}
		}

		/// <summary>Called by the player loop once per frame after Invoke and before LateUpdate: every active, enabled
		/// Animator and every playing legacy Animation in the scene advances by dt.</summary>
		internal static void step(float dt)
		{
			List<Component> list = Engine.liveComponents;
			int count = list.Count;
			for (int i = 0; i < count && i < list.Count; i++)
			{
				Component c = list[i];
				if (c.destroyed || !(c is Behaviour b) || !b.isActiveAndEnabled)
				{
					continue;
				}
				if (c is Animator a)
				{
					a.advance(dt);
				}
				else if (c is Animation an)
				{
					an.advance(dt);
				}
			}
		}
	}

	public sealed class AnimationState
	{
		internal Animation owner;
		internal bool playing;
		internal List<BoundTrack> targets;
		bool wrapSet;
		WrapMode wrap;
		public string name;
		public AnimationClip clip;
		public float time;

		public float length
		{
			get { return clip.length; }
		}

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}

		/// <summary>The clip's wrap mode, or the Animation's when the clip's is Default, unless set here.</summary>
		public WrapMode wrapMode
		{
			get { return wrapSet ? wrap : clip.wrapMode != WrapMode.Default ? clip.wrapMode : owner.wrapMode; }
			set
			{
				wrap = value;
				wrapSet = true;
			}
		}

		internal void sample(float weight)
		{
			if (targets == null)
			{
				targets = clip.bind(owner.transform);
			}
			AnimationClip.apply(targets, clip.sampleTime(time, wrapMode), weight);
		}
	}

	/// <summary>The legacy Animation component: named clips, one playing at a time.</summary>
	public sealed class Animation : Behaviour
	{
		[Serializable]
		class Entry
		{
			public string name;
			public AnimationClip clip;
		}

		public AnimationClip clip;
		public bool playAutomatically = true;
		public WrapMode wrapMode;
		List<Entry> entries = new List<Entry>();
		[NonSerialized] Dictionary<string, AnimationState> states;

		Dictionary<string, AnimationState> stateMap()
		{
			if (states == null)
			{
				states = new Dictionary<string, AnimationState>();
				foreach (Entry e in entries)
				{
					addState(e.name, e.clip);
				}
			}
			if (clip != null && !states.ContainsKey(clip.name ?? ""))
			{
				addState(clip.name ?? "", clip);
			}
			return states;
		}

		void addState(string name, AnimationClip c)
		{
			states[name] = new AnimationState { owner = this, name = name, clip = c };
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			entries.RemoveAll(e => e.name == newName);
			entries.Add(new Entry { name = newName, clip = clip });
			if (states != null)
			{
				addState(newName, clip);
			}
		}

		public AnimationState this[string name]
		{
			get { return name != null && stateMap().TryGetValue(name, out AnimationState s) ? s : null; }
		}

		public bool Play()
		{
			return clip != null && Play(clip.name);
		}

		/// <summary>Stops the other clips; a clip already playing goes on without rewinding, as in Unity.</summary>
		public bool Play(string animation)
		{
			AnimationState s = this[animation];
			if (s == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			foreach (AnimationState other in stateMap().Values)
			{
				if (other != s && other.playing)
				{
					other.playing = false;
					other.time = 0f;
				}
			}
			if (!s.playing)
			{
				s.playing = true;
				s.time = 0f;
			}
			return true;
		}

		/// <summary>Poses the object at the current time of every playing clip, without sending events.</summary>
		public void Sample()
		{
			foreach (AnimationState s in stateMap().Values.Where(x => x.playing).ToList())
			{
				s.sample(1f);
			}
		}

		void OnEnable()
		{
			if (playAutomatically && clip != null)
			{
				Play();
			}
		}

		internal void advance(float dt)
		{
			if (states == null)
			{
				return;
			}
			List<AnimationEvent> crossed = new List<AnimationEvent>();
			List<KeyValuePair<AnimationClip, AnimationEvent>> events = new List<KeyValuePair<AnimationClip, AnimationEvent>>();
			foreach (AnimationState s in states.Values.Where(x => x.playing).ToList())
			{
				WrapMode mode = s.wrapMode;
				bool loop = mode == WrapMode.Loop;
				float from = s.time, to = from + dt;
				s.time = to;
				s.sample(1f);
				crossed.Clear();
				s.clip.crossed(from, to, loop, crossed);
				events.AddRange(crossed.Select(e => new KeyValuePair<AnimationClip, AnimationEvent>(s.clip, e)));
				if (!loop && to >= s.length)
				{
					s.playing = false;
					s.time = 0f;
				}
			}
			if (events.Count > 0)
			{
				AnimationClip.send(this, events, () => true);
			}
		}
	}
}
