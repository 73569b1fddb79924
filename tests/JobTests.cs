// One test a job of shared/JOBS.md, through the scenes that Scenes builds and a player's input.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class JobTests {
	// HUD buttons, in GUI coordinates (top-left origin), at the 1024x768 screen.
	const float PanelX = 414, PanelY = 710, SecondX = 498, LookX = 578, SideX = 974;

	[Fact]
	public void TitleBeginGameOpensLevel() {
		Play.Load("PreloadScene");
		Assert.True(Play.Shows("THE NIGHT SHIFT") && Play.Shows("Begin Game"));
		// ClickGui flips y against Screen.height, so on the 768-pixel screen this press lands at
		// screen (512, 334).
		Play.ClickGui(512, 434);
		Assert.NotNull(Level.levelData);
		Assert.True(Level.instance);
		Assert.Equal(16, Level.instance.width);
	}

	[Fact]
	public void LevelLoadsTilesWallsEntrancesExitsValuables() {
		Play.Load("level1");
		Level level = Level.instance;
		Tile corner = Play.Tile(0, 11);
		Assert.False(corner.passable);
		Assert.Equal("wall0101", corner.wall.sprite.name);
		Assert.Equal(0.44f, corner.box.center.x, 3);
		Assert.Equal(0.4f, corner.box.size.y, 3);
		Assert.Equal("vent", Play.Tile(8, 10).feature.sprite.name);
		Assert.Null(Play.Tile(2, 0).feature.sprite);
		Assert.Equal(3, level.GetEntrances().Count);
		Assert.Equal(2, level.GetExits().Count);
		Valuable painting = Play.Tile(7, 9).valuable;
		Assert.Equal("Old painting\nWorth: 50", painting.Text);
		Assert.Equal(4, level.GetValuables().Count);
		Assert.Equal(300, level.Budget);
	}

	[Fact]
	public void ClickSelectsAndDeselectsAndShowsValuable() {
		Play.Load("level1");
		// Play.Pixel maps tile (7, 4) to the screen pixel at its centre, 0.32 units in from its
		// corner. A second click on the selected tile clears the selection.
		Play.ClickTile(7, 4);
		Assert.Same(Play.Tile(7, 4), LevelUIManager.instance.selectedTile);
		Assert.Equal(Play.Tile(7, 4).transform.position.x, Play.Find("TileSelector").transform.position.x, 4);
		Play.ClickTile(7, 4);
		Assert.Null(LevelUIManager.instance.selectedTile);
		Play.ClickTile(7, 9);
		Assert.True(Play.Shows("Old painting\nWorth: 50"));
	}

	[Fact]
	public void PlaceGuardChargesAlertsWhenTooDearAndRemoveRefunds() {
		Play.Load("level1");
		Play.ClickTile(7, 4);
		// PanelX is the panel's first button: it places a guard on a selected empty tile, and
		// later in this test it removes the guard on a selected tile.
		Play.ClickGui(PanelX, PanelY);
		Assert.NotNull(Play.Tile(7, 4).guard);
		Assert.Equal(200, Level.instance.Budget);
		// Budget trace: 300 becomes 200 after the first guard. The later asserts imply these two
		// spawns take 100 each, leaving 0, so the guard at (10, 4) is refused, and removing (7, 4)
		// refunds 100 and leaves two defences.
		Level.instance.SpawnGuardAt(8, 4);
		Level.instance.SpawnGuardAt(9, 4);
		Play.ClickTile(10, 4);
		Play.ClickGui(PanelX, PanelY);
		Assert.Null(Play.Tile(10, 4).guard);
		Assert.True(Play.Shows("You can't afford that right now"));
		Play.ClickTile(7, 4);
		Play.ClickGui(PanelX, PanelY);
		Assert.Null(Play.Tile(7, 4).guard);
		Assert.Equal(100, Level.instance.Budget);
		Assert.Equal(2, Level.instance.GetListOfDefence().Count);
	}

	[Fact]
	public void PlaceAndRemoveTerminalWithItsGuard() {
		Play.Load("level1");
		// A terminal at (9, 4) brings its own TerminalGuard on the tile below, (9, 3). The first
		// panel button then removes both, since the defence list ends empty, and returns the 100.
		Play.ClickTile(9, 4);
		Play.ClickGui(SecondX, PanelY);
		Assert.IsType<Terminal>(Play.Tile(9, 4).structure);
		Assert.IsType<TerminalGuard>(Play.Tile(9, 3).guard);
		Assert.Equal(200, Level.instance.Budget);
		Play.ClickGui(PanelX, PanelY);
		Assert.Null(Play.Tile(9, 4).structure);
		Assert.Empty(Level.instance.GetListOfDefence());
		Assert.Equal(300, Level.instance.Budget);
	}

	[Fact]
	public void PlaceCameraReportsToTerminalAndRemoveRefunds() {
		Play.Load("level1");
		// A camera placed before any terminal has none; spawning the terminal later links it, and
		// a camera placed afterwards links at once.
		Level.instance.SpawnCameraAt(1, 3);
		SecurityCamera early = (SecurityCamera)Play.Tile(1, 3).structure;
		Assert.Null(early.Terminal);
		Level.instance.SpawnTerminalAt(9, 4);
		Assert.Same(Play.Tile(9, 4).structure, early.Terminal);
		Play.ClickTile(12, 4);
		Play.ClickGui(SecondX, PanelY);
		SecurityCamera camera = (SecurityCamera)Play.Tile(12, 4).structure;
		Assert.Same(Play.Tile(9, 4).structure, camera.Terminal);
		// The asserts imply 100 each for the early camera, the terminal and this camera: 300 minus
		// 300 gives 0, and removing this camera brings back 100.
		Assert.Equal(0, Level.instance.Budget);
		Play.ClickGui(PanelX, PanelY);
		Assert.Null(Play.Tile(12, 4).structure);
		Assert.Equal(100, Level.instance.Budget);
	}

	[Fact]
	public void RotateTurnsGuardAndCamera() {
		Play.Load("level1");
		Level.instance.SpawnGuardAt(7, 4);
		Level.instance.SpawnTerminalAt(9, 4);
		Level.instance.SpawnCameraAt(12, 4);
		Play.ClickTile(7, 4);
		// Each kind has its own side button: GUI y 291 turns the guard and y 191 the camera, each
		// to 90 degrees. The guard's sight sprite turns with it.
		Play.ClickGui(SideX, 291);
		Guard guard = Play.Tile(7, 4).guard;
		Assert.Equal(90, guard.Direction);
		Assert.Equal(90, guard.sightSprite.transform.localEulerAngles.z, 3);
		Play.ClickTile(12, 4);
		Play.ClickGui(SideX, 191);
		Assert.Equal(90, Play.Tile(12, 4).structure.Direction);
	}

	[Fact]
	public void DragMovesGuardAndSnapsBackFromWall() {
		Play.Load("level1");
		Guard guard = Play.SpawnGuard(7, 4);
		Play.ClickTile(7, 4);
		// Drag presses, moves in four steps and releases. The guard ends at x 9 × 0.64 = 5.76,
		// since each tile is 0.64 units wide.
		Play.Drag(Play.Pixel(7, 4), Play.Pixel(9, 4));
		Assert.Same(guard, Play.Tile(9, 4).guard);
		Assert.Null(Play.Tile(7, 4).guard);
		Assert.Equal(9 * 0.64f, guard.transform.localPosition.x, 4);
		Play.Drag(Play.Pixel(9, 4), Play.Pixel(6, 6));
		Assert.Same(guard, Play.Tile(9, 4).guard);
		Assert.Equal(9 * 0.64f, guard.transform.localPosition.x, 4);
		Assert.True(Play.Shows("You can't place that there"));
		Level.instance.SpawnTerminalAt(12, 4);
		Structure terminal = Play.Tile(12, 4).structure;
		Play.ClickTile(12, 4);
		// Tile (2, 0) is on the bottom row, so nothing lies below it and the terminal goes back to
		// (12, 4).
		Play.Drag(Play.Pixel(12, 4), Play.Pixel(2, 0));
		Assert.Same(terminal, Play.Tile(12, 4).structure);
		Assert.Equal(12 * 0.64f, terminal.transform.localPosition.x, 4);
		Assert.True(Play.Shows("Terminals Must have an open space below them"));
	}

	[Fact]
	public void PatrolRouteByRightClicksLookModeClearAndRouteMode() {
		Play.Load("level1");
		Guard guard = Play.SpawnGuard(7, 4);
		LevelUIManager.instance.RouteButtonPressed();
		// Route mode with no guard selected must log no error; the second press leaves it.
		Assert.DoesNotContain("Error", Play.Heard(() => Play.ClickTile(11, 4)));
		LevelUIManager.instance.RouteButtonPressed();
		Play.ClickTile(7, 4);
		// Button 1 is the right mouse button: it adds (9, 9) as a walk node, and the path found to
		// it passes (7, 6).
		Play.ClickTile(9, 9, 1);
		Assert.Contains(Play.Tile(9, 9), guard.WalkNodes);
		Assert.Contains(Play.Tile(7, 6), guard.Path);
		// There is one enabled arrow per path tile. A Path Sprite counts when it has no sprite or
		// one named with the path_ prefix, which leaves out the PathNode marker.
		int arrows = Engine.Objects.Select(g => g.GetComponent<SpriteRenderer>()).Count(r => r != null && r.name == "Path Sprite" && r.enabled && (r.sprite == null || r.sprite.name.StartsWith("path_")));
		Assert.Equal(guard.Path.Count, arrows);
		Assert.Contains(Engine.Objects, g => g.name == "Path Sprite" && g.GetComponent<SpriteRenderer>().sprite.name == "PathNode");
		// LookX switches to look mode, where a right click adds a look node; the side button at y
		// 382 then clears both lists.
		Play.ClickGui(LookX, PanelY);
		Play.ClickTile(12, 4, 1);
		Assert.Contains(Play.Tile(12, 4), guard.LookNodes);
		Play.ClickGui(SideX, 382);
		Assert.Empty(guard.Path);
		Assert.Empty(guard.LookNodes);
		// The test expects SecondX to leave look mode, so a left click in route mode adds a walk
		// node.
		Play.ClickGui(SecondX, PanelY);
		LevelUIManager.instance.RouteButtonPressed();
		Play.ClickTile(11, 4);
		Assert.Contains(Play.Tile(11, 4), guard.WalkNodes);
	}

	[Fact]
	public void HudShowsBudgetTipsAndTooltip() {
		Play.Load("level1");
		Assert.True(Play.Shows("Budget") && Play.Shows("300"));
		Assert.True(Play.Shows("Click on an open tile to select it"));
		Play.ClickTile(7, 4);
		// MoveMouse takes screen coordinates, so the GUI y is flipped here by hand.
		Input.MoveMouse(PanelX, Screen.height - PanelY);
		Play.Frames(1);
		Assert.True(Play.Shows("Basic guard. Will capture intruders on sight."));
		Play.ClickGui(PanelX, PanelY);
		Assert.True(Play.Shows("Try right-clicking on open tiles"));
	}

	[Fact]
	public void StartBeginsNightAndFadesMusic() {
		Play.Load("level1");
		Level.instance.SpawnGuardAt(7, 4);
		Play.Frames(1);
		// GUI (25, 25) is the start button; after 100 frames the edit music is silent and the game
		// music is at full volume.
		Play.ClickGui(25, 25);
		Assert.False(LevelUIManager.instance.EditMode);
		Assert.False(Level.instance.Paused);
		Play.Frames(100);
		Assert.True(Play.Shows("Time Left"));
		Assert.Equal(0, Play.Find("EditMusic").GetComponent<AudioSource>().volume);
		Assert.Equal(1, Play.Find("GameMusic").GetComponent<AudioSource>().volume);
	}

	[Fact]
	public void IntrudersEnterAtDoorsTakeValuablesAndEscape() {
		Play.Load("level1");
		Level level = Level.instance;
		level.SpawnGuardAt(14, 1);
		var valuables = level.GetValuables();
		Play.StartNight();
		Intruder first = level.GetListOfIntruders()[0];
		Assert.Contains(level.GetEntrances(), e => e.type == "door" && e.tile.x == first.x && e.tile.y == first.y);
		Assert.Contains(first.target, valuables);
		// Until runs up to 1500 frames and stops early once a valuable leaves the level's list.
		Assert.True(Play.Until(() => level.GetValuables().Count < valuables.Count, 1500));
		Assert.True(Play.Until(() => valuables.Exists(v => !v.gameObject.activeSelf), 1500));
	}

	[Fact]
	public void GuardCatchesIntruderWithLineSoundAndFade() {
		Play.Load("level1");
		Guard guard = Play.SpawnGuard(7, 4);
		// Heard captures console output for the whole night, so the alert sound's log line can be
		// checked afterwards.
		string heard = Play.Heard(() => {
			Play.StartNight();
			Assert.True(Play.Until(() => Level.instance.GetListOfIntruders().Exists(i => i.IsCaptured()), 2000));
		});
		Intruder caught = Level.instance.GetListOfIntruders().Find(i => i.IsCaptured());
		Assert.Contains("[sound] AlertSound", heard);
		Assert.True(guard.GetComponentInChildren<LineRenderer>().endColor.a > 0.9f);
		Play.Frames(10);
		Assert.True(caught.GetComponent<SpriteRenderer>().color.a < 1);
		Assert.True(Play.Until(() => !caught.gameObject.activeSelf, 100));
	}

	[Fact]
	public void CameraAlertsTerminalWhoseGuardChasesAndReturns() {
		Play.Load("level1");
		Level.instance.SpawnTerminalAt(9, 4);
		Level.instance.SpawnCameraAt(1, 3);
		// The camera at (1, 3) must spot an intruder and set this guard's target. The guard then
		// leaves its seat, passes left of x 8 × 0.64 = 5.12, and sits down again.
		TerminalGuard guard = (TerminalGuard)Play.Tile(9, 3).guard;
		Play.StartNight();
		Assert.True(Play.Until(() => guard.Target != null, 3000));
		Assert.False(guard.Seated);
		Assert.True(Play.Until(() => guard.transform.localPosition.x < 8 * 0.64f, 300));
		Assert.True(Play.Until(() => guard.Seated, 3000));
	}

	[Fact]
	public void SpeedButtonsPauseSlowAndSpeedUp() {
		Play.Load("level1");
		Level.instance.SpawnGuardAt(7, 4);
		Play.StartNight();
		// Top-bar speed buttons: x 999 gives speed 2, 929 gives speed 1, and 884 pauses with time
		// scale 0, so the time left stays fixed over five frames.
		Play.ClickGui(999, 35);
		Assert.Equal(2, Level.instance.GameSpeed);
		Play.ClickGui(929, 35);
		Assert.Equal(1, Level.instance.GameSpeed);
		Play.ClickGui(884, 35);
		Assert.Equal(0, Time.timeScale);
		float left = Level.instance.GetTime();
		Play.Frames(5);
		Assert.Equal(left, Level.instance.GetTime());
	}

	[Fact]
	public void LightingLitInEditOnlySightAtNight() {
		Play.Load("level1");
		Guard guard = Play.SpawnGuard(8, 4);
		guard.Direction = 90;
		Play.Frames(5);
		// In edit mode tile (8, 7) is fully lit (alpha 0). At night only the guard's sight facing
		// 90 is lit, reaching (8, 5) but leaving (8, 7) and (10, 4) dark.
		Assert.Equal(0, Play.Shade(8, 7));
		Play.StartNight();
		Play.Frames(60);
		Assert.True(Play.Shade(8, 5) < 0.2f);
		Assert.True(Play.Shade(8, 7) > 0.5f);
		Assert.True(Play.Shade(10, 4) > 0.5f);
		ShadowMap shadow = Level.instance.GetComponentInChildren<ShadowMap>();
		// Turning the guard to 0 and rebuilding the light by hand, with no frames run, moves the
		// lit area onto (10, 4).
		guard.Direction = 0;
		shadow.ClearLight();
		shadow.LightSightRange(guard);
		for (int i = 0; i < 20; i++) shadow.UpdateLight();
		Assert.True(Play.Shade(10, 4) < 0.1f);
		Assert.True(Play.Shade(8, 7) > 0.5f);
	}

	[Fact]
	public void MinimapDrawsTilesAndViewAndDragMovesView() {
		Play.Load("level1");
		Level.instance.SpawnGuardAt(7, 4);
		Play.Frames(1);
		// Each tile is four vertices in GL.drawn, in columns of 12 tiles ordered by x, so tile (7,
		// 4) starts at vertex 4 × (7 × 12 + 4) = 352.
		Func<int, int, Color> quad = (x, y) => GL.drawn[4 * (x * 12 + y)].color;
		Assert.Equal(1, quad(7, 4).g);
		Assert.Equal(0, quad(7, 4).r);
		Assert.Equal(175 / 255f, quad(0, 0).b, 3);
		Assert.Equal(0.92f, quad(7, 9).g, 3);
		Assert.Equal(0, quad(7, 5).g);
		Assert.Contains(GL.drawn, v => v.mode == GL.LINES && v.color.g == 0.92f);
		// Dragging on the minimap from (128, 96) to (64, 64) moves the view to (2.56, 1.92): four
		// tiles across and three up, at 0.64 units each.
		Play.Drag(new Vector2(128, 96), new Vector2(64, 64));
		Assert.Equal(2.56f, Camera.main.transform.position.x, 3);
		Assert.Equal(1.92f, Camera.main.transform.position.y, 3);
	}

	[Fact]
	public void KeysAndDragPanViewWithinLevel() {
		Play.Load("level1");
		Transform cam = Camera.main.transform;
		float x = cam.position.x;
		// Holding right for ten frames pans exactly 1 unit. A hundred frames of a or up reach the
		// level's edges, x 0 and y 12 × 0.64 = 7.68.
		Play.Key("right", 10);
		Assert.Equal(x + 1f, cam.position.x, 3);
		Play.Key("a", 100);
		Assert.Equal(0, cam.position.x);
		Play.Key("up", 100);
		Assert.Equal(12 * 0.64f, cam.position.y, 3);
		// Moving the mouse 96 pixels left moves the camera 1 unit right, from the left edge.
		Play.Drag(new Vector2(600, 400), new Vector2(504, 400));
		Assert.Equal(1, cam.position.x, 3);
	}

	[Fact]
	public void NightsEndWithLargerBudgetThenWinAndRestart() {
		string stage = Play.Stage(5, false, 1);
		// Each of the three stages has spawn timer 5, no vents and time 1. Doc's rows run top to
		// bottom, so the door is at (0, 1), the exit at (6, 1), and a valuable of worth 5 sits at
		// (4, 0).
		Play.Load("level1", Play.Doc(100, stage + "," + stage + "," + stage, "#######", "E.....X", "####5##"));
		Level level = Level.instance;
		Play.SpawnGuard(2, 1).Direction = 180;
		for (int night = 1; night <= 3; night++) {
			Play.Frames(1);
			Play.ClickGui(25, 25);
			// After each night the game returns to edit mode with a budget of 5, 10, then 15, not
			// the document's 100.
			Assert.True(Play.Until(() => level.Stage == night, 500));
			Assert.True(LevelUIManager.instance.EditMode);
			Assert.Equal(5 * night, level.Budget);
		}
		Play.Frames(1);
		Assert.True(Play.Shows("YOU WON!"));
		Play.ClickGui(512, 534);
		Assert.NotNull(Play.Find("MainMenu"));
	}

	[Fact]
	public void BuilderKeysPlaceMarkersAndSaveReloads() {
		string file = Play.LoadBuilder();
		Play.Key("right");
		Play.Key("up");
		Play.Key("w");
		Play.Key("e");
		Input.Give("left shift", true);
		Play.Key("right");
		Input.Give("left shift", false);
		Assert.Equal(6 * 0.64f, Camera.main.transform.localPosition.x, 4);
		Play.Key("x");
		Play.Key("v");
		Play.Key("right");
		Play.Key("x");
		Play.Key("left");
		Play.Key("backspace");
		// Pressing s writes the level file and logs its text, which the next assert finds in the
		// console output.
		string log = Play.Heard(() => Play.Key("s"));
		string saved = File.ReadAllText(file);
		Assert.Contains(saved, log);
		using (System.Text.Json.JsonDocument doc = System.Text.Json.JsonDocument.Parse(saved)) {
			Assert.Equal(1, doc.RootElement.GetProperty("walls").GetArrayLength());
			Assert.Equal(0, doc.RootElement.GetProperty("valuables").GetArrayLength());
			Assert.Equal(7, doc.RootElement.GetProperty("exits")[0].GetProperty("x").GetInt32());
		}
		// Loading Builder again from the same current directory makes it read the file just saved.
		Engine.Load("Builder");
		Engine.Frame();
		Assert.True(Play.Find("Tile (1, 1)").transform.GetComponentInChildren<BoxCollider2D>().gameObject.activeSelf);
		Assert.Equal(2, Engine.Objects.Count(g => g.name == "Entrance" || g.name == "Exit"));
	}
}
