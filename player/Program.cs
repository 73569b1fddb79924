/*
 * The host's part: plays what the Unity player would. Builds the named scene (PreloadScene when
 * none is named), then reads commands from standard input, one a line, until its end.
 */
using System;
using System.Globalization;
using UnityEngine;

static class Program {
	static void Main(string[] args) {
		Scenes.Register();
		Engine.Load(args.Length > 0 ? args[0] : "PreloadScene");
		string line;
		while ((line = Console.ReadLine()) != null) {
			string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0 || w[0].StartsWith("#")) continue;
			string rest = string.Join(" ", w, 1, w.Length - 1);
			switch (w[0]) {
			case "mouse": Input.MoveMouse(Number(w[1]), Number(w[2])); break;
			case "press": case "release": Input.Give("mouse " + rest, w[0] == "press"); break;
			case "keydown": case "keyup": Input.Give(rest, w[0] == "keydown"); break;
			case "frames": for (int i = (int)Number(w[1]); i > 0; i--) Engine.Frame(); break;
			case "gui": foreach (string s in GUI.shown) Console.WriteLine("gui: " + s.Replace("\n", " / ")); break;
			case "map": Map(); break;
			case "find":
				foreach (GameObject g in Engine.Objects) {
					if (g.activeInHierarchy && g.name.StartsWith(rest)) Describe(g, "");
				}
				break;
			default: Console.WriteLine("unknown command: " + line); break;
			}
		}
	}

	static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	// An object with its position, z rotation, sprite and alpha or volume, then its children.
	static void Describe(GameObject g, string indent) {
		string text = indent + g.name + " at " + g.transform.position + " rot " + g.transform.localEulerAngles.z.ToString("0");
		SpriteRenderer sprite = g.GetComponent<SpriteRenderer>();
		if (sprite != null) text += " sprite " + (sprite.sprite != null ? sprite.sprite.name : "none") + " alpha " + sprite.color.a.ToString("0.00") + (sprite.enabled ? "" : " (off)");
		AudioSource audio = g.GetComponent<AudioSource>();
		if (audio != null) text += " volume " + audio.volume.ToString("0.00");
		Console.WriteLine(text);
		foreach (GameObject child in Engine.Objects) {
			if (child.transform.parent == g.transform && child.activeInHierarchy) Describe(child, indent + "  ");
		}
	}

	// The minimap's last drawing, a character a tile by its colour, then the view's outline.
	static void Map() {
		float minX = float.MaxValue, minY = float.MaxValue, size = 0;
		int cols = 0, rows = 0;
		foreach (GL.Vertex v in GL.drawn) {
			if (v.mode != GL.QUADS) continue;
			minX = Math.Min(minX, v.position.x);
			minY = Math.Min(minY, v.position.y);
		}
		for (int i = 0; i + 1 < GL.drawn.Count && size == 0; i++) {
			if (GL.drawn[i].mode == GL.QUADS) size = GL.drawn[i + 1].position.x - GL.drawn[i].position.x;
		}
		if (size <= 0) {
			Console.WriteLine("map: nothing drawn");
			return;
		}
		char[,] cells = new char[64, 64];
		for (int i = 0; i + 3 < GL.drawn.Count; i += 4) {
			GL.Vertex v = GL.drawn[i];
			if (v.mode != GL.QUADS) break;
			int x = (int)Math.Round((v.position.x - minX) / size), y = (int)Math.Round((v.position.y - minY) / size);
			Color c = v.color;
			cells[x, y] = c.r > 0.9f && c.g < 0.1f ? 'I' : c.g > 0.9f && c.r < 0.1f ? 'D' : c.r > 0.9f && c.g > 0.9f ? 'V' : c.b > 0.5f ? '#' : '.';
			cols = Math.Max(cols, x + 1);
			rows = Math.Max(rows, y + 1);
		}
		for (int y = rows - 1; y >= 0; y--) {
			char[] row = new char[cols];
			for (int x = 0; x < cols; x++) row[x] = cells[x, y];
			Console.WriteLine("map: " + new string(row));
		}
		float left = float.MaxValue, right = float.MinValue, bottom = float.MaxValue, top = float.MinValue;
		foreach (GL.Vertex v in GL.drawn) {
			if (v.mode != GL.LINES || v.color.b > 0.5f) continue;
			left = Math.Min(left, v.position.x); right = Math.Max(right, v.position.x);
			bottom = Math.Min(bottom, v.position.y); top = Math.Max(top, v.position.y);
		}
		Console.WriteLine("view: x " + ((left - minX) / size).ToString("0.0") + " to " + ((right - minX) / size).ToString("0.0") + ", y " + ((bottom - minY) / size).ToString("0.0") + " to " + ((top - minY) / size).ToString("0.0"));
	}
}
