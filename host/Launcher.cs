// The start's reusable part: starts the servers, registers the scenes, loads the first one, and runs the player's commands.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Launcher
{
	/// <summary>
	/// Frames run after every command except quit, so the game can react before the next command
	/// reads the screen.
	/// </summary>
	const int FramesAfterCommand = 5;
	/// <summary>
	/// Set by Boot; in fast mode frames step a fixed 1/30 game second with short sleeps, and Run
	/// counts frames instead of asking the host for time.
	/// </summary>
	static bool fast;

	public static string DefaultDataFolder
	{
		// Boot falls back to this folder when it is given null.
		get { return Path.Combine(Path.GetTempPath(), "tank-tactics-host"); }
	}

	public static void Boot(string dataFolder, bool fastTime)
	{
		fast = fastTime;
		// Reset comes before the settings below, which are then applied to the cleared host.
		EngineHost.Reset();
		EngineHost.DataFolder = dataFolder ?? DefaultDataFolder;
		// Fast mode fixes each frame at 1/30 game second, matching the 30 frames per game second
		// that Run counts; null leaves the step to the host.
		EngineHost.FixedDeltaTime = fast ? 1f / 30f : (float?)null;
		// The servers keep their players in the data folder, so a second start finds the stored account.
		PrilalioServer.Server.Stop();
		// Stop and Reset come before Start, so each Boot begins from stopped servers.
		GameSparks.Core.GameServer.Reset(false);
		// The folder must exist before Start is given the accounts file inside it.
		Directory.CreateDirectory(EngineHost.DataFolder);
		string accounts = Path.Combine(EngineHost.DataFolder, "prilalio-server.json");
		// Whatever Start returns is stored in the PRILALIO_HOST environment variable for the rest
		// of the process to read.
		Environment.SetEnvironmentVariable("PRILALIO_HOST", PrilalioServer.Server.Start(0, accounts));
		// Scenes must be registered before LoadScene asks for build index 0, which is Startup, the
		// one scene Register adds to the build list; the frame after it runs the load.
		Scenes.Register();
		SceneManager.LoadScene(0);
		EngineHost.Frame();
	}

	// Runs one command line; returns what it printed (also written to the console).
	public static string Execute(string line)
	{
		// Null separators split on any whitespace and empty entries are dropped, so "  wait   2 "
		// gives ["wait", "2"]; a blank line, or one whose first word starts with #, returns "" and
		// runs no frames.
		string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0 || words[0].StartsWith("#"))
		{
			return "";
		}
		string output = "";
		try
		{
			// Parse failures, unknown enum names and missing words (IndexOutOfRange) become a
			// bad-command message instead of ending the run; other exceptions propagate.
			output = Dispatch(words, line);
		}
		catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is OverflowException)
		{
			output = "bad command: " + line.Trim() + " (" + e.Message + ")\n";
		}
		// quit skips printing and the trailing frames; its text reaches the caller only through
		// the return value.
		if (words[0] == "quit")
		{
			return output;
		}
		Console.Write(output);
		for (int i = 0; i < FramesAfterCommand; i++)
		{
			Frame();
		}
		return output;
	}

	static string Dispatch(string[] words, string line)
	{
		string output = "";
		switch (words[0])
		{
			case "touch":
				// touch without a number taps with one finger.
				Touch(words.Length > 1 ? int.Parse(words[1]) : 1);
				break;
			case "click":
				// Everything after the word click (its first five characters) is the name, so
				// names with spaces work and surrounding quotes are removed; a usage or not-found
				// text from Find wins the ?? and nothing is clicked.
				output = Find(new[] { words[0], line.Trim().Substring(5).Trim().Trim('"') }, 2, out GameObject target) ?? Click(target);
				break;
			case "send":
				// send needs at least NAME and METHOD; a fourth word is the argument and later
				// words are ignored.
				output = Find(words, 3, out target) ?? Send(target, words[2], words.Length > 3 ? words[3] : null);
				break;
			case "tap":
			case "drag":
				// tap and drag share Drag: the words after the command are parsed as integer X Z
				// pairs, e.g. tap 3 1 gives [3, 1].
				Drag(Array.ConvertAll(words.Skip(1).ToArray(), int.Parse));
				break;
			case "key":
				// Key names match KeyCode ignoring case; an unknown name throws ArgumentException,
				// which Execute reports.
				EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
				break;
			case "wait":
				// The invariant culture means the decimal separator is always a dot, as in wait
				// 0.5.
				Run(float.Parse(words[1], CultureInfo.InvariantCulture));
				break;
			case "screen":
				output = ScreenText();
				break;
			case "offline":
			case "online":
				// The engine's reachability and the GameSparks connector are switched together.
				EngineHost.Reachability = words[0] == "online" ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
				GameSparks.Core.GameSparksConnector.SetAvailable(words[0] == "online");
				break;
			case "quit":
				EngineHost.Quit();
				break;
			default:
				output = "unknown command: " + words[0] + "\n";
				break;
		}
		return output;
	}

	public static void Frame()
	{
		EngineHost.Frame();
		Thread.Sleep(fast ? 2 : 16);
	}

	// Runs frames for the given game seconds (in fast mode each frame still lets the servers answer).
	public static void Run(float seconds)
	{
		if (fast)
		{
			// The loop runs while i < seconds * 30: wait 2 runs 60 frames, wait 0.05 runs 2 (i = 0
			// and 1 are below 1.5).
			for (int i = 0; i < seconds * 30f; i++)
			{
				Frame();
			}
		}
		else
		{
			// Without fast mode the host's RunFor decides how many frames the seconds take.
			EngineHost.RunFor(seconds);
		}
	}

	// The active UI: objects with text, controls, screens or popups, indented by depth.
	public static string ScreenText()
	{
		var sb = new StringBuilder();
		foreach (GameObject root in EngineHost.RootObjects)
		{
			Describe(root.transform, 0, sb);
		}
		return sb.ToString();
	}

	static void Describe(Transform t, int depth, StringBuilder sb)
	{
		// An inactive object hides its whole subtree.
		if (!t.gameObject.activeInHierarchy)
		{
			return;
		}
		string line = Line(t.gameObject);
		// Only objects that print a line indent their children, so plain containers add no depth:
		// a Text under an unlabelled Canvas prints at depth 0.
		if (line != null)
		{
			sb.Append(' ', depth * 2).AppendLine(line);
			depth++;
		}
		for (int i = 0; i < t.childCount; i++)
		{
			Describe(t.GetChild(i), depth, sb);
		}
	}

	static string Line(GameObject go)
	{
		string parts = "";
		if (go.GetComponent<NavigationScreen>() is NavigationScreen screen)
		{
			parts += " <screen " + screen.ScreenName + ">";
		}
		if (go.GetComponent<Popup>() is Popup popup)
		{
			parts += string.IsNullOrEmpty(popup.PopupName) ? " <popup>" : " <popup " + popup.PopupName + ">";
		}
		// Only the overlay group itself and direct children of the widget group are marked.
		if (go.transform.GetComponentInParent<TutorialVisualization>() is TutorialVisualization tutorial && (go == tutorial.OverlayGroup || go.transform.parent == tutorial.WidgetGroup.transform))
		{
			parts += go == tutorial.OverlayGroup ? " <tutorial overlay>" : " <tutorial widget>";
		}
		if (go.GetComponent<Text>() is Text text && text.enabled && text.text.Length > 0)
		{
			// Newlines are escaped so each object stays on one output line.
			parts += " \"" + text.text.Replace("\n", "\\n") + "\"";
		}
		if (go.GetComponent<Slider>() is Slider slider)
		{
			// 0.## keeps up to two decimals: 0.5 prints 0.5, 1 prints 1, 0.333 prints 0.33.
			parts += " slider " + slider.value.ToString("0.##", CultureInfo.InvariantCulture);
		}
		if (go.GetComponent<Dropdown>() is Dropdown dropdown && dropdown.options.Count > 0)
		{
			// All option texts, then the text at the selected index.
			parts += " dropdown [" + string.Join(", ", dropdown.options.Select(o => o.text)) + "] = " + dropdown.options[dropdown.value].text;
		}
		if (go.GetComponent<IPointerClickHandler>() != null)
		{
			parts += go.GetComponent<Selectable>() is Selectable s && !s.interactable ? " [click, disabled]" : " [click]";
		}
		// null tells Describe to skip the object and not indent its children.
		return parts.Length == 0 ? null : Name(go) + ":" + parts;
	}

	static string Name(GameObject go)
	{
		// Copies from Instantiate lose their (Clone) suffix, so they print and match under the
		// prefab's name.
		return go.name.Replace("(Clone)", "");
	}

	// The last created active object with the name (copies match without their "(Clone)").
	static string Find(string[] words, int count, out GameObject found)
	{
		found = null;
		// count is the fewest words the command needs; an empty name also gets the usage text.
		if (words.Length < count || words[1].Length == 0)
		{
			return "usage: " + words[0] + (count == 2 ? " NAME" : " NAME METHOD [ARG]") + "\n";
		}
		string name = words[1];
		GameObject[] all = UnityEngine.Object.FindObjectsOfType<GameObject>();
		// An exact name match wins; otherwise the last clickable object with a child Text equal to
		// the name ignoring case, so click ok finds a button labelled OK.
		found = all.LastOrDefault(go => Name(go) == words[1])
			?? all.LastOrDefault(go => go.GetComponent<IPointerClickHandler>() != null && go.GetComponentsInChildren<Text>().Any(t => string.Equals(t.text, name, StringComparison.OrdinalIgnoreCase)));
		return found == null ? "no active object named " + words[1] + "\n" : null;
	}

	// A tap on the middle of the screen with that many fingers (down one frame, up the next); one finger also taps the touch area.
	static void Touch(int fingers)
	{
		var area = UnityEngine.Object.FindObjectOfType<TouchSensitiveArea>();
		// With one finger the touch area is also clicked directly, before the touch frames.
		if (fingers == 1 && area != null)
		{
			Click(area.gameObject);
		}
		// Began in one frame and Ended in the next, every finger at the screen centre (integer
		// halves of the size).
		foreach (TouchPhase phase in new[] { TouchPhase.Began, TouchPhase.Ended })
		{
			EngineHost.SetTouches(Enumerable.Range(0, fingers).Select(i => new UnityEngine.Touch { fingerId = i, position = new Vector2(Screen.width / 2, Screen.height / 2), phase = phase }).ToArray());
			Frame();
		}
	}

	// A finger put down on the first grid tile (x z), moved over the next ones and lifted on the last; one tile is a tap.
	static void Drag(int[] tiles)
	{
		// With tap 1 2, last is 0 and the finger goes down and up on (1, 2); with drag 1 2 3 4,
		// last is 1, giving Began at (1, 2), Moved at (3, 4), Ended at (3, 4). With no tiles the
		// index is out of range and Execute reports a bad command.
		int last = tiles.Length / 2 - 1;
		for (int i = 0; i <= last + 1; i++)
		{
			// The pass after last reuses the final tile for the Ended touch.
			int t = Math.Min(i, last);
			GridVisualizationHelpers.GetWorldPositionFromGridPosition(tiles[2 * t], tiles[2 * t + 1], out Vector3 world);
			TouchPhase phase = i == 0 ? TouchPhase.Began : i <= last ? TouchPhase.Moved : TouchPhase.Ended;
			EngineHost.SetTouches(new UnityEngine.Touch { fingerId = 0, position = Camera.main.WorldToScreenPoint(world), phase = phase });
			Frame();
		}
	}

	static string Click(GameObject go)
	{
		// Every click handler on the object gets the same new event data; the empty result means
		// the command prints nothing.
		var data = new PointerEventData(EventSystem.current);
		foreach (IPointerClickHandler handler in go.GetComponents<IPointerClickHandler>())
		{
			handler.OnPointerClick(data);
		}
		return "";
	}

	// SendMessage with the argument converted to the receiving method's parameter type.
	static string Send(GameObject go, string method, string arg)
	{
		object value = arg;
		foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
		{
			// Components are searched in order for a method with that name taking one parameter
			// when an argument is given, none otherwise; the first match with an argument decides
			// the conversion.
			MethodInfo m = mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(x => x.Name == method && x.GetParameters().Length == (arg == null ? 0 : 1));
			if (m != null && arg != null)
			{
				Type p = m.GetParameters()[0].ParameterType;
				// Enums parse ignoring case; other types go through Convert with the invariant
				// culture, so "2.5" for a float parameter becomes 2.5f; a failed conversion throws
				// and Execute reports a bad command.
				value = p.IsEnum ? Enum.Parse(p, arg, true) : Convert.ChangeType(arg, p, CultureInfo.InvariantCulture);
				break;
			}
		}
		// With no matching method the raw string, or null without an argument, is still sent.
		go.SendMessage(method, value);
		return "";
	}
}
