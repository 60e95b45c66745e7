/*
 * Renders the current scene as text lines, so a host reading the output sees what a player would.
 * print walks every root in Host.roots depth first, and _walk passes over inactive objects along
 * with their subtrees. _walk prints characters and parts itself and hands other objects to _ui; it
 * reports lights, path lines and playing audio along the way. Numbers keep at most two decimals in
 * the invariant culture, and positions drop z.
 */
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 屏幕: what the screen shows, in hierarchy order: the camera, every visible UI element (name with
/// its text, label, value, sprite or options), every active character and part (name, position,
/// facing, speech and think bubble), the visible path lines, the lights and the clips playing.
/// </summary>
public static class ScreenText
{
	public static string print()
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("screen t=" + n(Time.time));
		if (Camera.main != null)
		{
			sb.AppendLine("camera " + v(Camera.main.transform.position));
		}
		foreach (GameObject r in Host.roots.ToArray())
		{
			_walk(r, sb);
		}
		return sb.ToString();
	}

	static void _walk(GameObject go, StringBuilder sb)
	{
		if (!go.activeInHierarchy)
		{
			return;
		}
		_audio(go, sb);
		Part part = go.GetComponent<Part>();
		// A character prints as one line with its position, its facing (taken from the sign of its
		// x scale), its state and any open bubbles; its children are not walked, so its own canvas
		// never prints as UI.
		if (part is Character)
		{
			// the character's own canvas shows as its bubbles
			Character c = (Character)part;
			string line = "character " + c.name + " " + v(c.transform.position) + (c.transform.localScale.x < 0 ? " left " : " right ") + c.state;
			if (c.uiSpeakFrame.gameObject.activeInHierarchy)
			{
				line += " says \"" + c.uiSpeakText.text + "\"";
			}
			if (c.thinker.thinkBox.gameObject.activeInHierarchy)
			{
				line += " thinks " + (c.thinker.thinkImage.sprite != null ? c.thinker.thinkImage.sprite.name : "-");
			}
			sb.AppendLine(line);
			return;
		}
		// A part prints its line and still walks its children; an object that is neither a
		// character nor a part goes to _ui, which ends the walk for controls.
		if (part != null)
		{
			sb.AppendLine("part " + part.name + " " + part.type + " " + v(part.transform.position));
		}
		else if (_ui(go, sb))
		{
			return;
		}
		Light l = go.GetComponent<Light>();
		if (l != null && l.isActiveAndEnabled)
		{
			sb.AppendLine("light " + go.name + " " + n(l.intensity));
		}
		PathsViewer pv = go.GetComponent<PathsViewer>();
		if (pv != null && pv.isActiveAndEnabled)
		{
			foreach (Vector2[] s in pv.lines)
			{
				sb.AppendLine("path " + v(s[0]) + "-" + v(s[1]));
			}
		}
		for (int i = 0; i < go.transform.childCount; i++)
		{
			_walk(go.transform.GetChild(i).gameObject, sb);
		}
	}

	// a control prints with its parts (true: its children are done)
	static bool _ui(GameObject go, StringBuilder sb)
	{
		string name = go.name;
		Text label = go.GetComponentInChildren<Text>();
		// Controls are checked before plain text and images, so a button's label and background
		// print once, inside the button line.
		if (go.GetComponent<Button>() != null)
		{
			sb.AppendLine("button " + name + " \"" + (label != null ? t(label.text) : "") + "\"");
			return true;
		}
		if (go.GetComponent<InputField>() != null)
		{
			sb.AppendLine("input " + name + " \"" + t(go.GetComponent<InputField>().text) + "\"");
			return true;
		}
		Dropdown d = go.GetComponent<Dropdown>();
		if (d != null)
		{
			string opts = string.Empty;
			foreach (Dropdown.OptionData o in d.options)
			{
				opts += (opts.Length > 0 ? "|" : "") + o.text;
			}
			sb.AppendLine("dropdown " + name + " [" + opts + "] " + d.value);
			return true;
		}
		if (go.GetComponent<Slider>() != null)
		{
			sb.AppendLine("slider " + name + " " + n(go.GetComponent<Slider>().value));
			return true;
		}
		if (go.GetComponent<Scrollbar>() != null)
		{
			sb.AppendLine("scrollbar " + name + " " + n(go.GetComponent<Scrollbar>().value));
			return true;
		}
		Text text = go.GetComponent<Text>();
		// Empty texts, and images that are disabled or fully transparent, are left out; alpha
		// below 1 is shown, and the walk continues into the children.
		if (text != null && text.text != string.Empty)
		{
			sb.AppendLine("text " + name + " \"" + t(text.text) + "\"");
		}
		Image image = go.GetComponent<Image>();
		if (image != null && image.enabled && image.color.a > 0)
		{
			RectTransform r = image.rectTransform;
			sb.AppendLine("image " + name + " " + (image.sprite != null ? image.sprite.name : "-") + " " + n(r.sizeDelta.x) + "x" + n(r.sizeDelta.y)
				+ (image.color.a < 1 ? " alpha " + n(image.color.a) : ""));
		}
		return false;
	}

	static void _audio(GameObject go, StringBuilder sb)
	{
		AudioSource a = go.GetComponent<AudioSource>();
		if (a != null && a.isActiveAndEnabled && a.isPlaying)
		{
			sb.AppendLine("audio " + go.name + " " + a.clip.name);
		}
	}

	static string t(string s)
	{
		// Escaping newlines keeps each element on one output line.
		return s.Replace("\n", "\\n");
	}

	static string n(float f)
	{
		// At most two decimals, invariant culture: 1.234 gives 1.23 and 2 gives 2.
		return f.ToString("0.##", CultureInfo.InvariantCulture);
	}

	static string v(Vector3 p)
	{
		// z is dropped, so the camera at (0, 0, -10) prints as (0, 0).
		return "(" + n(p.x) + ", " + n(p.y) + ")";
	}
}
