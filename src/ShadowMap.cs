using UnityEngine;

/// <summary>
/// Maintains a SpriteRenderer for each Level tile. Responsible for rendering shadows on top of the Level.
/// </summary>
public class ShadowMap : MonoBehaviour {

	private Level level;
	private SpriteRenderer[,] tiles;

	private float[,] lightLevels;

	private float baseLight = 0.6f; // Floor tile shade when no light reaches it. (0 is no shadow, 1 is totally black)
	private float lightSpeed = 2;

	/// <summary>
	/// Instantiates all sprite renderers for this shadow map.
	/// </summary>
	/// <param name="level">Level.</param>
	public void Init (Level level) {
		this.level = level;
		Sprite whiteSquare = Resources.Load<Sprite>("Art/whitesquare");
		tiles = new SpriteRenderer[this.level.width, this.level.height];
		lightLevels = new float[this.level.width, this.level.height];
		for (int x = 0; x < tiles.GetLength(0); x++) {
			for (int y = 0; y < tiles.GetLength(1); y++) {
				lightLevels[x, y] = 0;
				GameObject tile = new GameObject("ShadowTile ("+x+", "+y+")");
				tile.transform.parent = transform;
				tile.transform.localScale = new Vector3(16, 16, 1);
				tile.transform.localPosition = new Vector3(x*Level.TILE_SIZE, y*Level.TILE_SIZE, 0);
				SpriteRenderer renderer = tile.AddComponent<SpriteRenderer>();
				renderer.sprite = whiteSquare;
				Color color = Color.black;
				color.a = 0;
				renderer.color = color;
				tiles[x, y] = renderer;
			}
		}
	}

	/// <summary>
	/// Clears all light from the shadow map (i.e. all tiles will fade to the base shadow).
	/// </summary>
	public void ClearLight() {
		for (int x=0; x<tiles.GetLength(0); x++) {
			for (int y=0; y<tiles.GetLength(1); y++) {
				lightLevels[x, y] = 0;
			}
		}
	}

	public void LightAll() {
		for (int x=0; x<tiles.GetLength(0); x++) {
			for (int y=0; y<tiles.GetLength(1); y++) {
				lightLevels[x, y] = 1;
			}
		}
	}

	/// <summary>
	/// Goes through light levels, smoothly transitions tile renderers towards target luminance levels.
	/// </summary>
	public void UpdateLight() {
		for (int x=0; x<tiles.GetLength(0); x++) {
			for (int y=0; y<tiles.GetLength(1); y++) {
				SpriteRenderer rend = tiles[x, y];
				float targetAlpha = (baseLight - baseLight * lightLevels[x, y]); 
				float currentAlpha = rend.color.a; // Colour is black, so only the alpha component matters.
				float deltaAlpha = targetAlpha - currentAlpha;
				float maxDeltaAlpha = lightSpeed*Time.deltaTime;
				if (deltaAlpha != 0) {
					Color newColour = Color.black;
					if (Mathf.Abs(deltaAlpha) > maxDeltaAlpha) {
						if (deltaAlpha > 0) {
							newColour.a = currentAlpha + maxDeltaAlpha/3f;
						}
						else
							newColour.a = currentAlpha - maxDeltaAlpha;
					} else {
						newColour.a = targetAlpha;
					}
					rend.color = newColour;
				}
			}
		}
	}

	/// <summary>
	/// Fully lights every tile near the guard that the guard can see.
	/// </summary>
	/// <param name="g">The guard.</param>
	public void LightSightRange(Guard g) {
		int origin_x = g.x;
		int origin_y = g.y;
		int maxLengthRange = 5;
		for (int x = origin_x-maxLengthRange; x < origin_x+maxLengthRange; x++) {
			if (x < 0 || x >= tiles.GetLength(0)) continue;
			for (int y = origin_y-maxLengthRange; y < origin_y+maxLengthRange; y++) {
				if (y < 0 || y >= tiles.GetLength(1)) continue;
					Vector2 otherVect = new Vector2();
					otherVect.x = x*Level.TILE_SIZE + Level.TILE_SIZE/2;
					otherVect.y = y*Level.TILE_SIZE + Level.TILE_SIZE/2;
					if (g.CanSeeLocation (otherVect, false)) {
						lightLevels[x, y] = 1;
					}
			}
		}
	}

	/// <summary>
	/// Lights the tiles around an active light source on the shadow map. Checks all surrounding tiles within a given radius for walls that block the line of sight to said tile.
	/// </summary>
	/// <param name="pos">World position of the light source.</param>
	/// <param name="radius">Radius.</param>
	/// <param name="direction">Spread direction.</param>
	/// <param name="rangeAngle">Spread angle (in radians).</param>
	public void LightTiles(Vector3 pos, float radius, float direction, float rangeAngle = 1.6057029f) {
		int origin_x = Mathf.RoundToInt(pos.x / Level.TILE_SIZE);
		int origin_y = Mathf.RoundToInt(pos.y / Level.TILE_SIZE);
		int maxLengthRange = Mathf.CeilToInt(radius);
		for (int x = origin_x-maxLengthRange; x < origin_x+maxLengthRange; x++) {
			if (x < 0 || x >= tiles.GetLength(0)) continue;
			for (int y = origin_y-maxLengthRange; y < origin_y+maxLengthRange; y++) {
				if (y < 0 || y >= tiles.GetLength(1)) continue;

				Vector2 selfVect = new Vector2();
				selfVect.x = pos.x + Level.TILE_SIZE/2;
				selfVect.y = pos.y + Level.TILE_SIZE/2;

				Vector2 otherVect = new Vector2();
				otherVect.x = x*Level.TILE_SIZE + Level.TILE_SIZE/2;
				otherVect.y = y*Level.TILE_SIZE + Level.TILE_SIZE/2;

				Vector2 dist = otherVect - selfVect;

				float theta = Mathf.Sign(dist.y) * Mathf.PI/2;
				if (dist.x != 0) theta = Mathf.Atan2(dist.y, dist.x);
				theta -= (direction/180f * Mathf.PI);
				if (theta < -Mathf.PI) theta += Mathf.PI*2;
				else if (theta > Mathf.PI) theta -= Mathf.PI*2;

				bool clearLine = false;
				// Quick angle check first.
				if (Mathf.Abs(theta) < rangeAngle/2) {
					clearLine = true;
					RaycastHit2D[] hits = Physics2D.RaycastAll(selfVect, dist.normalized, dist.magnitude);
					foreach (RaycastHit2D hit in hits) {
						if (hit.collider.gameObject.tag == "Opaque" && hit.collider.gameObject != level.GetTile(x, y).wall.gameObject) {
							clearLine = false;
							break;
						}
					}
				}
				if (clearLine || dist.magnitude <= Level.TILE_SIZE + 0.01f) {
					float tileDistX = Mathf.Abs(x - pos.x/Level.TILE_SIZE);
					float tileDistY = Mathf.Abs(y - pos.y/Level.TILE_SIZE);
					float tileDistEul = Mathf.Sqrt(Mathf.Pow(tileDistX, 2) + Mathf.Pow(tileDistY, 2));
					if (tileDistEul < radius) {
						lightLevels[x,y] = Mathf.Clamp(lightLevels[x, y] + 1-(tileDistEul/radius), 0, 1);
					}
				}
			}
		}
	}
}
