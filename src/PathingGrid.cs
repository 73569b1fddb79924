/*
 * Shows a guard's route as pooled sprites: markers on walking nodes, an arrow on each route tile
 * pointing to the next, and markers on sight nodes. ClearPath returns every sprite to the pool
 * before SetPath draws a new route.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PathingGrid : MonoBehaviour {
	[SerializeField]
	private Sprite nodeSprite;
	[SerializeField]
	private Sprite sightSprite;

	private List<SpriteRenderer> inUse;
	private Stack<SpriteRenderer> pool;

	void Awake() {
		inUse = new List<SpriteRenderer>();
		pool = new Stack<SpriteRenderer>();
	}

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Pooled renderers are re-enabled and given the new sprite; new ones are created as children
	/// of this object.
	/// </summary>
	SpriteRenderer getSprite(Sprite tex) {
		SpriteRenderer sprite;
		if (pool.Count > 0) {
			sprite = pool.Pop();
		} else {
			GameObject go = new GameObject("Path Sprite");
			go.transform.parent = transform;
			sprite = go.AddComponent<SpriteRenderer>();
		}
		sprite.enabled = true;
		sprite.sprite = tex;
		inUse.Add(sprite);
		return sprite;
	}


	public void ClearPath() {
		foreach (SpriteRenderer t in inUse) {
			t.enabled = false;
			pool.Push(t);
		}
		inUse.Clear();
	}

	public void SetPath(List<Tile> path, List<Tile> walkingNodes, List<Tile> lookingNodes) {
		if (path != null || walkingNodes != null || lookingNodes !=null) {
			ClearPath();
		}
		Tile prev = null;
		if (path.Count > 0) {
			// Starting from the last tile draws the closing arrow from the route's end back to its
			// start, treating the route as a loop.
			prev = path[path.Count-1];
		}
		foreach (Tile tile in path) {
			if (walkingNodes != null && walkingNodes.Contains(tile)) {
				SpriteRenderer x = getSprite(nodeSprite);
				x.transform.localPosition = tile.transform.localPosition;
			}
			string artPath = "Art/path_";
			// Arrow sits on the previous tile and names the step toward this one: prev (3,2) to
			// tile (2,2) loads Art/path_left at (3,2).
			if (tile.x < prev.x) {
				artPath += "left";
			} else if (tile.x > prev.x) {
				artPath += "right";
			} else if (tile.y < prev.y) {
				artPath += "down";
			} else if (tile.y > prev.y) {
				artPath += "up";
			}
			SpriteRenderer t = getSprite(Resources.Load<Sprite>(artPath));
			t.transform.localPosition = prev.transform.localPosition;
			prev = tile;
		}

		foreach (Tile tile in lookingNodes) {
			SpriteRenderer t = getSprite(sightSprite);
			t.transform.localPosition = tile.transform.localPosition;
		}
	}
}
