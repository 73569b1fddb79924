/*
 * Base class for guard pieces on a grid of 0.64-unit tiles. Trigger callbacks keep inRange filled
 * with objects tagged Intruder, through virtual hooks that subclasses can extend. The
 * CanSeeLocation overloads turn tiles, intruders or points into tile-centre points and funnel into
 * one check. Very close points always count as visible. Otherwise the point must lie inside a cone
 * around Direction, within a fixed distance, with no Opaque collider in between.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class Defence : MonoBehaviour {

	public SpriteRenderer mainSprite;

	public int cost = 100;

	protected Tile origin;
	protected float direction;

	protected List<Intruder> inRange;

	/// <summary>
	/// Full width of the viewing cone in degrees; a target must lie within 46 degrees either side
	/// of Direction.
	/// </summary>
	protected float rangeAngle = 92;

	public int x {
		get {
			// Grid column from position, e.g. local x 1.92 gives 3.
			return Mathf.RoundToInt(transform.localPosition.x / Level.TILE_SIZE);
		}
	}

	public int y {
		get {
			return Mathf.RoundToInt(transform.localPosition.y / Level.TILE_SIZE);
		}
	}

	public virtual Tile Origin {
		get {
			return origin;
		}
		set {
			origin = value;
		}
	}

	/// <summary>
	/// Setting wraps the value into -180..180, so 270 is stored as -90.
	/// </summary>
	public virtual float Direction {
		get {
			return direction;
		}
		set {
			direction = value;

			while(direction > 180) direction -= 360;
			while(direction < -180) direction += 360;
		}
	}

	public virtual void Reset () {
		// Snaps back onto the Origin tile while keeping its own depth; Origin must be set first.
		Vector3 loc = Origin.transform.localPosition;
		loc.z = transform.localPosition.z;
		transform.localPosition = loc;
	}

	public virtual void Begin () {

	}

	/// <summary>
	/// Subclasses overriding Awake must call this base version so inRange exists before triggers
	/// fire.
	/// </summary>
	protected virtual void Awake () {
		inRange = new List<Intruder>();
	}

	void OnTriggerEnter2D (Collider2D other) {
		if(other.gameObject.tag == "Intruder") {
			Intruder temp = other.GetComponent<Intruder>();

			//  If the intruder is already captured we don't need to show them
			if(!temp.IsCaptured()) {
				OnIntruderEnter(temp);
			}
		}
	}

	protected virtual void OnIntruderEnter (Intruder intruder) {
		inRange.Add(intruder);
	}

	void OnTriggerExit2D (Collider2D other) {
		if(other.gameObject.tag == "Intruder") {
			OnIntruderExit(other.GetComponent<Intruder>());
		}
	}

	/// <summary>
	/// Exit removes regardless of capture state; removing an intruder that was never added leaves
	/// the list unchanged.
	/// </summary>
	protected virtual void OnIntruderExit (Intruder intruder) {
		inRange.Remove(intruder);
	}

	public bool CanSeeLocation (Intruder intruder, bool ignoreAngle = false) {
		// The half-tile offsets shift positions from a tile corner to its centre.
		return CanSeeLocation(new Vector2(intruder.transform.position.x + Level.TILE_SIZE/2, intruder.transform.position.y + Level.TILE_SIZE/2), ignoreAngle);
	}

    public bool CanSeeLocation (Tile dest, Tile origin, bool ignoreAngle = false) {

        return CanSeeLocation(new Vector2(dest.x * Level.TILE_SIZE + Level.TILE_SIZE/2, dest.y * Level.TILE_SIZE + Level.TILE_SIZE/2), new Vector2(origin.x * Level.TILE_SIZE + Level.TILE_SIZE/2, origin.y * Level.TILE_SIZE + Level.TILE_SIZE/2), ignoreAngle);
    }

    public bool CanSeeLocation (Vector2 dest, bool ignoreAngle = false) {

        return CanSeeLocation(dest, new Vector2(transform.position.x + Level.TILE_SIZE/2, transform.position.y + Level.TILE_SIZE/2), ignoreAngle);
    }

    public bool CanSeeLocation (Tile dest, bool ignoreAngle = false) {

        return CanSeeLocation(new Vector2(dest.x * Level.TILE_SIZE + Level.TILE_SIZE/2, dest.y * Level.TILE_SIZE + Level.TILE_SIZE/2), new Vector2(transform.position.x + Level.TILE_SIZE/2, transform.position.y + Level.TILE_SIZE/2), ignoreAngle);
    }

    public bool CanSeeLocation (Vector2 dest, Vector2 origin, bool ignoreAngle = false) {

		Vector2 diff = dest - origin;

		// Points closer than 0.65 count as seen before any angle or wall check, so an orthogonal
		// neighbour centre 0.64 away is always visible, while a diagonal one about 0.91 away is
		// not.
		if(diff.magnitude < 0.65f) {
			return true;
		}

        // Bearing in degrees from +x, or ±90 when diff.x is zero. E.g. diff (1, 1) gives 45, which
        // passes the cone test with Direction 0 since 45 < 46.
        float angle = Mathf.Sign(diff.y) * 90;
        if(diff.x != 0){
            angle = Mathf.Atan2(diff.y, diff.x) / Mathf.PI * 180;
        }
        angle -= Direction;

        // Re-wraps the relative angle so the cone test works across ±180, e.g. a bearing of 170
        // minus a Direction of -170 gives 340, wrapped to -20.
        if(angle < -180) {
            angle += 360;
        }
        if(angle > 180) {
            angle -= 360;
        }

        if(!ignoreAngle && Mathf.Abs(angle) >= rangeAngle / 2) return false;

        //  No point checking if we're outside of range
        if(diff.magnitude >= Level.TILE_SIZE * 3.1f) {
            return false;
        }

		// Casts only from origin to dest; the destination tile's own wall is exempt so a wall can
		// itself be seen, but any other Opaque collider on the way blocks sight.
		RaycastHit2D[] hitInfo = Physics2D.RaycastAll(origin, diff.normalized, diff.magnitude);
        Tile destTile = Level.instance.GetTile(Mathf.FloorToInt(dest.x / Level.TILE_SIZE), Mathf.FloorToInt(dest.y / Level.TILE_SIZE));

		foreach(RaycastHit2D hit in hitInfo) {
			GameObject go = hit.collider.gameObject;

			if(go.tag == "Opaque" && go != destTile.wall.gameObject) {
				return false;
			}
		}

		return true;
	}
}
