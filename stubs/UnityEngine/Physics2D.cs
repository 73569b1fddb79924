/*
 * A plain stand-in for the Unity engine, which can't run here: 2D box colliders, rays and
 * triggers, computed for real on axis-aligned boxes.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Collider2D : Behaviour {
		public bool isTrigger;

		internal virtual Rect WorldRect { get { Vector3 p = transform.position; return new Rect(p.x, p.y, 0, 0); } }

		/// <summary>Enabled, on an object active in the hierarchy, and not destroyed.</summary>
		internal bool Counts { get { return !destroyed && enabled && gameObject.activeInHierarchy; } }
	}

	public class BoxCollider2D : Collider2D {
		public Vector2 size = new Vector2(1, 1);
		/// <summary>Unity 4's name for the box's offset from the transform.</summary>
		public Vector2 center;

		/// <summary>The transform's world position + center ± size / 2.</summary>
		internal override Rect WorldRect {
			get {
				Vector3 p = transform.position;
				return new Rect(p.x + center.x - size.x / 2, p.y + center.y - size.y / 2, size.x, size.y);
			}
		}
	}

	public struct RaycastHit2D {
		public Collider2D collider;
		public float distance;
	}

	public static class Physics2D {
		internal static List<Collider2D> colliders = new List<Collider2D>();
		/// <summary>Pairs of a trigger and another collider that overlapped at the last step.</summary>
		internal static List<KeyValuePair<Collider2D, Collider2D>> touching = new List<KeyValuePair<Collider2D, Collider2D>>();

		/// <summary>
		/// Every counting collider that the segment from origin, along direction, for distance
		/// touches, nearest first; a ray that starts inside a box hits it at distance 0.
		/// </summary>
		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance) {
			Vector2 d = direction.normalized;
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			foreach (Collider2D c in colliders) {
				if (!c.Counts) continue;
				Rect r = c.WorldRect;
				float enter = 0, exit = distance;
				if (Slab(origin.x, d.x, r.x, r.x + r.width, ref enter, ref exit) && Slab(origin.y, d.y, r.y, r.y + r.height, ref enter, ref exit)) {
					RaycastHit2D hit = new RaycastHit2D();
					hit.collider = c;
					hit.distance = enter;
					hits.Add(hit);
				}
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}

		static bool Slab(float start, float step, float min, float max, ref float enter, ref float exit) {
			if (Math.Abs(step) < 1e-9f) return start >= min && start <= max;
			float t1 = (min - start) / step, t2 = (max - start) / step;
			enter = Math.Max(enter, Math.Min(t1, t2));
			exit = Math.Min(exit, Math.Max(t1, t2));
			return enter <= exit;
		}

		static bool Overlap(Rect a, Rect b) {
			return a.x < b.x + b.width && b.x < a.x + a.width && a.y < b.y + b.height && b.y < a.y + a.height;
		}

		/// <summary>
		/// Before Update, as Unity's physics step: enter for each trigger and other collider that
		/// begin to overlap, exit for those that stop.
		/// </summary>
		internal static void Step() {
			colliders.RemoveAll(c => c.destroyed);
			List<Collider2D> live = colliders.FindAll(c => c.Counts);
			List<KeyValuePair<Collider2D, Collider2D>> now = new List<KeyValuePair<Collider2D, Collider2D>>();
			for (int i = 0; i < live.Count; i++) {
				Collider2D a = live[i];
				if (!a.isTrigger) continue;
				Rect ra = a.WorldRect;
				for (int j = 0; j < live.Count; j++) {
					Collider2D b = live[j];
					if (b.gameObject == a.gameObject || (b.isTrigger && j < i)) continue;
					if (Overlap(ra, b.WorldRect)) now.Add(new KeyValuePair<Collider2D, Collider2D>(a, b));
				}
			}
			foreach (KeyValuePair<Collider2D, Collider2D> pair in touching.ToArray()) {
				if (!now.Contains(pair)) End(pair);
			}
			foreach (KeyValuePair<Collider2D, Collider2D> pair in now) {
				if (touching.Contains(pair)) continue;
				touching.Add(pair);
				Notify(pair.Key, pair.Value, "OnTriggerEnter2D");
				Notify(pair.Value, pair.Key, "OnTriggerEnter2D");
			}
		}

		/// <summary>Ends every touch of a deactivated or destroyed object or its children.</summary>
		internal static void Drop(GameObject g) {
			foreach (KeyValuePair<Collider2D, Collider2D> pair in touching.ToArray()) {
				if (Within(pair.Key.gameObject, g) || Within(pair.Value.gameObject, g)) End(pair);
			}
		}

		internal static void Drop(Collider2D c) {
			colliders.Remove(c);
			foreach (KeyValuePair<Collider2D, Collider2D> pair in touching.ToArray()) {
				if (pair.Key == c || pair.Value == c) End(pair);
			}
		}

		static bool Within(GameObject g, GameObject root) {
			for (Transform t = g.transform; !ReferenceEquals(t, null); t = t.parent) {
				if (t.gameObject == root) return true;
			}
			return false;
		}

		static void End(KeyValuePair<Collider2D, Collider2D> pair) {
			touching.Remove(pair);
			Notify(pair.Key, pair.Value, "OnTriggerExit2D");
			Notify(pair.Value, pair.Key, "OnTriggerExit2D");
		}

		static void Notify(Collider2D self, Collider2D other, string message) {
			foreach (Component c in self.gameObject.components.ToArray()) {
				MonoBehaviour b = c as MonoBehaviour;
				if (b != null) Engine.Send(b, message, other);
			}
		}
	}
}
