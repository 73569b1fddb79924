/*
 * Holds a loot item's origin tile, worth and description, and takes its grid coordinates from its
 * position. Text builds a two-line label, ending "Worth: 10" by default.
 */
using UnityEngine;

public class Valuable : MonoBehaviour {
	public Tile origin;
	public int worth = 10;
	public string description = string.Empty;

	public int x {
		get {
			return Mathf.RoundToInt((transform.localPosition.x) / Level.TILE_SIZE);
		}
	}
	
	public int y {
		get {
			return Mathf.RoundToInt((transform.localPosition.y) / Level.TILE_SIZE);
		}
	}
	
	public string Text {
		get {
			return description + "\nWorth: " + worth;
		}
	}

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
