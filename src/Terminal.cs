/*
 * Init seats the guard on ChairTile facing up, and camera sightings become the guard's target only
 * while the guard is seated.
 */
using UnityEngine;
public class Terminal : Structure {
	
	[SerializeField]
	private SpriteRenderer chairSprite;
	
	public Tile ChairTile;
	public TerminalGuard guard;
	
	public override void Init ()
	{
		ChairTile.guard = guard;
		guard.Origin = ChairTile;
		Vector3 guardPos = ChairTile.transform.localPosition;
		guardPos.z = guard.transform.localPosition.z;
		guard.transform.localPosition = guardPos;
		guard.Direction = 90f;
	}

	public override void Deinit ()
	{
		if (guard != null) Level.instance.RemoveGuardAt(ChairTile);
	}

	public void IntruderSpotted(SecurityCamera camera, Intruder intruder) {
		// A guard that is already chasing or returning keeps its current target.
		if (guard.Seated) {
			guard.Target = intruder;
		}
	}
}
