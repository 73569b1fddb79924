/*
 * Singleton holding prefab components set in the inspector and cloning them by type. The
 * CreateEntity overloads chain so that every creation goes through GetPrefab and Instantiate, then
 * sets the parent, then the local position.
 */
using UnityEngine;

public class EntityFactory : MonoBehaviour {

	public static EntityFactory instance;

	[SerializeField]
	private MonoBehaviour[] prefabs;
	
	private void Awake () {
		instance = this;
	}

	/// <summary>
	/// Matches the exact runtime type, so a subclass prefab does not satisfy a base-type request;
	/// logs an error and returns null when nothing matches.
	/// </summary>
	public T GetPrefab<T> () where T : MonoBehaviour {

		foreach(MonoBehaviour item in prefabs) {
			if(item.GetType() == typeof(T)) {
				return (T)(item);
			}
		}

		Debug.LogError("Coouldn't find " + typeof(T) + " in prefab list");
		return null;
	}

	public int GetCost<T> () where T : Defence {
		return GetPrefab<T>().cost;
	}

	public T CreateEntity<T>() where T : MonoBehaviour {
		return (T)Instantiate(GetPrefab<T>());

	}

	public T CreateEntity<T>(Transform parent) where T : MonoBehaviour {
		T temp = CreateEntity<T>();
		temp.transform.parent = parent;
		return temp;
	}

	public T CreateEntity<T>(Transform parent, Tile t) where T : MonoBehaviour {
		return CreateEntity<T>(parent, t.transform.localPosition);
	}

	/// <summary>
	/// The parent is set before the position, so position is local to that parent.
	/// </summary>
	public T CreateEntity<T>(Transform parent, Vector3 position) where T : MonoBehaviour {
		T temp = CreateEntity<T>(parent);
		temp.transform.localPosition = position;
		return temp;
	}
}
