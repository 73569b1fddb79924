/*
 * A tile holds its wall, floor and feature sprites and at most one guard, one structure and one
 * valuable. Grid coordinates come from the local position divided by TILE_SIZE. The neighbour
 * properties ask Level.instance for adjacent tiles and return null at the grid edges. An active
 * wall makes the tile impassable, and SetCollider fits the wall's collider and sprite to its wall
 * neighbours.
 */
using UnityEngine;

public class Tile : MonoBehaviour {
	public SpriteRenderer wall;
	public BoxCollider2D box;
	public SpriteRenderer floor;
	public SpriteRenderer feature;
	
	public Guard guard;
	public Structure structure;
	public Valuable valuable;

	private void Awake() {
		box = wall.GetComponent<BoxCollider2D>();
		// Walls start inactive, so each tile is passable until setWall turns its wall on.
		wall.gameObject.SetActive(false);
	}

	public void setWall(bool on = true) {
		wall.gameObject.SetActive(on);
	}

	public bool passable {
		get { return !wall.gameObject.activeInHierarchy; }
	}

	public bool Open {
		get {
			return passable && valuable == null && guard == null && structure == null;
		}
	}

	public int x {
		get {
			// Rounding absorbs float drift: a position of 3 * TILE_SIZE plus a tiny error still
			// gives 3.
			return Mathf.RoundToInt((transform.localPosition.x) / Level.TILE_SIZE);
		}
	}
	
	public int y {
		get {
			return Mathf.RoundToInt((transform.localPosition.y) / Level.TILE_SIZE);
		}
	}

	public Tile Down {
		get {
			if (y == 0) return null;
			return Level.instance.GetTile(x, y-1);
		}
	}

	public Tile Up {
		get {
			if (y == Level.instance.height-1) return null;
			return Level.instance.GetTile(x, y+1);
		}
	}

	public Tile Left {
		get {
			if (x == 0) return null;
			return Level.instance.GetTile(x-1, y);
		}
	}

	public Tile Right {
		get {
			if (x == Level.instance.width-1) return null;
			return Level.instance.GetTile(x+1, y);
		}
	}

	public Defence Defence {
		get {
			// When both a structure and a guard are set, the structure is returned.
			if (structure != null) return structure;
			if (guard != null) return guard;
			return null;
		}
		set {
			if (value == null) {
				Debug.LogError("Not sure what to do about this");
				return;
			}
			// Any value that is not a Structure is cast to Guard, which throws if it is neither
			// type.
			if (typeof(Structure).IsAssignableFrom(value.GetType())) {
				structure = (Structure)value;
			} else {
				guard = (Guard)value;
			}
		}
	}

	public void SetCollider(bool left, bool right, bool up, bool down) {
		Vector2 newSize = box.size;
		Vector2 newCenter = box.center;
		const float smallWidth = Level.TILE_SIZE/4f;
		// A wall joined only on the left spans 5/8 of the tile from the left edge, centred at
		// 5/16. A wall with no horizontal neighbours shrinks to a quarter tile, and one joined on
		// both sides keeps its size.
		const float largeWidth = Level.TILE_SIZE*5/8f;
		// Horizontal 
		
		if (left && !right) {
			newCenter.x = largeWidth/2;
			newSize.x = largeWidth;
		} else if (right && !left) {
			newCenter.x = Level.TILE_SIZE - largeWidth/2;
			newSize.x = largeWidth;
		} else if (!right && !left) {
			newSize.x = smallWidth;
		}
		// Vertical
		if (down && !up) {
			newCenter.y = largeWidth/2;
			newSize.y = largeWidth;
		} else if (up && !down) {
			newCenter.y = Level.TILE_SIZE - largeWidth/2;
			newSize.y = largeWidth;
		} else if (!up && !down) {
			newSize.y = smallWidth;
		}
		box.center = newCenter;
		box.size = newSize;
		// The four digits are the left, right, up and down flags in that order, so a wall joined
		// on the left and up loads "Art/wall1010".
		string artPath = "Art/wall" + (!left ? "0":"1") + (!right ? "0":"1") + (!up ? "0":"1") + (!down ? "0":"1");
		wall.sprite = Resources.Load<Sprite>(artPath);
	}

	public static int operator -(Tile p1, Tile p2) {
		// This gives the Manhattan distance: tiles at (1,2) and (4,0) are 3 + 2 = 5 apart.
		return Mathf.Abs(p1.x-p2.x) + Mathf.Abs(p1.y-p2.y);
	}
}
