// Stand-in for Unity: Time, Input, Debug, Application, PlayerPrefs, Screen, Cursor, Resources, scenes, events.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
	public static class Time
	{
		public static float time;
		public static float deltaTime;
		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;
		public static float unscaledDeltaTime;
		public static float unscaledTime;
		public static float realtimeSinceStartup;
		public static int frameCount;

		internal static void reset()
		{
			time = deltaTime = unscaledDeltaTime = unscaledTime = realtimeSinceStartup = 0f;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
			frameCount = 0;
		}
	}

	public enum KeyCode
	{
		Escape, Delete,
		A, C, D, E, F, G, H, Q, R, S, W, X, Y,
		UpArrow, DownArrow, RightArrow, LeftArrow,
		F11, F12,
		LeftShift, LeftControl,
		Mouse0, Mouse1
	}

	public static class Input
	{
		static HashSet<KeyCode> held = new HashSet<KeyCode>();
		static HashSet<KeyCode> down = new HashSet<KeyCode>();
		static HashSet<KeyCode> up = new HashSet<KeyCode>();
		static Vector3 mouse = new Vector3(960f, 540f, 0f);
		static Vector3 mouseDelta;

		public static Vector3 mousePosition
		{
			get { return mouse; }
		}

		public static bool GetKey(KeyCode key)
		{
			return held.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return down.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return up.Contains(key);
		}

		public static float GetAxisRaw(string axis)
		{
			switch (axis)
			{
				case "Horizontal":
					return (held.Contains(KeyCode.D) || held.Contains(KeyCode.RightArrow) ? 1f : 0f) - (held.Contains(KeyCode.A) || held.Contains(KeyCode.LeftArrow) ? 1f : 0f);
				case "Vertical":
					return (held.Contains(KeyCode.W) || held.Contains(KeyCode.UpArrow) ? 1f : 0f) - (held.Contains(KeyCode.S) || held.Contains(KeyCode.DownArrow) ? 1f : 0f);
				case "Mouse X":
					return mouseDelta.x * 0.1f;
				case "Mouse Y":
					return mouseDelta.y * 0.1f;
				case "Mouse ScrollWheel":
					// The scroll wheel always reads 0 in this stub, unlike Unity, which reports
					// how far the wheel moved this frame.
					return 0f;
			}
			throw new ArgumentException("Input Axis " + axis + " is not setup.");
		}

		public static float GetAxis(string axis)
		{
			// Unlike Unity, which smooths GetAxis over time toward the input, this stub returns
			// the raw value unchanged.
			return GetAxisRaw(axis);
		}

		// ---- host side: the player's hands ----

		public static void press(KeyCode key)
		{
			if (held.Add(key))
			{
				down.Add(key);
			}
		}

		public static void release(KeyCode key)
		{
			if (held.Remove(key))
			{
				up.Add(key);
			}
		}

		public static void moveMouse(Vector3 position)
		{
			mouseDelta += position - mouse;
			mouse = position;
		}

		internal static void endFrame()
		{
			down.Clear();
			up.Clear();
			mouseDelta = Vector3.zero;
		}

		internal static void reset()
		{
			held.Clear();
			endFrame();
			mouse = new Vector3(960f, 540f, 0f);
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Engine.log(message == null ? "Null" : message.ToString());
		}

		public static void LogWarning(object message)
		{
			Engine.log("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Engine.log("Error: " + message);
		}
	}

	public static class Application
	{
		public static string dataPath
		{
			get { return Engine.dataPath; }
		}

		public static void Quit()
		{
			Engine.quitRequested = true;
		}

		public static void OpenURL(string url)
		{
			// The URL is only logged in this stub, whereas Unity opens it in the system browser.
			Engine.log("OpenURL: " + url);
		}

		public static void CaptureScreenshot(string filename)
		{
			// Unlike Unity, which captures the rendered frame at the end of the frame, this stub
			// writes the file at once as a screen-sized PNG whose pixels are all zero (transparent
			// black).
			File.WriteAllBytes(filename, Png.encode(Screen.width, Screen.height, new Color32[Screen.width * Screen.height]));
		}
	}

	public static class Screen
	{
		public static int width = 1920;
		public static int height = 1080;
	}

	public enum CursorLockMode
	{
		None,
		Locked
	}

	public static class Cursor
	{
		public static bool visible = true;
		public static CursorLockMode lockState;
	}

	/// <summary>Key/value store in one file under persistentDataPath, kept between runs.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string loadedFrom;

		static string file
		{
			get { return Path.Combine(Engine.dataPath, "PlayerPrefs.txt"); }
		}

		static Dictionary<string, string> store
		{
			get
			{
				if (values == null || loadedFrom != file)
				{
					loadedFrom = file;
					values = new Dictionary<string, string>();
					if (File.Exists(file))
					{
						foreach (string line in File.ReadAllLines(file))
						{
							int tab = line.IndexOf('\t');
							if (tab > 0)
							{
								values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
							}
						}
					}
				}
				return values;
			}
		}

		internal static void reload()
		{
			values = null;
		}

		static void set(string key, string value)
		{
			store[key] = value;
			// Every set rewrites the whole file at once in this stub, whereas Unity keeps changes
			// in memory until Save is called or the application quits.
			Save();
		}

		public static void Save()
		{
			Directory.CreateDirectory(Engine.dataPath);
			File.WriteAllLines(file, store.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
		}

		public static bool HasKey(string key)
		{
			return store.ContainsKey(key);
		}

		public static void SetFloat(string key, float value)
		{
			set(key, "f" + value.ToString("R", CultureInfo.InvariantCulture));
		}

		public static void SetInt(string key, int value)
		{
			set(key, "i" + value.ToString(CultureInfo.InvariantCulture));
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			return store.TryGetValue(key, out string v) && v.StartsWith("f") ? float.Parse(v.Substring(1), CultureInfo.InvariantCulture) : defaultValue;
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			return store.TryGetValue(key, out string v) && v.StartsWith("i") ? int.Parse(v.Substring(1), CultureInfo.InvariantCulture) : defaultValue;
		}
	}

	/// <summary>Assets by path; the host registers how each is made, and each is made once.</summary>
	public static class Resources
	{
		static Dictionary<string, Func<Object>> makers = new Dictionary<string, Func<Object>>();
		static Dictionary<string, Object> made = new Dictionary<string, Object>();

		public static void register(string path, Func<Object> make)
		{
			makers[path] = make;
			made.Remove(path);
		}

		public static Object Load(string path)
		{
			if (made.TryGetValue(path, out Object o))
			{
				return o;
			}
			if (!makers.TryGetValue(path, out Func<Object> make))
			{
				return null;
			}
			o = Engine.asset(make);
			made[path] = o;
			return o;
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path) as T;
		}
	}

	/// <summary>A plain PNG writer (8-bit RGBA, zlib-compressed), used for screenshots and textures.</summary>
	internal static class Png
	{
		static uint[] crcTable;

		public static byte[] encode(int width, int height, Color32[] pixels)
		{
			MemoryStream raw = new MemoryStream();
			for (int y = height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < width; x++)
				{
					Color32 c = pixels[y * width + x];
					raw.WriteByte(c.r);
					raw.WriteByte(c.g);
					raw.WriteByte(c.b);
					raw.WriteByte(c.a);
				}
			}
			MemoryStream z = new MemoryStream();
			using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Fastest, true))
			{
				raw.Position = 0;
				raw.CopyTo(zs);
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			writeInt(header, 0, (uint)width);
			writeInt(header, 4, (uint)height);
			header[8] = 8;
			header[9] = 6;
			chunk(png, "IHDR", header);
			chunk(png, "IDAT", z.ToArray());
			chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void writeInt(byte[] b, int at, uint v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		static void chunk(Stream s, string type, byte[] data)
		{
			byte[] head = new byte[8];
			writeInt(head, 0, (uint)data.Length);
			for (int i = 0; i < 4; i++)
			{
				head[4 + i] = (byte)type[i];
			}
			s.Write(head, 0, 8);
			s.Write(data, 0, data.Length);
			uint crc = 0xffffffff;
			for (int i = 4; i < 8 + data.Length; i++)
			{
				crc = crc32Step(crc, i < 8 ? head[i] : data[i - 8]);
			}
			byte[] tail = new byte[4];
			writeInt(tail, 0, crc ^ 0xffffffff);
			s.Write(tail, 0, 4);
		}

		static uint crc32Step(uint crc, byte b)
		{
			if (crcTable == null)
			{
				crcTable = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
					{
						c = (c & 1) != 0 ? 0xedb88320 ^ (c >> 1) : c >> 1;
					}
					crcTable[n] = c;
				}
			}
			return crcTable[(crc ^ b) & 0xff] ^ (crc >> 8);
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone;
		public float progress;
		public bool allowSceneActivation = true;
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single
	}

	public struct Scene
	{
		public string name;
		public int buildIndex;
	}

	public static class SceneManager
	{
		public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

		internal static void clearEvents()
		{
			sceneLoaded = null;
		}

		internal static void raiseLoaded(Scene scene)
		{
			sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
		}

		public static Scene GetActiveScene()
		{
			return new Scene { name = Engine.sceneName(Engine.activeSceneIndex), buildIndex = Engine.activeSceneIndex };
		}

		public static void LoadScene(string name)
		{
			Engine.requestLoad(Engine.sceneIndex(name), name);
		}

		public static void LoadScene(int index)
		{
			Engine.requestLoad(index, index.ToString());
		}

		public static AsyncOperation LoadSceneAsync(string name)
		{
			return Engine.requestLoad(Engine.sceneIndex(name), name);
		}

		public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode)
		{
			// The mode argument is ignored in this stub, whereas Unity uses it to choose between
			// single and additive loading.
			return LoadSceneAsync(name);
		}

		public static bool UnloadScene(string name)
		{
			// This stub always returns false and unloads nothing, unlike Unity, which unloads a
			// loaded scene of that name.
			return false;
		}
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

	/// <summary>Runtime listeners only (persistent inspector wiring is done by the host with AddListener).</summary>
	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] internal List<Delegate> listeners = new List<Delegate>();

		public void RemoveAllListeners()
		{
			listeners.Clear();
		}

		protected void invokeAll(params object[] args)
		{
			foreach (Delegate d in listeners.ToArray())
			{
				try
				{
					d.DynamicInvoke(args);
				}
				catch (System.Reflection.TargetInvocationException e)
				{
					Engine.logException(e.InnerException ?? e);
				}
			}
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call)
		{
			listeners.Add(call);
		}

		public void Invoke()
		{
			invokeAll();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call)
		{
			listeners.Add(call);
		}

		public void Invoke(T0 arg0)
		{
			invokeAll(arg0);
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call)
		{
			listeners.Add(call);
		}

		public void Invoke(T0 arg0, T1 arg1)
		{
			invokeAll(arg0, arg1);
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2> call)
		{
			listeners.Add(call);
		}

		public void Invoke(T0 arg0, T1 arg1, T2 arg2)
		{
			invokeAll(arg0, arg1, arg2);
		}
	}
}
