/*
 * A plain stand-in for the Unity engine, which can't run here: keyboard and mouse input given by
 * the host, a fixed screen, and the orthographic camera.
 */
using System.Collections.Generic;

namespace UnityEngine {
	public enum KeyCode { Backspace, LeftShift }

	public static class Screen {
		public static int width { get { return 1024; } }
		public static int height { get { return 768; } }
	}

	public static class Input {
		static HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>();
		static List<KeyValuePair<string, bool>> pending = new List<KeyValuePair<string, bool>>();
		static Vector3 pendingMouse;
		internal static EventType mouseEvent = EventType.Ignore;

		/// <summary>In pixels from the bottom-left corner.</summary>
		public static Vector3 mousePosition { get; private set; }

		public static bool GetKey(string name) { return held.Contains(name); }
		public static bool GetKey(KeyCode key) { return held.Contains(Name(key)); }
		public static bool GetKeyDown(string name) { return down.Contains(name); }
		public static bool GetMouseButton(int button) { return held.Contains("mouse " + button); }
		public static bool GetMouseButtonDown(int button) { return down.Contains("mouse " + button); }
		public static bool GetMouseButtonUp(int button) { return up.Contains("mouse " + button); }

		static string Name(KeyCode key) { return key == KeyCode.LeftShift ? "left shift" : "backspace"; }

		/// <summary>
		/// Stand-in only, for the host: a key by Unity's name, or "mouse 0" and "mouse 1", goes down
		/// or up at the next frame.
		/// </summary>
		public static void Give(string name, bool pressed) {
			pending.Add(new KeyValuePair<string, bool>(name, pressed));
		}

		/// <summary>Stand-in only, for the host: the pointer moves at the next frame.</summary>
		public static void MoveMouse(float x, float y) {
			pendingMouse = new Vector3(x, y, 0);
		}

		internal static void BeginFrame() {
			down.Clear();
			up.Clear();
			mousePosition = pendingMouse;
			mouseEvent = EventType.Ignore;
			foreach (KeyValuePair<string, bool> e in pending) {
				if (e.Value && held.Add(e.Key)) down.Add(e.Key);
				if (!e.Value && held.Remove(e.Key)) up.Add(e.Key);
				if (e.Key.StartsWith("mouse") && mouseEvent == EventType.Ignore) mouseEvent = e.Value ? EventType.MouseDown : EventType.MouseUp;
			}
			pending.Clear();
		}
	}

	public class Camera : Behaviour {
		public float orthographicSize = 5f;

		/// <summary>The camera whose object is tagged "MainCamera".</summary>
		public static Camera main {
			get {
				foreach (GameObject g in Engine.objects) {
					Camera c = g.GetComponent<Camera>();
					if (c != null && g.tag == "MainCamera" && g.activeInHierarchy) return c;
				}
				return null;
			}
		}

		/// <summary>
		/// The screen's centre maps to the camera's position; Screen.height pixels span 2 ×
		/// orthographicSize units.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 p) {
			float unit = 2 * orthographicSize / Screen.height;
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * unit, c.y + (p.y - Screen.height / 2f) * unit, c.z + p.z);
		}
	}
}
