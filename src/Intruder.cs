/*
 * Moves one intruder across the level grid along A* paths. Paths are planned over a private copy
 * of the tiles, weighted by the danger the Mastermind reports for each tile. Init builds that copy
 * and plans a route to the target valuable. Each frame, Update walks the route at a fixed speed.
 * When the route ends with no loot in hand, Update asks the Mastermind to capture the target, then
 * plans the shortest reachable escape. After that it reports an escape. Once a guard has been
 * recorded as captor, movement stops, the sprite fades out, and the capture is reported to the
 * Mastermind.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Extensions;

public class Intruder : MonoBehaviour
{
	[SerializeField] private SpriteRenderer mainSprite;
	[SerializeField] private float speed = 6f;
	/// <summary>
	/// Pathfinding grid indexed [x, y]. Passability and danger are read once in Init, and every
	/// later path plan reuses those values.
	/// </summary>
	private PathTile[,] tiles;
	private List<PathTile> path;
	/// <summary>
	/// Current is the tile being walked toward. Null means no route is in progress, which sends
	/// Update into the capture or escape branches.
	/// </summary>
	private IEnumerator<PathTile> path_iterator;
	public Valuable target;
	public Valuable loot;
	private Mastermind mastermind;
	private Guard captor;
	/// <summary>
	/// Sprite opacity during the capture fade. It counts down from 1 to 0 over fadeTime seconds,
	/// then IntruderCaught fires.
	/// </summary>
	private float alpha = 1f;
	private float fadeTime = 1f;

	public int x {
		// Grid column from position, rounded to the nearest tile. For example, 1.28 / 0.64 gives
		// 2.
		get { return Mathf.RoundToInt (transform.localPosition.x / Level.TILE_SIZE); }
	}
	public int y {
		get { return Mathf.RoundToInt (transform.localPosition.y / Level.TILE_SIZE); }
	}

	void Start() {
	}

	void Update() {
		if (Level.instance.Paused) { return; }

		if (captor != null) {
			alpha -= Time.deltaTime / fadeTime;
			Color c = Color.white;
			c.a = alpha;
			mainSprite.color = c;

			if (alpha <= 0f) {
				mastermind.IntruderCaught (this, captor);
			}
		} else if (path_iterator != null) {
			// The frame's travel budget can carry over several tiles. With speed 6 and a 0.05 s
			// frame, s is 0.3. If the current tile is 0.1 away, the intruder snaps onto it and
			// spends the remaining 0.2 toward the next tile.
			float s = speed * Time.deltaTime;
			while (s > 0f) {
				PathTile t = path_iterator.Current;
				Vector3 p = transform.localPosition;
				Vector3 pt = p;
				pt.x = t.x * Level.TILE_SIZE; pt.y = t.y * Level.TILE_SIZE;
				float m = (pt - p).magnitude;
				if (m > s) {
					Vector3 n = (pt - p);
					n.Normalize ();
					transform.localPosition = p + (n * s);
					s = 0f;
				} else {
					transform.localPosition = pt;
					s -= m;
					// Finishing the last tile clears the iterator, so next frame Update takes one
					// of the later branches.
					if (!path_iterator.MoveNext ()) {
						path_iterator = null;
						break;
					}
				}
			}
		} else if (target != null && loot == null) {
			// Reached only when a route has finished, a target is set and nothing is carried yet.
			// An escape route is planned straight after the capture call.
			mastermind.Capture(this,target);
			path = createEscapePath();
			if (path != null) {
				path_iterator = path.GetEnumerator();
				path_iterator.MoveNext();
			}
		} else {
			mastermind.Escape(this);
		}
	}

	/// <summary>
	/// Runs A* to every exit the Mastermind lists and keeps the route with the fewest tiles, not
	/// the lowest cost. Ties keep the earlier exit, unreachable exits are skipped, and null results
	/// when no exit is reachable.
	/// </summary>
	List<PathTile> createEscapePath() {
		List<Tile> exits = mastermind.CreateExitList(this);
		List<List<PathTile>> paths = new List<List<PathTile>>();
		foreach (Tile e in exits) {
			paths.Add(CreatePath(tiles[e.x, e.y]));
		}
		List<PathTile> min_path = null;
		foreach (List<PathTile> p in paths) {
			if (p != null && (min_path == null || p.Count < min_path.Count)) {
				min_path = p;
			}
		}
		return min_path;
	}

	List<PathTile> CreatePath(PathTile goal) {
		int x = Mathf.RoundToInt(transform.localPosition.x / Level.TILE_SIZE);
		int y = Mathf.RoundToInt(transform.localPosition.y / Level.TILE_SIZE);
		PathTile start = tiles[x, y];
		List<PathTile> closedSet = new List<PathTile>();
		List<PathTile> openSet = new List<PathTile>();
		openSet.Add(start);
		Dictionary<PathTile, PathTile> came_from = new Dictionary<PathTile, PathTile>();
		Dictionary<PathTile, int> g_score = new Dictionary<PathTile, int>();
		Dictionary<PathTile, int> f_score = new Dictionary<PathTile, int>();

		g_score[start] = 0;
		// The heuristic is the Manhattan distance given by PathTile's minus operator.
		f_score[start] = start - goal;

		while(openSet.Count > 0) {
			PathTile current = null;
			foreach (PathTile p in openSet) {
				// Scans the open set linearly for the lowest f score. On equal scores the first
				// tile found wins.
				if (current == null || f_score [p] < f_score [current]) {
					current = p;
				}
			}
			if (current == goal) {
				return ReconstructPath (came_from, goal);
			}
			openSet.Remove (current);
			closedSet.Add (current);

			List<PathTile> neighbours = available (current);
			foreach (PathTile n in neighbours) {
				if (closedSet.Contains(n)) { continue; }
				// Step cost is 1 for the move, plus the neighbour's danger and cost. Dangerous
				// tiles are therefore detoured around when a safer route is cheaper overall.
				int danger = g_score [current] + (current - n) + n.danger + n.cost;
				if (!openSet.Contains(n) || danger < g_score[n]) {
					came_from [n] = current;
					g_score [n] = danger;
					f_score [n] = g_score[n] + (n - goal);
					if (!openSet.Contains (n)) {
						openSet.Add(n);
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Follows came_from links back to the start tile, which has no entry, and builds the list
	/// start-first. If the start is the goal, the result is just [goal].
	/// </summary>
	List<PathTile> ReconstructPath(Dictionary<PathTile, PathTile> came_from, PathTile current_node) {
		if (came_from.ContainsKey(current_node)) {
			List<PathTile> l = ReconstructPath(came_from, came_from[current_node]);
			l.Add(current_node);
			return l;
		} else {
			List<PathTile> r = new List<PathTile>();
			r.Add(current_node);
			return r;
		}
	}

	/// <summary>
	/// Collects the passable orthogonal neighbours, bounds-checked against both grid dimensions.
	/// </summary>
	List<PathTile> available(PathTile p) {
		List<PathTile> availables = new List<PathTile>();
		if (p.x > 0 && tiles[p.x-1,p.y].passable) {
			availables.Add(tiles[p.x-1,p.y]);
		}
		if (p.y > 0 && tiles[p.x,p.y-1].passable) {
			availables.Add(tiles[p.x,p.y-1]);
		}
		if (p.x < tiles.GetLength(0)-1 && tiles[p.x+1,p.y].passable) {
			availables.Add(tiles[p.x+1,p.y]);
		}
		if (p.y < tiles.GetLength(1)-1 && tiles[p.x,p.y+1].passable) {
			availables.Add(tiles[p.x,p.y+1]);
		}
		availables.Shuffle ();
		return availables;
	} 

	public void Init(Valuable v, Mastermind mastermind) {
		this.mastermind = mastermind;
		target = v;
		tiles = new PathTile[Level.instance.width,Level.instance.height];
		for (int i = 0; i < tiles.GetLength(0); i++) {
			for (int j = 0; j < tiles.GetLength(1); j++) {
				tiles [i, j] = new PathTile (i, j);
				tiles [i, j].passable = Level.instance.isPassable (i, j);
				tiles [i, j].danger = this.mastermind.GetDanger (i, j);
			}
		}
		PathTile goal = tiles [target.x, target.y];
		path = CreatePath (goal);
		// The returned route begins with the current tile. MoveNext makes that tile Current, so
		// the first frames centre the intruder on its own tile.
		DebugUtils.Assert (path != null);
		path_iterator = path.GetEnumerator();
		path_iterator.MoveNext();

		// Clears any earlier fade and captor so the intruder starts visible and free.
		alpha = 1f;
		mainSprite.color = Color.white;
		captor = null;
	}

	public void GiveLoot(Valuable valuable) {
		loot = valuable;
		// Parenting at zero offset makes the valuable ride along with the intruder.
		valuable.transform.parent = transform;
		valuable.transform.localPosition = Vector3.zero;
	}

	public void Run() {
		// With target cleared, a finished route leads Update to Escape rather than another
		// capture.
		target = null;
		path = createEscapePath();
		if (path != null) {
			path_iterator = path.GetEnumerator();
			path_iterator.MoveNext();
		}
	}

	public void Captured(Guard captor) {
		this.captor = captor;
	}

	public bool IsCaptured() {
		return captor != null;
	}

	public bool IsActive() {
		return !IsCaptured () && gameObject.activeInHierarchy;
	}

	//A class to handle A*
	public class PathTile {
		public bool passable;
		public int cost;
		public int danger;
		public int x;
		public int y;

		public PathTile(int i, int j) {
			x = i;
			y = j;
			passable = true;
			cost = 1;
			danger = 0;
		}

		/// <summary>
		/// Manhattan distance. For example, (1,2) - (4,0) = 3 + 2 = 5. It serves as both step
		/// length and A* heuristic.
		/// </summary>
		public static int operator-(PathTile p1, PathTile p2) {
			return (Mathf.Abs(p1.x-p2.x)+Mathf.Abs(p1.y-p2.y));
		}
	}
}
