/*
 * Empty component with no-op Start and Update hooks.
 */
using UnityEngine;

public class Game : MonoBehaviour {

	void Start () {
				
	}
	
	void Update () {
	
	}
}
