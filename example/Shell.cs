using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// 宿主: does Unity's part for one program (game, maker): sets the data paths, registers the
/// prefabs, builds the program's scene, runs frames of a fixed time and turns host lines (JOBS.md)
/// into input. run and exec return what they print, so tests drive it without stdin.
/// </summary>
public class Shell
{
	public const float frameTime = 1f / 30f;

	// Overrides for tests (null: the defaults below); the environment variable GAME_DATA_DIR also
	// sets the per-user folder.
	public static string persistentPath;
	public static string streamingAssetsPath;

	public bool quitted;

	/// <summary>
	/// The repo root: the folder holding src/Game.csproj, looked for upward from the current
	/// directory, the program's own folder and the folder this file was built from.
	/// </summary>
	public static string root()
	{
		foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory, _sourceDir() })
		{
			for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
			{
				if (File.Exists(Path.Combine(d.FullName, "src", "Game.csproj")))
				{
					return d.FullName;
				}
			}
		}
		throw new DirectoryNotFoundException("src/Game.csproj not found above " + Directory.GetCurrentDirectory());
	}

	static string _sourceDir([CallerFilePath] string file = "")
	{
		return Path.GetDirectoryName(file);
	}

	// mode: game, editor or maker; arg: the maker's scene layout (default the home)
	public string run(string mode, string arg = null)
	{
		Host.Reset();
		// statics a fresh Unity process starts without (tests run several programs in one)
		PrefabFactory.instance.releaseAssets();
		Map.instance.clear();
		s_hovered = null;

		Application.dataPath = Path.Combine(root(), "src");
		Application.streamingAssetsPath = streamingAssetsPath ?? Application.dataPath + "/StreamingAssets";
		Application.persistentDataPath = persistentPath ?? Environment.GetEnvironmentVariable("GAME_DATA_DIR")
			?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game");
		Screen.SetResolution(1280, 720, false);
		Prefabs.register();

		switch (mode)
		{
			case "maker":
				Host.LoadScene(() => Layouts.maker(arg));
				break;
			case "game":
				Host.LoadScene(() => Layouts.mainGame());
				break;
			case "editor":
				Host.LoadScene(() => EditorLayout.sceneEditor());
				break;
			default:
				return "unknown mode: " + mode + "\n";
		}
		Host.Step(frameTime);
		return string.Empty;
	}

	public string exec(string line)
	{
		string[] a = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (a.Length == 0)
		{
			return string.Empty;
		}
		try
		{
			return _exec(a, line);
		}
		catch (Exception e)
		{
			return "error: " + e.Message + "\n";
		}
	}

	string _exec(string[] a, string line)
	{
		// click, hold and release name the element with the rest of the line ("New Game").
		string rest = line.Trim().Substring(a[0].Length).Trim();
		switch (a[0])
		{
			case "wait":
				steps((int)Math.Round(num(a[1]) / frameTime));
				break;
			case "tap":
				pointer(world(num(a[1]), num(a[2])), null);
				Input.SetMouseButton(0, true);
				steps(1);
				Input.SetMouseButton(0, false);
				steps(1);
				break;
			case "click":
			case "hold":
			case "release":
				{
					// click: hold, then release with the Button's onClick
					GameObject go = findUI(rest);
					if (a[0] != "release")
					{
						pointer(Input.mousePosition, go);
						Input.SetMouseButton(0, true);
						send(go, true);
						steps(1);
					}
					if (a[0] != "hold")
					{
						Input.SetMouseButton(0, false);
						send(go, false);
						Button b = go.GetComponent<Button>();
						if (a[0] == "click" && b != null)
						{
							b.onClick.Invoke();
						}
						steps(1);
						pointer(Input.mousePosition, null);
					}
				}
				break;
			case "type":
				{
					InputField f = findUI(a[1]).GetComponent<InputField>();
					f.text = string.Join(" ", a, 2, a.Length - 2);
					f.onEndEdit.Invoke(f.text);
					steps(1);
				}
				break;
			case "select":
				findUI(a[1]).GetComponent<Dropdown>().value = (int)num(a[2]);
				steps(1);
				break;
			case "drag":
				{
					Vector3 p1 = world(num(a[1]), num(a[2]));
					Vector3 p2 = world(num(a[3]), num(a[4]));
					bool ctrl = a.Length > 5 && a[5] == "ctrl";
					Input.SetKey(KeyCode.LeftControl, ctrl);
					pointer(p1, null);
					Input.SetMouseButton(0, true);
					steps(1);
					for (int i = 1; i <= 10; i++)
					{
						pointer(p1 + (p2 - p1) * (i / 10f), null);
						steps(1);
					}
					Input.SetMouseButton(0, false);
					steps(1);
					Input.SetKey(KeyCode.LeftControl, false);
				}
				break;
			case "set":
				set(a[1], a[2], a[3]);
				steps(1);
				break;
			case "screen":
				return ScreenText.print();
			case "quit":
				Host.Quit();
				quitted = true;
				break;
			default:
				return "unknown host line: " + line + "\n";
		}
		return string.Empty;
	}

	public void steps(int n)
	{
		for (int i = 0; i < n; i++)
		{
			Host.Step(frameTime);
		}
	}

	static float num(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	// a world point as the screen point the camera shows it at
	static Vector3 world(float x, float y)
	{
		return Camera.main.WorldToScreenPoint(new Vector3(x, y, 0));
	}

	static void pointer(Vector3 screenPos, GameObject target)
	{
		Input.SetMousePosition(screenPos);
		if (EventSystem.current != null)
		{
			EventSystem.current.pointerTarget = target;
		}
		hover(screenPos);
	}

	// The UI object with pointer enter/exit handlers that the pointer is over (a UI element's
	// position is its screen point, its rect around it): when that changes, exit goes to the old
	// one and enter to the new, as the event system sends them.
	static GameObject s_hovered;

	static void hover(Vector3 screenPos)
	{
		GameObject over = first(go => _over(go, screenPos), go => !go.activeInHierarchy);
		if (over == s_hovered)
		{
			return;
		}
		PointerEventData data = new PointerEventData(EventSystem.current);
		if (s_hovered != null)
		{
			foreach (IPointerExitHandler h in s_hovered.GetComponents<IPointerExitHandler>())
			{
				h.OnPointerExit(data);
			}
		}
		s_hovered = over;
		if (over != null)
		{
			foreach (IPointerEnterHandler h in over.GetComponents<IPointerEnterHandler>())
			{
				h.OnPointerEnter(data);
			}
		}
	}

	static bool _over(GameObject go, Vector3 p)
	{
		RectTransform rt = go.transform as RectTransform;
		if (rt == null || go.GetComponent<IPointerEnterHandler>() == null)
		{
			return false;
		}
		Rect r = rt.rect;
		Vector3 c = rt.position;
		return p.x >= c.x + r.x && p.x <= c.x + r.x + r.width && p.y >= c.y + r.y && p.y <= c.y + r.y + r.height;
	}

	// pointer down or up to the UI object's handlers, as the event system sends them
	static void send(GameObject go, bool down)
	{
		PointerEventData data = new PointerEventData(EventSystem.current);
		foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
		{
			if (down && mb is IPointerDownHandler)
			{
				((IPointerDownHandler)mb).OnPointerDown(data);
			}
			else if (!down && mb is IPointerUpHandler)
			{
				((IPointerUpHandler)mb).OnPointerUp(data);
			}
		}
	}

	/// <summary>
	/// The visible UI element named so, by object name first, then by its label or text.
	/// </summary>
	public static GameObject findUI(string name)
	{
		Func<GameObject, bool> hidden = go => !go.activeInHierarchy || go.GetComponent<Character>() != null;
		GameObject found = first(go => go.transform is RectTransform && go.name == name, hidden)
			?? first(go => go.transform is RectTransform && _label(go) == name, hidden);
		if (found == null)
		{
			throw new ArgumentException("no visible UI element " + name);
		}
		return found;
	}

	// a control's label is its child text
	static string _label(GameObject go)
	{
		Text label = go.GetComponent<Selectable>() != null ? go.GetComponentInChildren<Text>() : go.GetComponent<Text>();
		return label != null ? label.text : null;
	}

	// what the Inspector does: a public field or property of a component on the object so named
	static void set(string objName, string field, string value)
	{
		GameObject go = first(g => g.name == objName, g => false);
		if (go == null)
		{
			throw new ArgumentException("no object " + objName);
		}
		foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
		{
			FieldInfo f = mb.GetType().GetField(field);
			PropertyInfo p = mb.GetType().GetProperty(field);
			Type t = f != null ? f.FieldType : (p != null && p.CanWrite ? p.PropertyType : null);
			if (t == null)
			{
				continue;
			}
			object v = t.IsEnum ? Enum.Parse(t, value) : Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
			if (f != null)
			{
				f.SetValue(mb, v);
			}
			else
			{
				p.SetValue(mb, v);
			}
			return;
		}
		throw new ArgumentException("no field " + field + " on " + objName);
	}

	// the first object, depth first in hierarchy order, that matches; a skipped object is passed
	// over with its children
	static GameObject first(Func<GameObject, bool> match, Func<GameObject, bool> skip)
	{
		foreach (GameObject r in Host.roots.ToArray())
		{
			GameObject f = _first(r, match, skip);
			if (f != null)
			{
				return f;
			}
		}
		return null;
	}

	static GameObject _first(GameObject go, Func<GameObject, bool> match, Func<GameObject, bool> skip)
	{
		if (skip(go))
		{
			return null;
		}
		if (match(go))
		{
			return go;
		}
		for (int i = 0; i < go.transform.childCount; i++)
		{
			GameObject f = _first(go.transform.GetChild(i).gameObject, match, skip);
			if (f != null)
			{
				return f;
			}
		}
		return null;
	}
}
