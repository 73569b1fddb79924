/*
 * A plain stand-in for the Unity engine, which can't run here: objects, components, transforms,
 * Unity's null, Instantiate and Destroy, as Unity behaves.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	/// <summary>
	/// Only two of Unity's hide flags exist in this stub.
	/// </summary>
	public enum HideFlags { None, HideAndDontSave }

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	public class Object {
		[NonSerialized] string objectName = string.Empty;
		[NonSerialized] internal bool destroyed;
		[NonSerialized] public HideFlags hideFlags;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b) { return IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override string ToString() { return name; }

		/// <summary>
		/// Clones the original's whole object tree; references into that tree point at the clone's
		/// parts. The clone's Awake runs at once when it is active.
		/// </summary>
		public static Object Instantiate(Object original) {
			// Only a GameObject or a Component can be cloned in this stub; any other Object fails
			// the cast, unlike Unity, which clones any Object.
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root = CloneTree(source, null, map);
			foreach (KeyValuePair<Object, Object> pair in map) {
				if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
			}
			root.name = source.name + "(Clone)";
			Engine.AwakeTree(root);
			return map[original];
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map) {
			GameObject clone = new GameObject(source.name);
			clone.tag = source.tag;
			clone.active = source.active;
			clone.transform.SetParentRaw(parent);
			map[source] = clone;
			map[source.transform] = clone.transform;
			foreach (Component c in source.components) {
				if (c is Transform) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				clone.Attach(copy);
				map[c] = copy;
			}
			foreach (Transform child in source.transform.children) {
				CloneTree(child.gameObject, clone.transform, map);
			}
			return clone;
		}

		static void CopyFields(Object from, Object to, Dictionary<Object, Object> map) {
			for (Type t = from.GetType(); t != typeof(Object); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					// Private fields without SerializeField are copied too, and a list or other
					// reference value is shared, not duplicated; Unity copies only serialized
					// fields and gives the clone its own lists.
					if (f.IsNotSerialized) continue;
					object value = f.GetValue(from);
					Object o = value as Object;
					Object mapped;
					if (!ReferenceEquals(o, null) && map.TryGetValue(o, out mapped)) value = mapped;
					f.SetValue(to, value);
				}
			}
		}

		/// <summary>
		/// Takes effect at the end of the frame: a GameObject goes with its children, a component
		/// alone.
		/// </summary>
		public static void Destroy(Object obj) {
			if (!ReferenceEquals(obj, null)) Engine.pendingDestroy.Add(obj);
		}
	}

	public sealed class GameObject : Object {
		[NonSerialized] internal List<Component> components = new List<Component>();
		[NonSerialized] internal bool active = true;
		[NonSerialized] Transform ownTransform;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) {
			this.name = name;
			ownTransform = new Transform();
			Attach(ownTransform);
			Engine.objects.Add(this);
		}

		public Transform transform { get { return ownTransform; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy {
			get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value) {
			if (active == value) return;
			bool was = activeInHierarchy;
			active = value;
			if (value) Engine.AwakeTree(this);
			else if (was) Physics2D.Drop(this);
		}

		internal void Attach(Component c) {
			c.owner = this;
			components.Add(c);
			Collider2D collider = c as Collider2D;
			if (collider != null) Physics2D.colliders.Add(collider);
		}

		public T AddComponent<T>() where T : Component {
			T c = (T)Activator.CreateInstance(typeof(T), true);
			Attach(c);
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null && activeInHierarchy) Engine.Awake(b);
			return c;
		}

		public T GetComponent<T>() where T : class {
			foreach (Component c in components) {
				T found = c as T;
				if (found != null && !c.destroyed) return found;
			}
			return null;
		}
	}

	public class Component : Object {
		[NonSerialized] internal GameObject owner;

		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner.transform; } }
		public string tag { get { return owner.tag; } set { owner.tag = value; } }
		public override string name { get { return owner.name; } set { owner.name = value; } }
		/// <summary>Unity 4's shortcut to the object's Camera.</summary>
		public Camera camera { get { return GetComponent<Camera>(); } }

		public T GetComponent<T>() where T : class { return owner.GetComponent<T>(); }

		public T GetComponentInChildren<T>() where T : class {
			T found = GetComponent<T>();
			if (found != null) return found;
			foreach (Transform child in transform.children) {
				found = child.GetComponentInChildren<T>();
				if (found != null) return found;
			}
			return null;
		}
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		[NonSerialized] internal bool awoken, started;
	}

	/// <summary>
	/// World position is the parents' positions added up; nothing in the game rotates or scales a
	/// parent of a moving object.
	/// </summary>
	public class Transform : Component {
		[NonSerialized] Transform parentTransform;
		[NonSerialized] internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);
		Vector3 eulerAngles;

		public Vector3 localEulerAngles {
			get { return eulerAngles; }
			set {
				eulerAngles = value;
				// Only z is wrapped into 0 to 360 here, and x and y are kept as given, while Unity
				// returns all three wrapped.
				eulerAngles.z = ((value.z % 360f) + 360f) % 360f;
			}
		}
		public Quaternion localRotation { get { return new Quaternion(eulerAngles); } }

		public Vector3 position {
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}

		/// <summary>Setting the parent keeps the world position.</summary>
		public Transform parent {
			get { return parentTransform; }
			set {
				Vector3 world = position;
				SetParentRaw(value);
				position = world;
			}
		}

		internal void SetParentRaw(Transform value) {
			if (!ReferenceEquals(parentTransform, null)) parentTransform.children.Remove(this);
			parentTransform = value;
			if (!ReferenceEquals(value, null)) value.children.Add(this);
		}
	}
}
