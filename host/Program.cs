// The host plays the Unity engine's part: it builds the scenes the scripts load (Scenes.cs), the assets
// they use (Assets.cs), runs frames on the engine stand-in, and turns typed commands into the player's
// mouse and keyboard. Commands: click, hover, set, key, mouse, button, wait, frames, show, world, quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
	/// <summary>
	/// Takes the starting scene from the first argument, or LoadingScene when there is none, and
	/// the data folder from the GAME_DATA environment variable. It then feeds standard input to the
	/// host one line at a time and returns 0 however the session ends.
	/// </summary>
	public static int Main(string[] args)
	{
		GameHost host = new GameHost(Console.WriteLine);
		host.start(args.Length > 0 ? args[0] : "LoadingScene", Environment.GetEnvironmentVariable("GAME_DATA"));
		string line;
		// The loop ends when the host has ended, through a quit command or the game asking to quit
		// during a frame, or when standard input closes and ReadLine returns null.
		while (!host.ended && (line = Console.ReadLine()) != null)
		{
			host.execute(line);
		}
		return 0;
	}
}

/// <summary>One running game: the tests drive it in-process exactly as the console does.</summary>
public class GameHost
{
	/// <summary>
	/// Every line the host writes goes through this delegate. start also hands it to Engine.log, so
	/// engine log lines and command output share one ordered stream.
	/// </summary>
	readonly Action<string> print;
	/// <summary>
	/// Set by the quit command or when a frame finds Engine.quitRequested. Once set, frames runs no
	/// more frames and both Main and run stop sending commands.
	/// </summary>
	public bool ended;

	public GameHost(Action<string> print)
	{
		this.print = print;
	}

	/// <summary>Starts a game in a data folder, runs the given commands and returns every printed line.</summary>
	public static List<string> run(string dataPath, string scene, params string[] commands)
	{
		List<string> lines = new List<string>();
		GameHost host = new GameHost(lines.Add);
		host.start(scene, dataPath);
		foreach (string c in commands)
		{
			if (host.ended)
			{
				break;
			}
			host.execute(c);
		}
		return lines;
	}

	/// <summary>
	/// The order matters: the engine is reset before its data path and log are set, and scenes and
	/// assets are registered before Engine.start loads the named scene. Two frames run before
	/// returning, so the first command meets a scene that has already been stepped.
	/// </summary>
	public void start(string scene, string dataPath)
	{
		Engine.reset();
		// A null or empty data path falls back to a .battle-game folder in the user's profile.
		// CreateDirectory makes the folder when it is missing and does nothing when it exists.
		Engine.dataPath = string.IsNullOrEmpty(dataPath) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".battle-game") : dataPath;
		Directory.CreateDirectory(Engine.dataPath);
		Engine.log = print;
		Scenes.register();
		Assets.register();
		Engine.start(scene);
		frames(2);
	}

	/// <summary>
	/// Runs at most n frames and checks for a quit request after each one. The first request prints
	/// "Application quit" and sets ended, which ends this loop and makes later calls do nothing. An
	/// n of zero or less runs no frame.
	/// </summary>
	void frames(int n)
	{
		for (int i = 0; i < n && !ended; i++)
		{
			Engine.frame();
			if (Engine.quitRequested)
			{
				print("Application quit");
				ended = true;
			}
		}
	}

	public void execute(string line)
	{
		// Splits at the first run of spaces into a command word and the rest. For example, "set
		// MusicVolumeSlider 0.5" gives "set" and "MusicVolumeSlider 0.5". A blank line gives no
		// parts and is ignored.
		string[] parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length == 0)
		{
			return;
		}
		string arg = parts.Length > 1 ? parts[1].Trim() : "";
		try
		{
			switch (parts[0])
			{
				case "click":
					click(arg);
					break;
				case "hover":
					// Hover only points at an object without pressing anything. One frame then
					// runs so scripts can react to the pointer being over it.
					GameObject h = find(arg);
					if (h != null)
					{
						EventSystem.hover(h);
						frames(1);
					}
					break;
				case "set":
					set(arg);
					break;
				case "key":
				case "button":
					press(parts[0], arg);
					break;
				case "mouse":
					// For example, "mouse 100 200" moves to (100, 200). The hovered object is
					// cleared first, so the new position is what the engine sees. A missing second
					// number raises IndexOutOfRangeException, which the handler below reports.
					string[] xy = arg.Split(' ');
					EventSystem.hover(null);
					Input.moveMouse(new Vector3(number(xy[0]), number(xy[1]), 0f));
					frames(1);
					break;
				case "wait":
					wait(number(arg));
					break;
				case "frames":
					frames(int.Parse(arg));
					break;
				case "show":
					show();
					break;
				case "world":
					world();
					break;
				// Quit ends the session at once without running another frame, so no "Application
				// quit" line is printed.
				case "quit":
					ended = true;
					break;
				default:
					print("Error: unknown command '" + parts[0] + "'");
					break;
			}
		}
		catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
		{
			print("Error: bad command '" + line + "': " + e.Message);
		}
	}

	/// <summary>
	/// The invariant culture makes "0.5" parse the same whatever the machine's regional settings
	/// are.
	/// </summary>
	static float number(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Tries GameObject.Find first. If that finds nothing, it looks for an active Text whose text
	/// equals the part before the first slash. Without a slash, that Text is the result. With one,
	/// the rest is looked up from the label's parent, so "Skirmish/ExpandButton" finds the
	/// ExpandButton beside a label reading "Skirmish". It returns null after printing an error when
	/// nothing matches.
	/// </summary>
	GameObject find(string name)
	{
		GameObject go = GameObject.Find(name);
		if (go == null)
		{
			// A row the scripts build from a template (e.g. a file browser entry) is reached by its label, and what
			// the row holds by a path from that label ("Skirmish/ExpandButton": the row labelled Skirmish).
			string[] path = name.Split(new[] { '/' }, 2);
			go = GameObject.FindObjectsOfType<Text>().Where(t => t.text == path[0]).Select(t => path.Length == 1 ? t.transform : t.transform.parent.Find(path[1]))
				.Where(t => t != null).Select(t => t.gameObject).FirstOrDefault();
		}
		if (go == null)
		{
			print("Error: no active object named '" + name + "'");
		}
		return go;
	}

	/// <summary>
	/// Hovers the target and holds the left mouse button. The actual click is queued in
	/// Engine.uiEvents, so it happens inside the next frame, and a note is printed when
	/// EventSystem.click reports nothing to click. The button is then released and a second frame
	/// runs.
	/// </summary>
	void click(string name)
	{
		GameObject target = find(name);
		if (target == null)
		{
			return;
		}
		EventSystem.hover(target);
		Input.press(KeyCode.Mouse0);
		Engine.uiEvents = () =>
		{
			if (!EventSystem.click(target))
			{
				print("Nothing to click on '" + name + "'");
			}
		};
		frames(1);
		Input.release(KeyCode.Mouse0);
		frames(1);
	}

	/// <summary>
	/// The first word names the object and everything after the first space is the value, which may
	/// contain spaces. Widgets are checked in the order Slider, Dropdown, Toggle, InputField, and
	/// the first found takes the value. A Toggle is on only for "on", "true" or "1". An InputField
	/// gets its text and then its onEndEdit event, as if typing had finished. One frame runs after
	/// any successful set.
	/// </summary>
	void set(string arg)
	{
		int space = arg.IndexOf(' ');
		string name = space < 0 ? arg : arg.Substring(0, space);
		string value = space < 0 ? "" : arg.Substring(space + 1);
		GameObject target = find(name);
		if (target == null)
		{
			return;
		}
		if (target.GetComponent<Slider>() != null)
		{
			target.GetComponent<Slider>().value = number(value);
		}
		else if (target.GetComponent<Dropdown>() != null)
		{
			Dropdown d = target.GetComponent<Dropdown>();
			int index = d.options.FindIndex(o => o.text == value);
			// A matching option text wins over a number. For "set TerrainTypeDropdown Desert" the
			// index is 1. A value matching no option must be a whole number, or int.Parse throws
			// and the command is reported as bad.
			d.value = index >= 0 ? index : int.Parse(value);
		}
		else if (target.GetComponent<Toggle>() != null)
		{
			target.GetComponent<Toggle>().isOn = value == "on" || value == "true" || value == "1";
		}
		else if (target.GetComponent<InputField>() != null)
		{
			InputField field = target.GetComponent<InputField>();
			field.text = value;
			field.onEndEdit.Invoke(value);
		}
		else
		{
			print("Error: '" + name + "' has no value to set");
			return;
		}
		frames(1);
	}

	/// <summary>
	/// "button 1" means KeyCode.Mouse0 + 1. "key" parses a KeyCode name, and an unknown name throws
	/// ArgumentException. A mode of "down" only presses and "up" only releases. Anything else does
	/// both, with one frame after each step.
	/// </summary>
	void press(string command, string arg)
	{
		string[] words = arg.Split(' ');
		KeyCode key = command == "button" ? KeyCode.Mouse0 + int.Parse(words[0]) : (KeyCode)Enum.Parse(typeof(KeyCode), words[0]);
		string mode = words.Length > 1 ? words[1] : "";
		if (mode != "up")
		{
			Input.press(key);
			frames(1);
		}
		if (mode != "down")
		{
			Input.release(key);
			frames(1);
		}
	}

	/// <summary>
	/// Counts game time while the time scale is above zero and real time when the game is paused.
	/// The 1e-4 margin keeps float rounding from adding an extra frame. A wait stops after 20 times
	/// its length plus one real second, so "wait 2" gives up after 41 real seconds if the clock
	/// stalls.
	/// </summary>
	void wait(float seconds)
	{
		float start = Time.time, startReal = Time.realtimeSinceStartup;
		while (!ended && (Time.timeScale > 0f ? Time.time - start : Time.realtimeSinceStartup - startReal) < seconds - 1e-4f)
		{
			frames(1);
			if (Time.realtimeSinceStartup - startReal > seconds * 20f + 1f)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Joins names from the root down with slashes, giving for example
	/// Canvas/SettingsPanel/MusicToggle.
	/// </summary>
	static string path(Transform t)
	{
		return t.parent == null ? t.name : path(t.parent) + "/" + t.name;
	}

	/// <summary>
	/// Newlines are escaped so each entry stays on one output line. A null string prints as "".
	/// </summary>
	static string quote(string s)
	{
		return "\"" + (s ?? "").Replace("\n", "\\n") + "\"";
	}

	/// <summary>
	/// GetComponentsInChildren includes the root itself, so every object of every root is visited.
	/// Objects that describe returns null for are not listed.
	/// </summary>
	void show()
	{
		print("scene: " + SceneManager.GetActiveScene().name);
		foreach (GameObject root in Engine.roots())
		{
			foreach (Transform t in root.GetComponentsInChildren<Transform>())
			{
				string d = describe(t.gameObject);
				if (d != null)
				{
					print("  " + path(t) + " " + d);
				}
			}
		}
	}

	/// <summary>
	/// Checks run in a fixed order and the first match decides. A Text inside a Button is skipped
	/// because the button line already shows its label. An Image is listed by its sprite name when
	/// it has one. Otherwise it is listed as a bar only while its fill is below 1.
	/// </summary>
	static string describe(GameObject go)
	{
		if (go.GetComponent<Button>() != null)
		{
			Text label = go.GetComponentInChildren<Text>();
			return "[Button" + (go.GetComponent<Button>().interactable ? "" : ", disabled") + "]" + (label != null ? " " + quote(label.text) : "");
		}
		if (go.GetComponent<Toggle>() != null)
		{
			return "[Toggle] " + (go.GetComponent<Toggle>().isOn ? "on" : "off");
		}
		if (go.GetComponent<Slider>() != null)
		{
			return "[Slider] " + go.GetComponent<Slider>().value.ToString(CultureInfo.InvariantCulture);
		}
		if (go.GetComponent<Dropdown>() != null)
		{
			Dropdown d = go.GetComponent<Dropdown>();
			return "[Dropdown] " + d.value + (d.value >= 0 && d.value < d.options.Count ? " " + quote(d.options[d.value].text) : "");
		}
		if (go.GetComponent<InputField>() != null)
		{
			return "[InputField] " + quote(go.GetComponent<InputField>().text);
		}
		if (go.GetComponent<Text>() != null && go.GetComponentInParent<Button>() == null)
		{
			return "[Text] " + quote(go.GetComponent<Text>().text);
		}
		if (go.GetComponent<Image>() != null && go.GetComponent<Image>().sprite != null && go.GetComponent<Image>().sprite.name != "")
		{
			return "[Image] " + quote(go.GetComponent<Image>().sprite.name);
		}
		if (go.GetComponent<Image>() != null && go.GetComponent<Image>().fillAmount < 1f)
		{
			return "[Bar] " + go.GetComponent<Image>().fillAmount.ToString("0.00", CultureInfo.InvariantCulture);
		}
		return null;
	}

	/// <summary>
	/// Lists only active roots that are not UI. UI roots carry a RectTransform, because the scene
	/// builders make every UI object that way. Each line shows the position to one decimal, then
	/// the unit type and a player mark, then health, when those components are present.
	/// </summary>
	void world()
	{
		foreach (GameObject root in Engine.roots())
		{
			if (!root.activeInHierarchy || root.transform is RectTransform)
			{
				continue;
			}
			Vector3 p = root.transform.position;
			string line = root.name + " (" + p.x.ToString("0.0", CultureInfo.InvariantCulture) + ", " + p.y.ToString("0.0", CultureInfo.InvariantCulture) + ", " + p.z.ToString("0.0", CultureInfo.InvariantCulture) + ")";
			Unit unit = root.GetComponent<Unit>();
			if (unit != null)
			{
				line += " " + unit.unitType + (unit.isPlayer ? " player" : "");
			}
			HealthComponent health = root.GetComponent<HealthComponent>();
			if (health != null)
			{
				line += " health " + health.Health.ToString("0.#", CultureInfo.InvariantCulture);
			}
			print("  " + line);
		}
	}
}
