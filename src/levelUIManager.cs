/*
 * Turns mouse and keyboard input into level editing and camera movement, and cross-fades the edit
 * and play music. Each Update maps the cursor to a tile index, then handles left press and release
 * (minimap press, dragging a placed defence to a new tile, adding route nodes, or toggling
 * selection), then right-click route nodes, then camera panning by drag, keys or minimap.
 * selectedTile is the shared state: its setter moves the selector sprite and redraws the selected
 * guard's route through PathingGrid, so assigning it to itself refreshes that display. HUD buttons
 * call the public methods, which act on the selected tile.
 */
using UnityEngine;

public class LevelUIManager : MonoBehaviour
{
	public static LevelUIManager instance;
	[SerializeField]
	private Level level;
	[SerializeField]
	private HUD hud;
	[SerializeField]
	private PathingGrid pathingGrid;
	[SerializeField]
	private Camera mainCamera;
	[SerializeField]
	private SpriteRenderer tileSelector;

	[SerializeField]
	private AudioSource editBGMusic;
	[SerializeField]
	private AudioSource gameBGMusic;
	/// <summary>
	/// Starts true. BeginGame clears it only once the level reports it is unpaused, and BeginEdit
	/// sets it again; Update reads it every frame to choose the fade direction.
	/// </summary>
	bool editMode = true;
	public bool EditMode {
		get {
			return editMode;
		}
		private set {
			editMode = value;
		}
	}
	bool routeMode;
	public bool RouteMode {
		get {
			return routeMode;
		}
		private set {
			routeMode = value;
		}
	}
	/// <summary>
	/// Each setter writes the other flag as its negation, so exactly one of sight and walk is true;
	/// walking nodes are the default.
	/// </summary>
	bool setSight;
	public bool SetSight {
		get {
			return setSight;
		}
		set {
			setSight = value;
			setWalk = !value;
		}
	}
	bool setWalk = true;
	public bool SetWalk {
		get {
			return setWalk;
		}
		set {
			setWalk = value;
			setSight = !value;
		}
	}

	/// <summary>
	/// Added once per Update with no deltaTime scaling, so a held key moves the camera .1 world
	/// units each frame.
	/// </summary>
	private float camSpeed = .1f;
	/// <summary>
	/// Total world distance the cursor must travel while the left button is held before a release
	/// counts as a drag rather than a click.
	/// </summary>
	private float dragThreshold = .5f;

	/// <summary>
	/// Reset to the cursor's world point at the end of every Update, so while the button is held it
	/// holds the previous frame's position.
	/// </summary>
	private Vector3 clickdown;

	private bool canHandleClick = true;
	float dragAmount; // amount of world space dragged

	private bool mapClick;

	private Tile clickDownTile = null;
	private Tile rightClickDownTile = null;
	private Tile _selectedTile = null;

	/// <summary>
	/// The setter hides the selector on null, shows the route of a guard standing on the tile, and
	/// clears the drawn route otherwise.
	/// </summary>
	public Tile selectedTile {
		get {
			return _selectedTile;
		}
		private set {
			tileSelector.gameObject.SetActive(value != null);
			if (value != null) {
				tileSelector.transform.localPosition = value.transform.localPosition;
			}
			if (value != null && value.guard != null) {
				pathingGrid.SetPath(value.guard.Path,value.guard.WalkNodes,value.guard.LookNodes);
			} else {
				pathingGrid.ClearPath();
			}

			_selectedTile = value;
		}
	}

	void Awake() {
		instance = this;
		tileSelector.gameObject.SetActive(false);
	}

	// Use this for initialization
	void Start () {
		Vector3 camPos = mainCamera.transform.position;
		// Centres the camera on the middle tile: width 11 gives 11/2 = 5 in integer division, so x
		// = 5*.64 + .32 = 3.52.
		camPos.x = level.width/2 * Level.TILE_SIZE + (Level.TILE_SIZE/2);
		camPos.y = level.height/2 * Level.TILE_SIZE + (Level.TILE_SIZE/2);
		mainCamera.transform.position = camPos;

		editBGMusic.volume = 1;
		gameBGMusic.volume = 0;
	}
	
	// Update is called once per frame
	void Update () {

		// Moves 0.7 volume per second toward the active mode's track, so a full cross-fade takes
		// about 1.4 seconds; the game track is always the complement.
		float amt = Time.deltaTime * 0.7f;
		if (!EditMode) {
			amt *= -1;
		}
		editBGMusic.volume = Mathf.Clamp(editBGMusic.volume + amt, 0, 1);
		gameBGMusic.volume = 1 - editBGMusic.volume;
	

		Vector3 worldPoint = mainCamera.ScreenToWorldPoint(Input.mousePosition);
		// Tiles are .64 world units wide, so a world x of 1.0 lands in column floor(1.0/.64) = 1.
		int x = Mathf.FloorToInt(worldPoint.x / Level.TILE_SIZE);
		int y = Mathf.FloorToInt(worldPoint.y / Level.TILE_SIZE);

		//////////////////////////
		////// Mouse Button //////
		//////////////////////////
		if (Input.GetMouseButtonDown(0)) {
			clickdown = worldPoint;
			// if we're clicking down in the minimap, dont do anything
			if (Input.mousePosition.x < Minimap.SizeOnScreen && Input.mousePosition.y < Minimap.SizeOnScreen) {
				// Minimap presses set this flag so the release and held-button code steer the
				// camera instead of touching tiles.
				mapClick = true;
			} else if (x < level.width && y < level.height && x >= 0 && y >= 0) {
				clickDownTile = level.GetTile(x,y);
			}
		} else if (Input.GetMouseButtonUp(0)) {
			if (mapClick) {
				// A release counts as a move only when the press started on the selected tile,
				// that tile holds a defence, and the cursor travelled past dragThreshold.
				mapClick = false;
			} else if (clickDownTile == selectedTile && selectedTile != null && selectedTile.Defence != null && dragAmount > dragThreshold) {
				// they clicked and dragged on the same tile
				Defence d = selectedTile.Defence;
				Tile from = selectedTile;
				Tile to = from;
				// If the release is outside the level or on an invalid tile, to stays equal to
				// from and the defence snaps back.
				if (x < level.width && y < level.height && x >= 0 && y >= 0) {
					Tile hit = Level.instance.GetTile(x,y);
					// ok we're on a tile, but is it a valid one??
					if (typeof(Terminal) == d.GetType()) {
						// A terminal takes two tiles, the hit tile and the one below it, and both
						// must be open.
						if (hit.Open && hit.Down != null && hit.Down.Open) {
							to = hit;
						} else if (hit.Down == null || !hit.Down.Open) {
							// alert user
							PushAlert("Terminals Must have an open space below them");
						}
					} else if (hit.Open) {
						to = hit;
					} else {
						PushAlert("You can't place that there");
					}
				}
				Vector3 newPos = to.transform.localPosition;
				// Keeps the defence's own z so its draw layering does not change.
				newPos.z = d.transform.localPosition.z;
				d.transform.localPosition = newPos;
				d.Origin = to;
				selectedTile = to;

				if (typeof(Structure).IsAssignableFrom(d.GetType())) {
					// new tile is now structure
					from.structure = null;
					// The terminal's guard lives on the tile below the terminal, so it moves with
					// it and that lower tile is marked as both structure and guard.
					if (typeof(Terminal) == d.GetType()) {
						// also the tile below it
						Terminal t = (Terminal)d;
						from.Down.structure = null;
						from.Down.guard = null;
						t.guard.transform.localPosition = to.Down.transform.localPosition;
						to.Down.guard = t.guard;
						to.Down.structure = t;
						t.guard.Origin = to.Down;
					}
				} else if (typeof(Guard) == d.GetType() || typeof(Guard).IsAssignableFrom(d.GetType())) {
					// its a guard!
					from.guard = null;
					Guard g = (Guard)d;
					g.RebuildRoute();
				}
				to.Defence = d;
				// Reassigning redraws the route a moved guard just rebuilt from its new position.
				selectedTile = selectedTile;
			} else if (canHandleClick && clickDownTile != null && x == clickDownTile.x && y == clickDownTile.y && level.Paused) {
				// we clicked an actual tile!
				if (RouteMode) {
					// try to add this tile to the selected tile's route
					if (level.isPassable(x,y) && selectedTile != null && selectedTile.guard != null) {
						// In route mode a click on a passable tile appends it to the selected
						// guard's sight or walk nodes, depending on SetSight.
						if (SetSight) {
							selectedTile.guard.AddLookingNode(level.GetTile(x,y));
						} else {
							selectedTile.guard.AddWalkingNode(level.GetTile(x,y));
						}
						Guard guard = selectedTile.guard;
						pathingGrid.SetPath(guard.Path,guard.WalkNodes,guard.LookNodes);
					}
				} else if (dragAmount < dragThreshold) {
					// we are actually not rerouting
					if (selectedTile != level.GetTile(x,y)) {
						// Clicking the already selected tile deselects it.
						selectedTile = level.GetTile(x,y);
					} else {
						selectedTile = null;
					}
				}
			}
			// Cleared on every left release so the next press starts measuring a fresh drag.
			dragAmount = 0;
		}

		//////////////////////////
		///// Right Button ///////
		//////////////////////////
		if (Input.GetMouseButtonDown(1) && x < level.width && y < level.height && x >= 0 && y >= 0) {
			rightClickDownTile = Level.instance.GetTile(x,y);
		}
		// Right-click adds a route node without route mode, but only when press and release are on
		// the same passable tile and a guard stands on the selected tile.
		if (Input.GetMouseButtonUp(1) && rightClickDownTile != null && x == rightClickDownTile.x && y == rightClickDownTile.y && level.isPassable(x,y) && selectedTile != null && selectedTile.Defence != null && selectedTile.guard != null) {
			// we right clicked on a tile!
			Guard guard = selectedTile.guard;
			if (SetSight) {
				guard.AddLookingNode(level.GetTile(x,y));
			} else {
				guard.AddWalkingNode(level.GetTile(x,y));
			}
			pathingGrid.SetPath(guard.Path, guard.WalkNodes, guard.LookNodes);
		}



		//////////////////////////
		//////  Moving  //////////
		//////////////////////////
		Vector3 camPos = mainCamera.transform.position;
		if (Input.GetMouseButton(0)) {
			if (mapClick) {
				SetMapToMouse();
				camPos = mainCamera.transform.position;
			} else {
				Vector3 curMouse = mainCamera.ScreenToWorldPoint( Input.mousePosition );
				// Distance the cursor moved in world space since the last frame; it is summed into
				// dragAmount as total path length.
				Vector3 movAmt = clickdown - curMouse;
				if (movAmt.magnitude > 0) {
					dragAmount += movAmt.magnitude;
					// if we're dragging something from game HUD
					if (clickDownTile == selectedTile && selectedTile != null && selectedTile.Defence != null) {
						// Until the threshold is passed the defence stays put, so small jitters
						// during a click do not move it.
						if (dragAmount > dragThreshold) {
							Defence d = selectedTile.Defence;
							Vector3 newPos = curMouse;
							// Shifts by half a tile so the defence sits centred under the cursor,
							// matching the half-tile offset Start uses to centre on a tile.
							newPos.x -= Level.TILE_SIZE/2;
							newPos.y -= Level.TILE_SIZE/2;
							newPos.z = d.transform.localPosition.z;
							d.transform.localPosition = newPos;
						}
					} else {// otherwise we're moving the camera
						// Adds the cursor's backward movement, so the level appears to follow the
						// dragged cursor.
						camPos += movAmt;
					}
				}
			}
		}

		if (Input.GetKey("up") || Input.GetKey("w")) {
			camPos.y += camSpeed;
		}
		if (Input.GetKey("down") || Input.GetKey("s")) {
			camPos.y -= camSpeed;
		}
		if (Input.GetKey("left") || Input.GetKey("a")) {
			camPos.x -= camSpeed;
		}
		if (Input.GetKey("right") || Input.GetKey("d")) {
			camPos.x += camSpeed;
		}
		SetCameraPosition(camPos);

		// Sampled after the camera moved so next frame's delta is measured against the new view.
		clickdown = mainCamera.ScreenToWorldPoint( Input.mousePosition );
	}

	/// <summary>
	/// Clamps the camera centre to the level's world rectangle, from 0 to width*.64 and height*.64.
	/// </summary>
	void SetCameraPosition(Vector3 camPos) {
		// limit it
		if (level.height * Level.TILE_SIZE < camPos.y) {
			camPos.y = level.height * Level.TILE_SIZE;
		}
		else if (camPos.y < 0) {
			camPos.y = 0;
		}
		if (level.width * Level.TILE_SIZE < camPos.x) {
			camPos.x = level.width * Level.TILE_SIZE;
		}
		else if (camPos.x < 0) {
			camPos.x = 0;
		}
		mainCamera.transform.position = camPos;
	}

	/// <summary>
	/// Maps the cursor's pixel position inside the minimap square to a level position: with
	/// SizeOnScreen 480, a cursor at (240,120) gives (0.5,0.25), which on a 20x20 level is
	/// (6.4,3.2).
	/// </summary>
	void SetMapToMouse() {
		Vector2 br_mapspace = Input.mousePosition;
		br_mapspace = br_mapspace / Minimap.SizeOnScreen;
		Vector3 camPos = mainCamera.transform.localPosition;
		camPos.x = br_mapspace.x * Level.instance.width * Level.TILE_SIZE;
		camPos.y = br_mapspace.y * Level.instance.height * Level.TILE_SIZE;
		SetCameraPosition(camPos);
	}


	/// <summary>
	/// Reopens tile clicks after every frame, so a false set after this LateUpdate blocks tile
	/// clicks only in the next Update.
	/// </summary>
	void LateUpdate() {
		canHandleClick = true;
	}
	/**********
	 * BUTTON PRESS FUNCTIONS
	 */
	public void GuardButtonPressed() {
		if (selectedTile.guard == null) {
			// Toggles a guard on the selected tile: spawns one if empty, removes it otherwise.
			level.SpawnGuardAt(selectedTile);
		} else {
			level.RemoveGuardAt(selectedTile);
		}
		// recalc selectedtile
		selectedTile = selectedTile;
	}
	public void CameraButtonPressed() {
		level.SpawnCameraAt(selectedTile);
	}
	public void TerminalButtonPressed() {
		level.SpawnTerminalAt(selectedTile);
	}
	public void RemoveStructureButtonPressed() {
		level.RemoveStructreAt(selectedTile);
	}

	public void RouteButtonPressed() {
		RouteMode = !RouteMode;
	}
	public void ClearRouteButtonPressed() {
		selectedTile.guard.ClearPatrol ();
		selectedTile = selectedTile;
	}

	public void RotateGuardButtonPressed() {
		Guard guard = selectedTile.guard;
		// Each press turns by 90, so four presses add 360.
		guard.Direction += 90;
	}
	public void RotateStructureButtonPressed() {
		selectedTile.structure.Direction += 90;
	}

	// GUI CALLS THIS IF WE CLICK INSIDE OF IT
	public void GUIHandlingClick() {
		canHandleClick = false;
	}

	public void BeginGame() {
		level.BeginGame ();
		// The camera and route display switch to play only if the level actually left the paused
		// state.
		if (!level.Paused) {
			editMode = false;
			pathingGrid.ClearPath();
			selectedTile = null;
		}
	}
	public void BeginEdit() {
		EditMode = true;
	}


	public void PushAlert(string text) {
		hud.PushAlert(text);
	}
}
