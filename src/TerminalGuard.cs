/*
 * The guard sits at its origin until it is given a target, then chases that target and walks back.
 * Update hides the sight sprite while the guard is seated, and when the level is unpaused it
 * clears inactive targets. When the guard is not seated, it tracks, looks and moves each frame.
 * TrackTarget replaces the patrol with a single node only when the target tile changes.
 */
using UnityEngine;

public class TerminalGuard : Guard {

	protected Intruder target;
	protected Tile targetTile;

	public Intruder Target {
		get {
			return target;
		}
		set {
			target = value;
		}
	}

	// The guard is at his origin (the terminal), ignoring Z, and is not targetting any intruder.
	public bool Seated {
		get {
			Vector3 p = transform.localPosition;
			// Z is copied from Origin so that a depth difference does not stop the guard counting
			// as seated.
			p.z = Origin.transform.localPosition.z;
			return p == Origin.transform.localPosition && target == null;	
		}
	}
	
	void Update () {
		if (Seated) {
			sightSprite.color = Color.clear;
		} else  {
			Animate();	
		}
		if (Level.instance.Paused) return;
		if (target != null && !target.IsActive()) {
			target = null;
		}
		if (!Seated) {
			TrackTarget();
			Look();
			Move();
		} else {
			Direction = 90;
		}
	}

	protected override void Capture (Intruder intruder)
	{
		base.Capture (intruder);
		if (intruder == target) {
			target = null;
		}
	}

	protected void TrackTarget() {
		Tile initialTargetTile = targetTile;
		if (target == null) {
			targetTile = Origin;
		} else {
			targetTile = Level.instance.GetTile(target.x, target.y);
		}
		if (initialTargetTile != targetTile) {
			ClearPatrol();
			patrolNodes.Add(new PatrolNode(targetTile, PatrolNode.Type.WALK));
			RebuildRoute();
			// An empty route while unseated falls back to the origin, so the guard still has
			// somewhere to walk.
			if (path.Count == 0 && !Seated) {
				path.Add(origin);
			}
			Tile currentTile = Level.instance.GetTile(x, y);
			patrol_iterator = patrolNodes.GetEnumerator();
			path_iterator = path.GetEnumerator();
			// These empty-bodied loops move both iterators past any entries on the guard's current
			// tile, so movement starts toward the next tile.
			do {
			} while (path_iterator.MoveNext() && path_iterator.Current == currentTile);
			do {
			} while (patrol_iterator.MoveNext() && patrol_iterator.Current.tile == currentTile);
		}
	}
}
