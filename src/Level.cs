/*
 * Builds a tile-grid level from JSON and runs its stage cycle. Awake parses the data, falling back
 * to a bundled resource when none was supplied. It then creates tiles, walls with colliders,
 * entrances, exits and valuables, and publishes itself as the static instance that intruders
 * query. While paused between stages, the player spends budget placing guards, cameras and
 * terminals, and removing a placed item refunds its cost. BeginGame unpauses and hands the current
 * stage to the Mastermind. Capture callbacks then move valuables between the displayed, missing
 * and stolen lists. TimeUp pauses, resets defences, pays out the worth of the valuables still
 * displayed and advances the stage.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class Level : MonoBehaviour {
	/// <summary>
	/// World units per tile. Grid index times this value gives a tile's local position.
	/// </summary>
	public const float TILE_SIZE = 0.64f;
	public static Level instance;
	/// <summary>
	/// Index 1 is normal speed. Both BeginGame and TimeUp reset to it.
	/// </summary>
	public static float[] Speeds = new float[] { 0.5f, 1f, 2f, 4f };
	public static JSONNode levelData = null;
	[SerializeField] private LevelUIManager levelUIManager;
	[SerializeField] private EntityFactory entityFactory;
	[SerializeField] private Mastermind mastermind;
	private int _width, _height;
	private int budget;
	private int stage;
	private float gameSpeed = 1f;
	/// <summary>
	/// Starts true, so the level waits in edit mode until BeginGame.
	/// </summary>
	private bool paused = true;

	private ShadowMap shadowMap;

	//All of these thigns could just be genralized into "entities", but whatever
	private Tile[,] tiles;
	private List<Entrance> entrances;
	private List<Tile> exits;
	private List<Valuable> valuables;
	/// <summary>
	/// Valuables currently carried by an intruder. They sit in neither the displayed nor the stolen
	/// list.
	/// </summary>
	private List<Valuable> missingValuables;
	private List<Valuable> stolenValuables;
	private List<JSONNode> stages;
	private GameObject valuableParent;
	private GameObject wallParent;
	private GameObject defenceParent;
	private List<Guard> guards;
	private List<Structure> structures;

	/// <summary>
	/// True only once every valuable has been stolen, with none left on display or in transit.
	/// </summary>
	public bool Lost { get { return valuables.Count == 0 && missingValuables.Count == 0; } }
	/// <summary>
	/// True after TimeUp has advanced past the final stage. With three stages, the third TimeUp
	/// makes stage 3.
	/// </summary>
	public bool Won { get { return stage == stages.Count; } }
	public int Stage { get { return stage; } }
	public bool Paused { get { return paused; } private set { paused = value; } }
	/// <summary>
	/// The setter also sets Time.timeScale, so the speed scales every deltaTime-driven update.
	/// </summary>
	public float GameSpeed { get { return gameSpeed; } set { gameSpeed = value; Time.timeScale = gameSpeed; } }
	public int width { get { return _width; } private set { _width = value; } }
	public int height { get { return _height; } private set { _height = value; } }
	public int Budget { get { return budget; } private set { budget = value; } }

	void Awake () {
		// levelData is static, so data set before this scene loads is used. Otherwise the test
		// level resource is loaded.
		if (levelData == null) {
			TextAsset levelJson = Resources.Load<TextAsset>("Levels/testLevel");
			levelData = JSONNode.Parse(levelJson.ToString());
		}

		instance = this;
		width = levelData ["width"].AsInt;
		height = levelData ["height"].AsInt;

		tiles = new Tile[width, height];
		GameObject floorParent = new GameObject ("Tiles");
		floorParent.transform.parent = transform;
		for (int x = 0; x < width; x++) {
			for (int y = 0; y < height; y++) {
				Tile tile = entityFactory.CreateEntity<Tile> (floorParent.transform, new Vector3 (x * TILE_SIZE, y * TILE_SIZE));
				tile.name = "Tile (" + x + ", " + y + ")";
				tiles [x, y] = tile;
			}
		}

		shadowMap = GetComponentInChildren<ShadowMap>();
		// Runs after the grid and its dimensions exist.
		shadowMap.Init(this);

		Budget = levelData ["budget"].AsInt;

		stages = new List<JSONNode>();
		foreach (JSONNode d in levelData["stages"].AsArray) {
			stages.Add(d);
		}

		foreach (JSONNode node in levelData["walls"].AsArray) {
			int x = node ["x"].AsInt;
			int y = node ["y"].AsInt;
			tiles [x, y].setWall (true);
		}
		// Must follow wall placement, since the collider flags read each tile's passability.
		setupColliders();

		defenceParent = new GameObject ("Defences");
		defenceParent.transform.parent = transform;
		defenceParent.transform.localPosition = new Vector3 (0, 0, -2);

		guards = new List<Guard>();
		structures = new List<Structure>();

		entrances = new List<Entrance> ();
		foreach (JSONNode node in levelData["entrances"].AsArray) {
			Entrance entrance = new Entrance();
			entrance.tile = tiles [node ["x"].AsInt, node ["y"].AsInt];
			entrance.type = node ["type"].Value;
			// Only the "vent" type changes how the entrance tile is drawn.
			if (entrance.type == "vent") {
				entrance.tile.feature.sprite = Resources.Load<Sprite> ("Art/vent");
			}
			entrances.Add (entrance);
		}

		exits	= new List<Tile> ();
		foreach (JSONNode node in levelData["exits"].AsArray) {
			exits.Add (tiles [node ["x"].AsInt, node ["y"].AsInt]);
		}

		valuables = new List<Valuable>();
		valuableParent = new GameObject("Valuables");
		valuableParent.transform.parent = transform;
		valuableParent.transform.localPosition = new Vector3(0, 0, -1);

		foreach (JSONNode node in levelData["valuables"].AsArray) {
			valuables.Add (CreateValuable(node));
		}

		missingValuables = new List<Valuable>();
		stolenValuables = new List<Valuable>();
	}

	private void setupColliders() {
		//Give walls with non-wall neighbours a collider
		for (int x = 0; x < width; x++) {
			for (int y = 0; y < height; y++) {
				Tile t = tiles [x, y];
				if (!t.passable) {
					// Only wall tiles get colliders. Each flag is set when the adjacent tile on
					// that side is also impassable, and sides on the grid edge stay false.
					bool left = false, right = false, up = false, down = false;
					if (x > 0) { 
						if (!isPassable(x-1, y)) { left = true; }
						if (y > 0 && !isPassable(x-1,y-1)) { }
						if (y < tiles.GetLength(1)-1 && !isPassable(x-1,y+1)) { }
					}
					if (x < tiles.GetLength(0)-1) { 
						if (!isPassable(x+1, y)) { right = true; }
						if (y > 0 && !isPassable(x+1,y-1)) { }
						if (y < tiles.GetLength(1)-1 && !isPassable(x+1,y+1)) { }
					}
					if (y > 0) { if (!isPassable(x, y-1)) { down = true; } }
					if (y < tiles.GetLength(1)-1) { if (!isPassable(x, y+1)) { up = true; } }
					t.SetCollider(left, right, up, down);
				}
			}
		}
	}

	void Update() {
		// Edit mode lights the whole map. Otherwise, light is rebuilt every frame from the current
		// guard and camera positions before UpdateLight applies it.
		if (LevelUIManager.instance.EditMode) {
			shadowMap.LightAll ();
		} else {
			shadowMap.ClearLight ();
			foreach (Guard g in guards) {
				// Each viewer lights a cone of radius 4.5 around its facing, just over a quarter
				// turn wide.
				shadowMap.LightTiles(g.transform.localPosition, 4.5f, g.Direction,(Mathf.PI/2)*1.02f);
			}
			foreach (SecurityCamera c in GetListOfDefence<SecurityCamera>()) {
				shadowMap.LightTiles(c.transform.localPosition, 4.5f, c.Direction, (Mathf.PI/2)*1.02f);
			}
		}
		shadowMap.UpdateLight ();
	}

	private Valuable CreateValuable(JSONNode node) {
		int valuableX = node ["x"].AsInt;
		int valuableY = node ["y"].AsInt;
		int worth = node ["worth"].AsInt;
		string description = node ["description"].Value;

		// origin records the home tile for ValuableReturned. The tile's valuable field holds the
		// back-reference.
		Valuable v = entityFactory.CreateEntity<Valuable> (valuableParent.transform, GetTile (valuableX, valuableY));
		v.origin = tiles [valuableX, valuableY];
		v.worth = worth;
		v.description = description;
		tiles [valuableX, valuableY].valuable = v;
		return v;
	}

	public bool isPassable (int x, int y) {
		return tiles [x, y].passable;
	}

	public bool isOpen(int x, int y) {
		return tiles [x, y].Open;
	}

	public Tile GetTile(int x, int y) {
		return tiles [x, y];
	}

	public List<Entrance> GetEntrances() {
		// Returns a copy, so callers can change the list without affecting the level.
		return new List<Entrance> (entrances);
	}

	public List<Tile> GetExits() {
		return new List<Tile> (exits);
	}

	public List<Valuable> GetValuables() {
		return new List<Valuable> (valuables);
	}

	public float GetTime() {
		return mastermind.StageTimer;
	}

	//---------------------------------------------------
	//		Methods for handling placing structures
	//---------------------------------------------------

	public void SpawnGuardAt(int x, int y) {
		SpawnGuardAt (GetTile (x, y));
	}

	public void SpawnGuardAt(Tile tile) {
		// Coordinates must lie in the grid. Placement needs an open tile and enough budget, and
		// the cost is deducted first. Only a shortfall raises an alert, so a blocked tile with
		// enough budget does nothing.
		if (tile != null && tile.Open && budget >= entityFactory.GetCost<Guard> ()) {
			budget -= entityFactory.GetCost<Guard>();
			Guard guard = entityFactory.CreateEntity<Guard> (defenceParent.transform, tile);
			guards.Add (guard);
			guard.Origin = tile;
			tile.guard = guard;
		} else if (budget < entityFactory.GetCost<Guard>()) {
			LevelUIManager.instance.PushAlert("You can't afford that right now");
		}
	}

	public void SpawnCameraAt(int x, int y) {
		SpawnCameraAt (GetTile (x, y));
	}

	public void SpawnCameraAt(Tile tile) {
		if (tile != null && tile.Open && budget >= entityFactory.GetCost<SecurityCamera> ()) {
			budget -= entityFactory.GetCost<SecurityCamera>();
			SecurityCamera camera = entityFactory.CreateEntity<SecurityCamera> (defenceParent.transform, tile);
			structures.Add (camera);
			camera.Origin = tile;
			tile.structure = camera;
			List<Terminal> terminals = GetListOfDefence<Terminal>();
			// A new camera links to the first terminal found, if any.
			if (terminals.Count > 0) camera.Terminal = terminals[0];
			camera.Init();
		} else if (budget < entityFactory.GetCost<SecurityCamera>()) {
			LevelUIManager.instance.PushAlert("You can't afford that right now");
		}
	}

	public void SpawnTerminalAt(int x, int y) {
		SpawnTerminalAt (GetTile (x, y));
	}

	public void SpawnTerminalAt(Tile tile) {
		// A terminal needs its own tile and the tile below, the chair, to be open. Both tiles then
		// point to the terminal.
		if (tile != null && tile.Open && tile.Down != null && tile.Down.Open && budget >= entityFactory.GetCost<Terminal> ()) {
			Tile chairTile = GetTile (tile.x, tile.y - 1);
			budget -= entityFactory.GetCost<Terminal>();
			Terminal terminal = entityFactory.CreateEntity<Terminal> (defenceParent.transform, tile);
			structures.Add (terminal);
			terminal.Origin = tile;
			tile.structure = terminal;
			chairTile.structure = terminal;
			terminal.ChairTile = chairTile;
			// The chair guard is added to guards without a separate budget charge.
			TerminalGuard guard = entityFactory.CreateEntity<TerminalGuard> (defenceParent.transform, tile.Down);
			guards.Add (guard);
			terminal.guard = guard;
			// Every existing camera is relinked to the newest terminal.
			foreach (SecurityCamera c in GetListOfDefence<SecurityCamera>()) {
				c.Terminal = terminal;
			}
			terminal.Init();
		} else if (budget < entityFactory.GetCost<Terminal>()) {
			LevelUIManager.instance.PushAlert("You can't afford that right now");
		}
	}

	public void RemoveGuardAt(Tile tile) {
		if (tile != null && tile.guard != null) {
			Guard guard = tile.guard;
			budget += guard.cost;
			tile.guard = null;
			guards.Remove (guard);
			Destroy (guard.gameObject);
		}
	}

	public void RemoveStructreAt(Tile tile) {
		if (tile != null && tile.structure != null) {
			Structure structure = tile.structure;
			// Deinit runs before any tile or list changes.
			structure.Deinit ();
			budget += structure.cost;
			// Exact type match, so only a Terminal clears both of its tiles and removes the chair
			// guard through RemoveGuardAt.
			if (typeof(Terminal) == structure.GetType ()) {
				Terminal t = (Terminal)structure;
				t.ChairTile.structure = null;
				t.Origin.structure = null;
				RemoveGuardAt (t.Origin.Down);
			}
			tile.structure = null;
			structures.Remove (structure);
			Destroy (structure.gameObject);
		}
	}

	public int GetNumberOfEntity(System.Type type) {
		int n = 0;
		foreach (Guard g in this.guards) {
			// Counts guards and structures whose type is the given type or derives from it.
			if (type == g.GetType () || type.IsAssignableFrom(g.GetType())) {
				n++;
			}
		}
		foreach (Structure s in this.structures) {
			if (type == s.GetType () || type.IsAssignableFrom(s.GetType())) {
				n++;
			}
		}
		return n;
	}

	//---------------------------------------------------
	//		Methods for handling agents/AI stuffs
	//---------------------------------------------------

	public List<Intruder> GetListOfIntruders() {
		return mastermind.ActiveAgents;
	}

	public List<Defence> GetListOfDefence() {
		return GetListOfDefence<Defence> ();
	}

	public List<T> GetListOfDefence<T>() {
		List<T> e = new List<T> ();
		foreach (Guard g in guards) {
			if (typeof(T) == g.GetType () || typeof(T).IsAssignableFrom(g.GetType())) {
				// T is unconstrained, so the cast goes through object. Guards come before
				// structures in the result.
				e.Add ((T)(System.Object)g);
			}
		}
		foreach (Structure s in structures) {
			if (typeof(T) == s.GetType () || typeof(T).IsAssignableFrom(s.GetType())) {
				e.Add ((T)(System.Object)s);
			}
		}
		return e;
	}

	public void BeginGame() {
		paused = false;
		GameSpeed = Speeds [1];
		// Requires stage to be below the stage count, so it is not valid once Won is true.
		mastermind.SetStage(stages[stage]);
		foreach (Defence d in GetListOfDefence()) {
			d.Begin();
		}
	}

	public void IntruderCaught(Guard guard, Intruder intruder) {
		intruder.Captured (guard);
		// Sets the captor, which starts the intruder's fade, and plays the alert at the guard's
		// world position.
		AudioSource.PlayClipAtPoint (Resources.Load<AudioClip> ("Sounds/AlertSound"), guard.transform.position);
	}

	public void ValuableCaptured(Intruder intruder, Valuable valuable) {
		intruder.GiveLoot (valuable);
		// The valuable moves from displayed to missing, and its home tile no longer lists it.
		valuables.Remove (valuable);
		missingValuables.Add (valuable);
		valuable.origin.valuable = null;
	}

	public void ValuableReturned(Valuable valuable) {
		valuable.transform.parent = valuableParent.transform;
		Vector3 v = valuable.origin.transform.localPosition;
		// One step nearer in z, matching the layer the valuable parent uses over the tiles.
		v.z -= 1;
		valuable.transform.localPosition = v;
		valuables.Add (valuable);
		missingValuables.Remove (valuable);
		valuable.origin.valuable = valuable;
	}

	public void ValuableStolen(Valuable valuable) {
		valuable.transform.parent = valuableParent.transform;
		// Hidden and moved to the stolen list. Losing is checked right after, since this may have
		// been the last valuable.
		valuable.gameObject.SetActive (false);
		missingValuables.Remove (valuable);
		stolenValuables.Add (valuable);
		if (Lost) { GameOver (); }
	}

	public void GameOver() {
		paused = true;
	}

	public void TimeUp() {
		paused = true;
		LevelUIManager.instance.BeginEdit();
		foreach (Defence d in GetListOfDefence ()) {
			d.Reset();
		}
		// Only valuables still on display pay out. Two left, worth 100 and 50, add 150 to the
		// budget.
		foreach (Valuable v in valuables) {
			budget += v.worth;
		}
		// Advancing here is what later makes Won true or selects the next stage for BeginGame.
		stage++;
		GameSpeed = Speeds [1];
	}

	public class Entrance {
		/// <summary>
		/// The tile comes from the entrance's JSON coordinates and type holds its raw string.
		/// </summary>
		public Tile tile;
		public string type;
	}
}
