/*
 * Runs a keyboard-driven level editor: Start builds a grid of Tile instances, then either replays
 * a saved JSON level through the Place methods or creates an empty JSON document. Each frame,
 * Update moves a selection cursor, follows it with the main camera, and places or removes walls,
 * entrances, exits and valuables. Every change is kept in two places at once, the per-cell scene
 * arrays and the root JSON tree. Save writes root to disk, so the two must stay in step.
 */
using UnityEngine;
using System.IO;
using SimpleJSON;

public class Builder : MonoBehaviour {

	[SerializeField]
	private Sprite entranceSprite;
	[SerializeField]
	private Sprite exitSprite;
	[SerializeField]
	private Sprite valuableSprite;
	[SerializeField]
	private Tile tilePrefab;

	/// <summary>
	/// The grid is fixed at 31 by 31 and these values are written into new documents; a loaded
	/// file's width and height fields are not read, so its coordinates must fall inside this grid.
	/// </summary>
	private int width = 31;
	private int height = 31;
    private string saveName = "newlevel";
	private Tile[,] tiles;
	/// <summary>
	/// Per-cell marker renderers; a null entry means the cell has no marker of that kind, which
	/// Update relies on to block duplicates and find what to remove.
	/// </summary>
	private SpriteRenderer[,] entrances, exits, valuables;

	/// <summary>
	/// Cursor cell, starting at (0, 0) and clamped to the grid in Update.
	/// </summary>
	private int sx, sy;
	/// <summary>
	/// The level document being edited; every Place and Remove call edits it, and Save serialises
	/// it.
	/// </summary>
	private JSONClass root;

	private void Start () {

		tiles = new Tile[width, height];
		for (int i = 0; i < width; i++) {
			for(int j = 0; j < height; j++) {
				Tile temp = (Tile)Instantiate(tilePrefab);
				temp.transform.parent = transform;
				// Tiles are 0.64 units apart, so tile (3, 2) sits at local (1.92, 1.28).
				temp.transform.localPosition = new Vector3(i * Level.TILE_SIZE, j * Level.TILE_SIZE, 0);
				temp.name = "Tile (" + i + ", " + j + ")";
				tiles[i, j] = temp;
			}
		}

		entrances = new SpriteRenderer[width, height];
		exits = new SpriteRenderer[width, height];
		valuables = new SpriteRenderer[width, height];

        string filepath = "Assets/Resources/Levels/" + saveName + ".json";

		if(File.Exists(filepath)) {

			// Entries are replayed with init false, so the Place methods build scene objects
			// without appending duplicate entries to the document, which is then adopted as root.
			JSONNode data = JSONNode.Parse(File.ReadAllText("Assets/Resources/Levels/" + saveName + ".json"));

			//  WALLS

			foreach(JSONNode item in data["walls"].AsArray) {
				int x = item["x"].AsInt;
				int y = item["y"].AsInt;

				PlaceWall(x, y, false);
			}

			//  ENTRANCES

			foreach(JSONNode item in data["entrances"].AsArray) {
				PlaceEntrance(item["x"].AsInt, item["y"].AsInt, false);
			}

			//  EXITS

			foreach(JSONNode item in data["exits"].AsArray) {
				PlaceExit(item["x"].AsInt, item["y"].AsInt, false);
			}

			//  VALUABLES

			foreach(JSONNode item in data["valuables"].AsArray) {
				PlaceValuable(item["x"].AsInt, item["y"].AsInt, false);
			}

			root = (JSONClass)data;
		} else {
            
            // A fresh document gets all four arrays up front because the Place and Remove methods
            // index root by these names.
            root = new JSONClass();
            
            root.Add("width", new JSONData(width));
            root.Add("height", new JSONData(height));
            root.Add("name", new JSONData(saveName));
            root.Add("budget", new JSONData(0));

            JSONArray walls = new JSONArray();
            root.Add("walls", walls);
            JSONArray valuables = new JSONArray();
            root.Add("valuables", valuables);
            JSONArray entrances = new JSONArray();
            root.Add("entrances", entrances);
            JSONArray exits = new JSONArray();
            root.Add("exits", exits);
        }
	}

	private void Update () {

		// Holding left Shift moves five cells per press, and each move is clamped to the grid, so
		// from sx 28 a Shift+right press lands on 30.
		int modifier = 1;
		if(Input.GetKey(KeyCode.LeftShift)) modifier = 5;

		//  Move tile selection using arrows
		tiles[sx, sy].floor.color = Color.white;
		// The old cell's red highlight is cleared before moving and the new cell is painted
		// afterwards, so only one cell stays highlighted.
		if(Input.GetKeyDown("up")) {
			sy = Mathf.Min(sy + modifier, height - 1);
		}
		if(Input.GetKeyDown("down")) {
			sy = Mathf.Max(sy - modifier, 0);
		}
		if(Input.GetKeyDown("left")) {
			sx = Mathf.Max(sx - modifier, 0);
		}
		if(Input.GetKeyDown("right")) {
			sx = Mathf.Min(sx + modifier, width - 1);
		}
		Vector3 pos = tiles[sx, sy].transform.localPosition;
		pos.z = -10;
		Camera.main.transform.localPosition = pos;
		tiles[sx, sy].floor.color = Color.red;

		//  Destroy actor on tile (Backspace)
		if(Input.GetKey(KeyCode.Backspace)){
			// Backspace is polled with GetKey, so while held it clears every marker and the wall
			// on the cursor cell each frame, updating both the scene arrays and the document.
			if(valuables[sx, sy] != null) {
				Destroy(valuables[sx, sy].gameObject);
				valuables[sx, sy] = null;
				RemoveFromPosition("valuables", sx, sy);
			}
			if(entrances[sx, sy] != null) {
				Destroy(entrances[sx, sy].gameObject);
				entrances[sx, sy] = null;
				RemoveFromPosition("entrances", sx, sy);
			}
			if(exits[sx, sy] != null) {
				Destroy(exits[sx, sy].gameObject);
				exits[sx, sy] = null;
				RemoveFromPosition("exits", sx, sy);
			}
			if(tiles[sx, sy].passable == false) {
				tiles[sx, sy].setWall(false);
				RemoveFromPosition("walls", sx, sy);
			}
		}

		//  Place wall (W)
		if(Input.GetKey("w")) {
			// Held W places walls every frame, but PlaceWall skips cells that are already walls,
			// so no duplicate entries are written.
			PlaceWall(sx, sy);
		}  

		//  Place entrance (E)
		if(Input.GetKeyDown("e") && entrances[sx, sy] == null) {
            // Markers use GetKeyDown plus a null check, so each cell holds at most one marker of
            // each kind.
            PlaceEntrance(sx, sy);
		}

		//  Place exit (X)
		if(Input.GetKeyDown("x") && exits[sx, sy] == null) {
			PlaceExit(sx, sy);
		}

		// Place valuable (V)
		if(Input.GetKeyDown("v") && valuables[sx, sy] == null) {
			PlaceValuable(sx, sy);
		}

		// Save (S)
		if(Input.GetKeyDown("s")) {
			Save();
		}
	}

	/// <summary>
	/// Scans the named array for entries at (x, y) and removes the last match; Update only calls it
	/// after finding a marker or wall on that cell.
	/// </summary>
	private void RemoveFromPosition(string listName, int x, int y) {
		JSONNode remove = null;		

		foreach(JSONNode item in root[listName].AsArray) {
			if(item["x"].AsInt == x && item["y"].AsInt == y) {
				remove = item;
			}
		}

		root[listName].Remove(remove);
	}

	/// <summary>
	/// Creates a sprite object on the tile at z -2 and records it in valuables; when init is true
	/// it also appends a document entry with an empty description and worth 10.
	/// </summary>
	private void PlaceValuable(int x, int y, bool init = true) {
		GameObject gameObject = new GameObject("Valuable");
		gameObject.transform.parent = transform;
		Vector3 loc = tiles[x, y].transform.localPosition;
		loc.z = -2;
		gameObject.transform.localPosition = loc;
		SpriteRenderer temp = gameObject.AddComponent<SpriteRenderer>();
		temp.sprite = valuableSprite;
		valuables[x, y] = temp;

		if(init) {
			JSONClass item = new JSONClass();

			item.Add("description", new JSONData(""));
			item.Add("worth", new JSONData(10));
			item.Add("x", new JSONData(x));
			item.Add("y", new JSONData(y));

			root["valuables"].Add(item);
		}
	}

	/// <summary>
	/// Only changes a passable tile, which keeps walls unique both in the scene and in the walls
	/// array.
	/// </summary>
	private void PlaceWall(int x, int y, bool init = true) {
		if(tiles[x, y].passable == true) {
			tiles[x, y].setWall(true);

			if(init) {
				JSONClass item = new JSONClass();
				item.Add("x", new JSONData(x));
				item.Add("y", new JSONData(y));

				root["walls"].Add(item);
			}
		}
	}

	/// <summary>
	/// Same pattern as PlaceValuable, with an empty type field in the document entry.
	/// </summary>
	private void PlaceEntrance(int x, int y, bool init = true) {
		GameObject gameObject = new GameObject("Entrance");
		gameObject.transform.parent = transform;
		Vector3 loc = tiles[x, y].transform.localPosition;
		loc.z = -2;
		gameObject.transform.localPosition = loc;
		SpriteRenderer temp = gameObject.AddComponent<SpriteRenderer>();
		temp.sprite = entranceSprite;
		entrances[x, y] = temp;

		if(init) {
			JSONClass item = new JSONClass();

			item.Add("type", new JSONData(""));
			item.Add("x", new JSONData(x));
			item.Add("y", new JSONData(y));

			root["entrances"].Add(item);
		}
	}

	/// <summary>
	/// Same pattern again; exit entries hold only coordinates.
	/// </summary>
	private void PlaceExit(int x, int y, bool init = true) {
		GameObject gameObject = new GameObject("Exit");
		gameObject.transform.parent = transform;
		Vector3 loc = tiles[x, y].transform.localPosition;
		loc.z = -2;
		gameObject.transform.localPosition = loc;
		SpriteRenderer temp = gameObject.AddComponent<SpriteRenderer>();
		temp.sprite = exitSprite;
		exits[x, y] = temp;

		if(init) {
			JSONClass item = new JSONClass();

			item.Add("x", new JSONData(x));
			item.Add("y", new JSONData(y));

			root["exits"].Add(item);
		}
	}

	private void Save() {

		// Overwrites the same path Start reads, so the next run reloads this level.
		File.WriteAllText("Assets/Resources/Levels/" + saveName + ".json", root.ToString());

		Debug.Log(root.ToString());
	}
}
