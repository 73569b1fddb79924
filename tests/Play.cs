// Drives the game as a player would: scenes built by Scenes, input through the engine stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SimpleJSON;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class Play {
	public static readonly string Root;

	static Play() {
		string dir = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(dir, "Game.slnx"))) dir = Path.GetDirectoryName(dir);
		Root = dir;
		Scenes.Register();
	}

	/// <summary>Builds the scene, from the tests' own level document when one is given.</summary>
	public static void Load(string scene, string levelDoc = null) {
		Directory.SetCurrentDirectory(Root);
		Level.levelData = levelDoc == null ? null : JSONNode.Parse(levelDoc);
		Time.timeScale = 1;
		UnityEngine.Random.seed = 7;
		Engine.Load(scene);
		Engine.Frame();
	}

	/// <summary>
	/// Builds the level editor in a new folder of its own, with saved as its level file when given;
	/// returns the file it saves to.
	/// </summary>
	public static string LoadBuilder(string saved = null) {
		string dir = Path.Combine(Path.GetTempPath(), "builder-" + Guid.NewGuid());
		string file = Path.Combine(dir, "Assets", "Resources", "Levels", "newlevel.json");
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		if (saved != null) File.WriteAllText(file, saved);
		Directory.SetCurrentDirectory(dir);
		Engine.Load("Builder");
		return file;
	}

	public static void Frames(int n) {
		for (int i = 0; i < n; i++) Engine.Frame();
	}

	public static bool Until(Func<bool> done, int maxFrames) {
		for (int i = 0; i < maxFrames && !done(); i++) Engine.Frame();
		return done();
	}

	public static void Click(float x, float y, int button = 0) {
		Input.MoveMouse(x, y);
		Input.Give("mouse " + button, true);
		Engine.Frame();
		Input.Give("mouse " + button, false);
		Engine.Frame();
	}

	/// <summary>A click at GUI coordinates: origin at the top left.</summary>
	public static void ClickGui(float x, float y) { Click(x, Screen.height - y); }

	public static Vector2 Pixel(int tileX, int tileY) {
		Camera cam = Camera.main;
		float unit = 2 * cam.orthographicSize / Screen.height;
		Vector3 c = cam.transform.position;
		return new Vector2((tileX * 0.64f + 0.32f - c.x) / unit + Screen.width / 2f, (tileY * 0.64f + 0.32f - c.y) / unit + Screen.height / 2f);
	}

	public static void ClickTile(int x, int y, int button = 0) {
		Vector2 p = Pixel(x, y);
		Click(p.x, p.y, button);
	}

	/// <summary>Presses at one pixel, moves in four steps to another, and releases there.</summary>
	public static void Drag(Vector2 from, Vector2 to) {
		Input.MoveMouse(from.x, from.y);
		Input.Give("mouse 0", true);
		Engine.Frame();
		for (int i = 1; i <= 4; i++) {
			Vector2 p = from + (to - from) * (i / 4f);
			Input.MoveMouse(p.x, p.y);
			Engine.Frame();
		}
		Input.Give("mouse 0", false);
		Engine.Frame();
	}

	public static void Key(string name, int frames = 1) {
		Input.Give(name, true);
		Frames(frames);
		Input.Give(name, false);
		Engine.Frame();
	}

	public static bool Shows(string text) { return GUI.shown.Exists(s => s.Contains(text)); }

	public static GameObject Find(string name) { return Engine.Objects.FirstOrDefault(g => g.name == name); }

	public static Tile Tile(int x, int y) { return Level.instance.GetTile(x, y); }

	public static Guard SpawnGuard(int x, int y) {
		Level.instance.SpawnGuardAt(x, y);
		return Tile(x, y).guard;
	}

	/// <summary>The alpha of the shadow map's tile: 0 lit, 1 dark.</summary>
	public static float Shade(int x, int y) { return Find("ShadowTile (" + x + ", " + y + ")").GetComponent<SpriteRenderer>().color.a; }

	/// <summary>What the action wrote to the console.</summary>
	public static string Heard(Action action) {
		TextWriter console = Console.Out;
		StringWriter heard = new StringWriter();
		Console.SetOut(heard);
		try {
			action();
		} finally {
			Console.SetOut(console);
		}
		return heard.ToString();
	}

	public static void StartNight() {
		LevelUIManager.instance.BeginGame();
		Engine.Frame();
	}

	/// <summary>
	/// A level document from rows drawn top to bottom: # wall, E door, v vent, X exit, a digit a
	/// valuable of that worth.
	/// </summary>
	public static string Doc(int budget, string stages, params string[] rows) {
		List<string> walls = new List<string>(), entrances = new List<string>(), exits = new List<string>(), valuables = new List<string>();
		for (int r = 0; r < rows.Length; r++) {
			for (int x = 0; x < rows[r].Length; x++) {
				char c = rows[r][x];
				string at = "\"x\": " + x + ", \"y\": " + (rows.Length - 1 - r);
				if (c == '#') walls.Add("{" + at + "}");
				if (c == 'E' || c == 'v') entrances.Add("{" + at + ", \"type\": \"" + (c == 'v' ? "vent" : "door") + "\"}");
				if (c == 'X') exits.Add("{" + at + "}");
				if (char.IsDigit(c)) valuables.Add("{" + at + ", \"worth\": " + c + ", \"description\": \"item " + x + "\"}");
			}
		}
		return "{\"width\": " + rows[0].Length + ", \"height\": " + rows.Length + ", \"budget\": " + budget + ", \"stages\": [" + stages
			+ "], \"walls\": [" + string.Join(",", walls) + "], \"entrances\": [" + string.Join(",", entrances)
			+ "], \"exits\": [" + string.Join(",", exits) + "], \"valuables\": [" + string.Join(",", valuables) + "]}";
	}

	public static string Stage(float spawn, bool vents, float time) {
		return "{\"spawn_timer\": " + spawn.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", \"vents\": " + (vents ? "true" : "false") + ", \"time\": " + time.ToString(System.Globalization.CultureInfo.InvariantCulture) + "}";
	}
}
