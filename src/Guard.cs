/*
 * Runs a guard that loops through a patrol of walk and look nodes on the tile grid, turns its
 * sight sprite to face its movement or a look target, and captures intruders it can see.
 * AddWalkingNode and AddLookingNode edit the node list and rebuild one flat looping tile path
 * using A* (ExtendPath). Each Update fades the capture line and then, unless the level is paused,
 * checks sight and moves along that path. While lineAlpha is above zero after a capture, sight
 * checks, walking and turning are held until it fades over captureTime seconds.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Guard : Defence
{
	public float speed = 2.5f;
	public float captureTime = 1f;
	[SerializeField]
	protected float turnSpeed = 360f;
	[SerializeField]
	private LineRenderer line;
	public SpriteRenderer sightSprite;
	[SerializeField]
	protected SpriteRenderer alertMark;
	protected List<Tile> path;
	protected List<PatrolNode> patrolNodes;
	protected List<Tile> walkNodes;
	protected List<Tile> lookNodes;
	protected IEnumerator<Tile> path_iterator;
	protected IEnumerator<PatrolNode> patrol_iterator;
	protected float lookTime = 0.5f;
	protected float lineAlpha;
	public List<Tile> Path
	{
		get     {
			// Returns a copy, so callers cannot change the route being walked.
			return new List<Tile>(path);
		}
	}
	public List<Tile> WalkNodes
	{
		get
		{
			List<Tile> nodes = new List<Tile>();
			foreach (var node in patrolNodes)
			{
				if (node.nodeType == PatrolNode.Type.WALK)
				{
					nodes.Add(node.tile);
				}
			}
			return nodes;
		}
	}
	public List<Tile> LookNodes
	{
		get
		{
			List<Tile> nodes = new List<Tile>();
			foreach (var node in patrolNodes)
			{
				if (node.nodeType == PatrolNode.Type.LOOK)
				{
					nodes.Add(node.tile);
				}
			}
			return nodes;
		}
	}
	/// <summary>
	/// Drops any node on the old origin and puts the new origin at index 0, which RebuildRoute
	/// treats as the start and end of the loop.
	/// </summary>
	public override Tile Origin
	{
		set
		{
			patrolNodes.RemoveAll(x => x.tile == origin);
			origin = value;
			patrolNodes.Insert(0, new PatrolNode(origin));
		}
	}
	public override float Direction
	{
		set
		{
			base.Direction = value;
			var direc = Vector3.zero;
			direc.z = direction;
			sightSprite.transform.localEulerAngles = direc;
		}
	}
	protected override void Awake()
	{
		base.Awake();
		// The lists are created here, before Start adds the origin node, so the Origin setter can
		// already use patrolNodes.
		path = new List<Tile>();
		patrolNodes = new List<PatrolNode>();
	}
	void Start()
	{
		patrolNodes.Add(new PatrolNode(origin));
	}
	void Update()
	{
		Animate();
		if (Level.instance.Paused) return;
		Look();
		Move();
	}
	protected virtual void Animate()
	{
		// lineAlpha falls from 1 to 0 over captureTime seconds. The sight sprite's alpha is 0.25
		// minus a quarter of it: 0 just after a capture, and 0.25 once the line has faded.
		var cLine = Color.yellow;
		var cMark = Color.white;
		cLine.a = lineAlpha;
		cMark.a = lineAlpha;
		if (lineAlpha > 0)
		{
			lineAlpha -= Time.deltaTime / captureTime;
		}
		line.SetColors(cLine, cLine);
		alertMark.color = cMark;
		cMark.a = 0.25f - cMark.a / 4f;
		sightSprite.color = cMark;
	}
	protected virtual void Look()
	{
		// No new capture happens while the last capture line is still visible, and the loop breaks
		// after one capture, so there is at most one capture per fade.
		if (lineAlpha <= 0)
		{
			inRange.RemoveAll(i => i.IsCaptured());
			foreach (var intruder in inRange)
			{
				var pos = Vector2.zero;
				// Adds half a tile to aim at the centre of the intruder's tile rather than its
				// corner.
				pos.x = intruder.transform.position.x + Level.TILE_SIZE/2;
				pos.y = intruder.transform.position.y + Level.TILE_SIZE/2;
				if (CanSeeLocation(pos))
				{
					Capture(intruder);
					break;
				}
			}
		}
	}
	protected virtual void Capture(Intruder intruder)
	{
		var offset = new Vector3(Level.TILE_SIZE/2, Level.TILE_SIZE/2, 0.5f);
		var s = transform.position + offset;
		var e = intruder.transform.position + offset;
		// Both ends share one z, so the line is drawn flat at the guard's depth plus 0.5.
		e.z = s.z;
		line.SetPosition(0, s);
		line.SetPosition(1, e);
		line.SetColors(Color.yellow, Color.yellow);
		// Starting the fade here also pauses Look, path walking and turning until it reaches zero.
		lineAlpha = 1;
		Level.instance.IntruderCaught(this, intruder);
	}
	protected virtual void Move()
	{
		Vector3 old_position = transform.localPosition;
		// The iterator is created lazily on the first Move, and ClearPatrol nulls it, so the
		// patrol then starts again from the first node.
		if (patrol_iterator == null)
		{
			patrol_iterator = patrolNodes.GetEnumerator();
			patrol_iterator.MoveNext();
		}
		var node = patrol_iterator.Current;
		// Converts the node's grid objective into local space by multiplying by TILE_SIZE, keeping
		// the current z.
		var obj = new Vector3(node.Objective.x * Level.TILE_SIZE, node.Objective.y * Level.TILE_SIZE, transform.localPosition.z);
		if (path.Count > 0 && lineAlpha <= 0)
		{
			var distance = speed * Time.deltaTime;
			if (path_iterator == null)
			{
				path_iterator = path.GetEnumerator();
				path_iterator.MoveNext();
			}
			// Spends this frame's distance budget over as many path tiles as it covers. Example:
			// speed 2.5 and a 0.1 s frame give 0.25; a tile 0.1 away is reached exactly, leaving
			// 0.15 toward the next one.
			while (distance > 0 && transform.localPosition != obj)
			{
				var start = transform.localPosition;
				var next = path_iterator.Current;
				var end = start;
				end.x = next.x * Level.TILE_SIZE;
				end.y = next.y * Level.TILE_SIZE;
				var dist = (end - start).magnitude;
				if (dist > distance)
				{
					var dir = end - start;
					dir.Normalize();
					transform.localPosition = start + (dir * distance);
					distance = 0;
				}
				else
				{
					transform.localPosition = end;
					distance -= dist;
					if (!path_iterator.MoveNext())
					{
						// The route loops, so running past its last tile wraps back to the first.
						path_iterator.Reset();
						path_iterator.MoveNext();
					}
				}
			}
		}
		// When a walk node's tile is reached, the target becomes the next node, wrapping at the
		// end of the list.
		if (node.nodeType == PatrolNode.Type.WALK && transform.localPosition == obj)
		{
			if (!patrol_iterator.MoveNext())
			{
				patrol_iterator.Reset();
				patrol_iterator.MoveNext();
			}
			node = patrol_iterator.Current;
			obj = new Vector3(node.Objective.x * Level.TILE_SIZE, node.Objective.y * Level.TILE_SIZE, transform.localPosition.z);
		}
		// By default the guard faces the way it moved this frame, or nowhere if it stood still.
		Vector3 dir_to_obj = transform.localPosition - old_position;
		if (node.nodeType == PatrolNode.Type.LOOK && transform.localPosition == obj)
		{
			// At a look node's objective, the guard faces the tile being looked at instead.
			dir_to_obj = node.tile.transform.localPosition - transform.localPosition;
			dir_to_obj.z = 0;
		}
		if (dir_to_obj.magnitude > 0 && lineAlpha <= 0)
		{
			// Straight up or down gives ±90; any other direction uses atan2 in degrees, so (1,1)
			// gives 45.
			float new_dir = Mathf.Sign(dir_to_obj.y) * 90;
			if (dir_to_obj.x != 0)
			{
				new_dir = Mathf.Atan2(dir_to_obj.y, dir_to_obj.x) / Mathf.PI * 180;
			}
			// eulerAngles lies in 0..360 while atan2 gives -180..180, so the difference is
			// wrapped. Target -90 against current 270 gives -360, which becomes 0.
			float dif = new_dir - sightSprite.transform.localRotation.eulerAngles.z;
			if (dif > 180)
			{
				dif -= 360;
			}
			else if (dif < -180)
			{
				dif += 360;
			}
			// Snaps to the target when within one frame's turn; otherwise turns turnSpeed degrees
			// per second toward it.
			if (Mathf.Abs(dif) < turnSpeed * Time.deltaTime)
			{
				Direction = new_dir;
			}
			else
			{
				Direction = Direction + Mathf.Sign(dif) * turnSpeed * Time.deltaTime;
			}
			// Waits lookTime seconds only after the exact target angle is reached, then moves to
			// the next node and restores the 0.5 s timer.
			if (node.nodeType == PatrolNode.Type.LOOK && transform.localPosition == obj &&  Direction == new_dir)
			{
				lookTime -= Time.deltaTime;
				if (lookTime < 0)
				{
					if (!patrol_iterator.MoveNext())
					{
						patrol_iterator.Reset();
						patrol_iterator.MoveNext();
					}
					lookTime = 0.5f;
				}
			}
		}
	}
	public override void Reset()
	{
		// The path iterator restarts at the first path tile on the next Move. The patrol iterator
		// is left as it is.
		base.Reset();
		path_iterator = null;
		lookTime = 0.5f;
	}
	public void ClearPatrol()
	{
		patrolNodes.Clear();
		// Keeps one node, on the tile at the guard's current x and y.
		patrolNodes.Add(new PatrolNode(Level.instance.GetTile(x, y)));
		path.Clear();
		patrol_iterator = null;
		path_iterator = null;
	}
	/// <summary>
	/// Joins the segments from node to node into path, ending with a segment back to the first
	/// node's tile. Each look node's objective is set to the tile where its segment ends.
	/// </summary>
	public void RebuildRoute()
	{
		if (patrolNodes.Count > 0)
		{
			path.Clear();
			Tile node = patrolNodes[0].tile;
			foreach (var patrolNode in patrolNodes)
			{
				// Skips nodes on the tile already reached, including the first node itself.
				if (patrolNode.tile == node)
				{
					continue;
				}
				else if (patrolNode.nodeType == PatrolNode.Type.WALK)
				{
					path.AddRange(ExtendPath(node, patrolNode.tile));
					node = patrolNode.tile;
				}
				else if (patrolNode.nodeType == PatrolNode.Type.LOOK)
				{
					var closest = ClosestToLookAt(node, patrolNode.tile);
					path.AddRange(closest);
					if (closest.Count > 0)
					{
						node = closest[closest.Count - 1];
					}
					// If closest is empty, the current tile can already see the target, so it
					// becomes the objective.
					patrolNode.objective = node;
				}
			
			}
			path.AddRange(ExtendPath(node, patrolNodes[0].tile));
		}
	}
	public void AddWalkingNode(Tile t)
	{
		// Tiles already in the patrol are ignored, and the origin node is added first if the list
		// is empty.
		if (patrolNodes.Exists(x => x.tile == t))
		{
			return;
		}
		if (patrolNodes.Count == 0)
		{
			patrolNodes.Add(new PatrolNode(origin));
		}
		patrolNodes.Add(new PatrolNode(t));
		RebuildRoute();
	}
	public void AddLookingNode(Tile t)
	{
		if (patrolNodes.Exists(x => x.tile == t))
		{
			return;
		}
		if (patrolNodes.Count == 0)
		{
			patrolNodes.Add(new PatrolNode(origin));
		}
		patrolNodes.Add(new PatrolNode(t, PatrolNode.Type.LOOK));
		RebuildRoute();
	}
	/// <summary>
	/// Returns an empty list if start can already see view. Otherwise it runs A* to every other
	/// passable tile that can see view and keeps the shortest path, so its cost grows with the size
	/// of the level.
	/// </summary>
	protected List<Tile> ClosestToLookAt(Tile start, Tile view)
	{
		List<Tile> lookingPath = new List<Tile>();
		if (!CanSeeLocation(view, start, true))
		{
			for (int x = 0; x < Level.instance.width; x++)
			{
				for (int y = 0; y < Level.instance.height; y++)
				{
					Tile goal = Level.instance.GetTile(x, y);
					if (goal == start)
					{
						continue;
					}
					if (!goal.passable)
					{
						continue;
					}
					if (!CanSeeLocation(view, goal, true))
					{
						continue;
					}
					List<Tile> path = ExtendPath(start, goal);
					if (path != null)
					{
						if (lookingPath.Count == 0 || path.Count < lookingPath.Count)
						{
							lookingPath = path;
						}
					}
				}
			}
		}
		return lookingPath;
	}
	/// <summary>
	/// A* over 4-neighbour passable tiles, using the int from Tile subtraction as both step cost
	/// and heuristic. The open set is scanned linearly for the lowest fScore. It returns an empty
	/// list when start equals goal and null when the goal is unreachable.
	/// </summary>
	protected List<Tile> ExtendPath(Tile start, Tile goal)
	{
		if (start == goal)
		{
			return new List<Tile>();
		}
		var closedSet = new List<Tile>();
		var openSet = new List<Tile>();
		openSet.Add(start);
		var came_from = new Dictionary<Tile, Tile>();
		var gScore = new Dictionary<Tile, int>();
		var fScore = new Dictionary<Tile, int>();
		gScore[start] = 0;
		fScore[start] = start - goal;

		while (openSet.Count > 0)
		{
			Tile next = null;
			foreach (var item in openSet)
			{
				if (next == null || fScore[item] < fScore[next])
				{
					next = item;
				}
			}
			if (next == goal)
			{
				return ReconstructPath(came_from, goal);
			}
			openSet.Remove(next);
			closedSet.Add(next);
			var availablePaths = available(next);
			foreach (var tile in availablePaths)
			{
				if (closedSet.Contains(tile))
				{
					continue;
				}
				var tentative_g_score = gScore[next] + (next - tile);
				if (!openSet.Contains(tile) || tentative_g_score < gScore[tile])
				{
					came_from[tile] = next;
					gScore[tile] = tentative_g_score;
					fScore[tile] = gScore[tile] + (tile - goal);
					if (!openSet.Contains(tile))
					{
						openSet.Add(tile);
					}
				}
			}
		}
		return null;
	}
	/// <summary>
	/// Walks came_from back recursively and returns the tiles from start to goal, both included.
	/// Recursion depth equals the path length.
	/// </summary>
	protected List<Tile> ReconstructPath(Dictionary<Tile, Tile> came_from, Tile current_node)
	{
		if (came_from.ContainsKey(current_node))
		{
			var p = ReconstructPath(came_from, came_from[current_node]);
			p.Add(current_node);
			return p;
		}
		var path = new List<Tile>();
		path.Add(current_node);
		return path;
	}
	/// <summary>
	/// Bounds checks stop the edge tiles from asking for neighbours outside the grid.
	/// </summary>
	protected List<Tile> available(Tile p)
	{
		var options = new List<Tile>();
		Level level = Level.instance;
		if (p.x > 0 && level.GetTile(p.x - 1, p.y).passable)
		{
			options.Add(level.GetTile(p.x - 1, p.y));
		}
		if (p.y > 0 && level.GetTile(p.x, p.y - 1).passable)
		{
			options.Add(level.GetTile(p.x, p.y - 1));
		}
		if (p.x < level.width - 1 && level.GetTile(p.x + 1, p.y).passable)
		{
			options.Add(level.GetTile(p.x + 1, p.y));
		}
		if (p.y < level.height - 1 && level.GetTile(p.x, p.y + 1).passable)
		{
			options.Add(level.GetTile(p.x, p.y + 1));
		}
		return options;
	}

	protected class PatrolNode
	{
		public enum Type { LOOK, WALK }
		public Type nodeType;
		public Tile tile;
		public Tile objective;
		public PatrolNode(Tile tile, Type nodeType = Type.WALK)
		{
			this.tile = tile;
			this.nodeType = nodeType;
			objective = null;
		}
		public int x
		{
			get
			{
				return tile.x;
			}
		}
		public int y
		{
			get
			{
				return tile.y;
			}
		}
		public Tile Objective
		{
			get
			{
				// Uses Unity's implicit bool check, so a look node without an objective falls back
				// to its own tile.
				return (objective) ? objective : tile;
			}
		}
	}
}
