/*
 * Draws the minimap as a GL overlay after the camera renders: one translucent quad per tile in a
 * square of SizeOnScreen pixels at the bottom-left of the screen, then a white border and a yellow
 * rectangle for the camera's visible area. Colour priority per tile is intruder, then defence,
 * then valuable, then impassable. LevelUIManager uses the same SizeOnScreen to detect minimap
 * presses.
 */
using UnityEngine;

public class Minimap : MonoBehaviour {
	// Made once and kept, since a HideAndDontSave material is never freed by the engine.
	static Material lineMaterial;

	public static float SizeOnScreen {
		// A quarter of the larger screen side: 1920x1080 gives 480 pixels.
		get { return Mathf.Max(Screen.width,Screen.height)/4f; }
	}

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnPostRender() {
		GL.PushMatrix();

		if (!lineMaterial) {
			lineMaterial = new Material( "Shader \"Lines/Colored Blended\" {SubShader { Pass {     Blend SrcAlpha OneMinusSrcAlpha     ZWrite Off Cull Off Fog { Mode Off }     BindChannels {      Bind \"vertex\", vertex Bind \"color\", color }} } }" );
			lineMaterial.hideFlags = HideFlags.HideAndDontSave;
			lineMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
		}
		lineMaterial.SetPass(0);

		// draw the ui border thing
		Vector3 maptopleft = Vector3.zero;
		maptopleft.y += SizeOnScreen;
		maptopleft = camera.ScreenToWorldPoint(maptopleft);
		Vector3 botleft = camera.ScreenToWorldPoint(Vector3.zero);
		botleft.z = 0;
		// World-space height of the minimap square, found by projecting its pixel corners through
		// the camera.
		float size = (maptopleft.y - botleft.y);

		Vector3 topright = new Vector3(Screen.width, Screen.height,0);
		topright = camera.ScreenToWorldPoint(topright);

		// set up matrix to be relative to the botleft
		GL.MultMatrix(Matrix4x4.TRS(botleft,transform.localRotation,transform.localScale));

		// scale is size
		float scale = size / (Mathf.Max(Level.instance.width,Level.instance.height)*Level.TILE_SIZE);

		GL.Begin(GL.QUADS);
		for (int i = 0; i < Level.instance.width; i++) {
			for (int j = 0; j < Level.instance.height; j++) {
				Color c = new Color(0,0,0,.5f);
				Tile tile = Level.instance.GetTile(i,j);

				Defence occupant = null;
				// Every tile scans all defences and intruders, so the cost is tiles times
				// (defences plus intruders) per frame.
				foreach (Defence d in Level.instance.GetListOfDefence()) {
					if (d.x == tile.x && d.y == tile.y) {
						occupant = d;
						break;
					}
				}
				Intruder intruder = null;
				foreach (Intruder d in Level.instance.GetListOfIntruders()) {
					if (d.x == tile.x && d.y == tile.y) {
						intruder = d;
						break;
					}
				}
				if (intruder != null) {
					c = Color.red;
				} else if (occupant != null) {
					c = Color.green;
				} else if (tile.valuable != null) {
					c = Color.yellow;
				} else if (!tile.passable) {
					c = new Color(111/255f, 43/255f, 175/255f);
				}

				c.a = .5f;

				// find the points
				Vector2 tl = new Vector2(i*Level.TILE_SIZE*scale,j*Level.TILE_SIZE*scale);
				Vector2 br = new Vector2((i+1)*Level.TILE_SIZE*scale,(j+1)*Level.TILE_SIZE*scale);

				GL.Color(c);
				GL.Vertex3(tl.x, tl.y, 0);
				GL.Vertex3(br.x, tl.y, 0);
				GL.Vertex3(br.x, br.y, 0);
				GL.Vertex3(tl.x, br.y, 0);
			}
		}
		GL.End();

		GL.Begin(GL.LINES);
		GL.Color(Color.white);

		GL.Vertex3(0,0,0);
		GL.Vertex3(size,0,0);
		GL.Vertex3(size,0,0);
		GL.Vertex3(size,size,0);
		GL.Vertex3(size,size,0);
		GL.Vertex3(0,size,0);
		GL.Vertex3(0,size,0);
		GL.Vertex3(0,0,0);

		// Projects the view corners into minimap space and clamps them to the square so the yellow
		// outline never leaves the border.
		botleft *= scale;
		botleft.x = Mathf.Max(0,botleft.x);
		botleft.y = Mathf.Max(0,botleft.y);
		topright *= scale;
		topright.x = Mathf.Min(size,topright.x);
		topright.y = Mathf.Min(size,topright.y);

		GL.Color(Color.yellow);
		GL.Vertex3(botleft.x, botleft.y, 0);
		GL.Vertex3(topright.x, botleft.y, 0);
		GL.Vertex3(topright.x, botleft.y, 0);
		GL.Vertex3(topright.x, topright.y, 0);
		GL.Vertex3(topright.x, topright.y, 0);
		GL.Vertex3(botleft.x, topright.y, 0);
		GL.Vertex3(botleft.x, topright.y, 0);
		GL.Vertex3(botleft.x, botleft.y, 0);


		GL.End();

		GL.PopMatrix();
	}
}
