/*
 * Draws the title screen with immediate-mode GUI: the title is drawn twice on the same rect, black
 * then slightly smaller white, for an outlined look. The centred button parses the
 * Levels/testLevel text resource into Level.levelData before loading the "level1" scene.
 */
using UnityEngine;

public class MainMenu : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnGUI() {
		GUIStyle centered = new GUIStyle();
		centered.wordWrap = false;
		centered.alignment = TextAnchor.MiddleCenter;
		centered.fontStyle = FontStyle.Bold;

		centered.normal.textColor = Color.black;
		centered.fontSize = 56;
		Rect center = new Rect(Screen.width/2 - 150, Screen.height/2, 300, 100);

		GUI.BeginGroup(
			new Rect (0, 0, Screen.width, Screen.height)
			);
		GUI.Box(center, string.Empty);


		GUIContent c = new GUIContent("THE NIGHT SHIFT");

		Vector2 s = centered.CalcSize(c);
		GUI.Label(new Rect(Screen.width/2f - s.x/2,Screen.height/3f - s.y/2,s.x,s.y),c,centered);

		// Two points smaller keeps the white text inside the black copy.
		centered.fontSize-=2;
		centered.normal.textColor = Color.white;
		GUI.Label(new Rect(Screen.width/2f - s.x/2,Screen.height/3f - s.y/2,s.x,s.y),c,centered);


		if (GUI.Button(center,"Begin Game")) {
			// load the game
			TextAsset asset = Resources.Load<TextAsset>("Levels/" + "testLevel");
			Level.levelData = SimpleJSON.JSONNode.Parse(asset.ToString());
			Application.LoadLevel("level1");
		}
		GUI.EndGroup();
	}
}
