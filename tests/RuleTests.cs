// The rules that the jobs rest on, related cases grouped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class RuleTests {
	/// <summary>
	/// Maps a tile index to the world position of that tile's centre, with tiles 0.64 units wide,
	/// so tile (8,4) gives (5.44, 2.88).
	/// </summary>
	static Vector2 Centre(int x, int y) { return new Vector2(x * 0.64f + 0.32f, y * 0.64f + 0.32f); }

	/// <summary>
	/// Returns the point at the given distance from the start, at an angle in degrees measured
	/// counterclockwise from the positive x axis.
	/// </summary>
	static Vector2 Towards(Vector2 from, float degrees, float distance) {
		float a = degrees * Mathf.PI / 180;
		return from + new Vector2((float)Math.Cos(a), (float)Math.Sin(a)) * distance;
	}

	[Fact]
	public void SightNearRuleConeWrapRangeAndWalls() {
		Play.Load("level1");
		Guard guard = Play.SpawnGuard(8, 4);
		Vector2 o = Centre(8, 4);
		// The west neighbour is seen even though 180 degrees lies outside the cone the next
		// asserts bound between 45 and 47 degrees, but the diagonal tile at about 0.91 units is
		// not.
		Assert.True(guard.CanSeeLocation(Centre(7, 4), o));
		Assert.False(guard.CanSeeLocation(Centre(7, 3), o));
		Assert.True(guard.CanSeeLocation(Towards(o, 45, 1.2f), o));
		Assert.False(guard.CanSeeLocation(Towards(o, 47, 1.2f), o));
		// The third argument set to true lets the 47-degree point pass.
		Assert.True(guard.CanSeeLocation(Towards(o, 47, 1.2f), o, true));
		// Sight range ends between 1.95 and 2 units.
		Assert.True(guard.CanSeeLocation(Towards(o, 0, 1.95f), o));
		Assert.False(guard.CanSeeLocation(Towards(o, 0, 2f), o));
		// Facing 170, a point at -175 (which is 185) is only 15 degrees off, so the angle test
		// must wrap across the half turn.
		guard.Direction = 170;
		Assert.True(guard.CanSeeLocation(Towards(o, -175, 1.5f), o));
		guard.Direction = 90;
		// Tile (8,7) is 1.92 units away, inside range, so it is hidden by a wall; (8,6) at 1.28
		// units is seen.
		Assert.False(guard.CanSeeLocation(Centre(8, 7), o));
		Assert.True(guard.CanSeeLocation(Centre(8, 6), o));
		// Direction is kept between -180 and 180, so 270 reads back as -90.
		guard.Direction = 270;
		Assert.Equal(-90, guard.Direction);
	}

	[Fact]
	public void GuardRoutesGoAroundWallsAndLookFromTheNearestSpot() {
		Play.Load("level1");
		Guard guard = Play.SpawnGuard(7, 4);
		guard.AddWalkingNode(Play.Tile(9, 9));
		List<Tile> path = guard.Path;
		Assert.Equal(16, path.Count);
		// Successive tiles differ by at most 1, as Tile's subtraction defines it, and every one is
		// passable.
		for (int i = 1; i < path.Count; i++) Assert.True(path[i] - path[i - 1] <= 1 && path[i].passable);
		Assert.Contains(Play.Tile(7, 6), path);
		guard.ClearPatrol();
		guard.AddLookingNode(Play.Tile(9, 4));
		// The guard walks nowhere to look at (9,4), so the path is empty.
		Assert.Empty(guard.Path);
		Guard other = Play.SpawnGuard(12, 4);
		other.AddLookingNode(Play.Tile(7, 9));
		// From (12,4) the guard looks at (7,9) from (7,6), 1.92 units away and within range,
		// reached as the eighth tile of its path.
		Assert.Equal(Play.Tile(7, 6), other.Path[7]);
	}

	[Fact]
	public void GuardWalksPatrolAndStopsToLook() {
		Play.Load("level1");
		Guard guard = Play.SpawnGuard(7, 4);
		guard.AddWalkingNode(Play.Tile(11, 4));
		guard.AddLookingNode(Play.Tile(7, 9));
		// A guard counts as on a tile when its position is within 1e-4 of the tile's.
		Func<int, int, bool> on = (x, y) => (guard.transform.localPosition - Play.Tile(x, y).transform.localPosition).magnitude < 1e-4f;
		Play.StartNight();
		Assert.True(Play.Until(() => on(11, 4), 600));
		// After the walking node the guard goes to (7,6) to look at (7,9), holds there facing 90
		// (up) for ten frames, then returns to its start and begins the patrol again.
		Assert.True(Play.Until(() => on(7, 6), 600));
		Play.Frames(10);
		Assert.True(on(7, 6));
		Assert.Equal(90, guard.Direction);
		Assert.True(Play.Until(() => on(7, 4), 600));
		Assert.True(Play.Until(() => on(11, 4), 600));
	}

	[Fact]
	public void IntruderAvoidsDangerTilesAndEscapesByNearestExit() {
		// Rows are read with y counting up from the bottom row, so Tile(3,3) is a floor tile in
		// the upper corridor and Tile(3,0) one in the lower corridor.
		Play.Load("level1", Play.Doc(0, Play.Stage(1, false, 30), "#######", "#.....X", "E.###5#", "#.###.#", "X.....#"));
		Level level = Level.instance;
		Mastermind mastermind = Play.Find("Mastermind").GetComponent<Mastermind>();
		Play.StartNight();
		Intruder first = level.GetListOfIntruders()[0];
		first.transform.localPosition = Play.Tile(3, 3).transform.localPosition;
		// Catching an intruder with no guard marks its tile with danger 10.
		mastermind.IntruderCaught(first, null);
		Assert.Equal(10, mastermind.GetDanger(3, 3));
		Assert.True(Play.Until(() => level.GetListOfIntruders().Count > 0, 200));
		Intruder next = level.GetListOfIntruders()[0];
		List<Tile> walked = new List<Tile>();
		Assert.True(Play.Until(() => {
			if (next.gameObject.activeSelf) walked.Add(Play.Tile(next.x, next.y));
			return !next.gameObject.activeSelf;
		}, 600));
		Assert.All(walked, t => Assert.True(t.passable));
		Assert.DoesNotContain(Play.Tile(3, 3), walked);
		Assert.Contains(Play.Tile(3, 0), walked);
		// The next intruder takes the lower corridor around the danger tile to the valuable at
		// (5,2), then leaves by the exit at (6,3), the nearer of the two.
		Assert.Equal(Play.Tile(6, 3), walked[walked.Count - 1]);
		// An exit that can't be reached is passed over, and a level with none raises no error.
		Play.Load("level1", Play.Doc(0, Play.Stage(30, false, 5), "#########", "E..1...X#", "#########", "X########"));
		Play.StartNight();
		next = Level.instance.GetListOfIntruders()[0];
		Assert.True(Play.Until(() => next.x == 7, 300));
		Play.Load("level1", Play.Doc(0, Play.Stage(30, false, 5), "#######", "E..1..#", "#######"));
		Assert.DoesNotContain("Error", Play.Heard(() => {
			Play.StartNight();
			Assert.True(Play.Until(() => Level.instance.Lost, 300));
		}));
		// A path starts on the intruder's own tile, here a door at x 15 beside a wall.
		Play.Load("level1", Play.Doc(0, Play.Stage(30, false, 5), "#################", "###############E#", "#1.............X#", "#################"));
		Play.StartNight();
		next = Level.instance.GetListOfIntruders()[0];
		Assert.True(Play.Until(() => {
			Assert.True(Play.Tile(next.x, next.y).passable);
			return next.loot != null;
		}, 300));
	}

	[Fact]
	public void TargetsWeightedByWorthAndVentsOnlyWhenStageAllows() {
		// The entrance is at (0,1), valuables worth 1 and 9 at (12,1) and (13,1), and a vent at
		// (1,0).
		string[] rows = { "###############", "E...........19#", "#v#############" };
		Play.Load("level1", Play.Doc(0, Play.Stage(0.02f, false, 5), rows));
		HashSet<Intruder> seen = new HashSet<Intruder>();
		int nine = 0;
		Play.StartNight();
		Play.Until(() => {
			foreach (Intruder i in Level.instance.GetListOfIntruders()) {
				if (!seen.Add(i)) continue;
				if (i.target.worth == 9) nine++;
				// With vents off, every intruder is first seen at x 0, the door.
				Assert.Equal(0, i.x);
			}
			return seen.Count >= 30;
		}, 60);
		Assert.Equal(30, seen.Count);
		// A 9 to 1 weighting would give an expected 27 of 30; the bound of 20 leaves room for
		// chance.
		Assert.True(nine >= 20, nine + " of 30 went for the valuable worth 9");
		Play.Load("level1", Play.Doc(0, Play.Stage(0.02f, true, 5), rows));
		Play.StartNight();
		// With vents on, an intruder appears at the vent tile (1,0).
		Assert.True(Play.Until(() => Level.instance.GetListOfIntruders().Exists(i => i.x == 1 && i.y == 0), 60));
	}

	[Fact]
	public void OthersRetargetWhenValuableTakenAndRunWhenNoneLeft() {
		Play.Load("level1", Play.Doc(0, Play.Stage(0.1f, false, 3), "#########", "E..9...1X", "#########"));
		Level level = Level.instance;
		Valuable near = Play.Tile(3, 1).valuable, far = Play.Tile(7, 1).valuable;
		Play.StartNight();
		// A valuable is taken once its origin tile no longer holds it.
		Assert.True(Play.Until(() => near.origin.valuable == null, 300));
		List<Intruder> others = level.GetListOfIntruders().FindAll(i => i.loot == null);
		Assert.NotEmpty(others);
		Assert.All(others, i => Assert.Same(far, i.target));
		Assert.True(Play.Until(() => far.origin.valuable == null, 300));
		// With both taken, an intruder with no loot is left with no target.
		Assert.Contains(level.GetListOfIntruders(), i => i.loot == null && i.target == null);
	}

	[Fact]
	public void NightEndsOnlyWithNoIntruderLeftAndPaysForKeptValuables() {
		Play.Load("level1", Play.Doc(0, Play.Stage(5, false, 0.2f), "##########", "E......19X", "##########"));
		Level level = Level.instance;
		Play.StartNight();
		// Time reaching 0 does not end the night while intruders remain; it ends later, moving to
		// stage 1 with one valuable kept and a budget equal to its worth.
		Assert.True(Play.Until(() => level.GetTime() == 0, 20));
		Play.Frames(5);
		Assert.False(level.Paused);
		Assert.Equal(0, level.Stage);
		Assert.True(Play.Until(() => level.Paused, 300));
		Assert.Equal(1, level.Stage);
		Assert.Empty(level.GetListOfIntruders());
		Assert.Single(level.GetValuables());
		Assert.Equal(level.GetValuables()[0].worth, level.Budget);
	}

	[Fact]
	public void NothingPlacedOnWallsValuablesOrDefencesAndLosingAllValuablesLoses() {
		Play.Load("level1");
		Level level = Level.instance;
		level.SpawnGuardAt(0, 0);
		level.SpawnGuardAt(7, 9);
		level.SpawnTerminalAt(9, 4);
		level.SpawnGuardAt(9, 3);
		level.SpawnGuardAt(9, 4);
		level.SpawnTerminalAt(9, 5);
		level.SpawnTerminalAt(2, 0);
		// Of seven placement calls only two add a defence.
		Assert.Equal(2, level.GetListOfDefence().Count);
		Assert.Equal(200, level.Budget);
		Play.Load("level1", Play.Doc(0, Play.Stage(5, false, 10), "#######", "E..1..X", "#######"));
		Play.StartNight();
		// Losing the only valuable sets Lost, and one frame later the level is paused with the
		// lose message shown.
		Assert.True(Play.Until(() => Level.instance.Lost, 300));
		Play.Frames(1);
		Assert.True(Level.instance.Paused);
		Assert.True(Play.Shows("YOU LOSE!"));
	}

	[Fact]
	public void NightLightWrapsAcrossTheHalfTurn() {
		Play.Load("level1");
		// Facing -170 points west, so tile (6,4) is lit below 0.4 shade and tile (10,4) stays
		// above 0.5.
		Play.SpawnGuard(8, 4).Direction = -170;
		Play.StartNight();
		Play.Frames(60);
		Assert.True(Play.Shade(6, 4) < 0.4f);
		Assert.True(Play.Shade(10, 4) > 0.5f);
	}

	[Fact]
	public void BuilderReloadsSavedLevelAsSavedAndBackspaceEditsIt() {
		// The description holds escaped quotes, so saving must reproduce the escaping exactly.
		string saved = "{\"width\":31,\"height\":31,\"name\":\"newlevel\",\"budget\":250,\"walls\":[{\"x\":2,\"y\":2},{\"x\":3,\"y\":2}],"
			+ "\"valuables\":[{\"description\":\"Vase \\\"blue\\\"\",\"worth\":30,\"x\":5,\"y\":5}],\"entrances\":[{\"type\":\"vent\",\"x\":1,\"y\":1}],\"exits\":[{\"x\":4,\"y\":4}]}";
		string file = Play.LoadBuilder(saved);
		Play.Key("s");
		Assert.Equal(saved, File.ReadAllText(file));
		Play.Key("right");
		Play.Key("right");
		Play.Key("up");
		Play.Key("up");
		// The cursor moves reach the wall at (2,2), and backspace removes just that entry from the
		// walls.
		Play.Key("backspace");
		Play.Key("s");
		Assert.Equal(saved.Replace("{\"x\":2,\"y\":2},", ""), File.ReadAllText(file));
	}
}
