/*
 * Each unpaused frame the camera drops captured intruders from its in-range list and releases its
 * focus once the focus is captured or out of sight. It then focuses on the first in-range intruder
 * whose tile centre it can see, and reports that intruder to its linked terminal on every frame.
 * It also turns its sprites toward the focus, or back to the angle recorded in Begin, at a capped
 * speed.
 */
using UnityEngine;

public class SecurityCamera : Structure {

	[SerializeField]
	public SpriteRenderer sightSprite;
	private Intruder focus;
	private Terminal terminal;
	private float originalAngle;

	/// <summary>
	/// Degrees per second, so at 60 frames per second the sight turns at most 6 degrees per frame.
	/// </summary>
	protected float turnSpeed = 360f;

	public Terminal Terminal {
		get {
			return terminal;
		}
		set {
			terminal = value;
		}
	}

	public override float Direction {
		set {
			// Both sprites get the same z rotation, which keeps the body and the sight cone
			// aligned.
			base.Direction = value;
			Vector3 angle = Vector3.zero;
			angle.z = direction;
			mainSprite.transform.localEulerAngles = angle;
			sightSprite.transform.localEulerAngles = angle;
		}
	}

	void Update () {
		if (Level.instance.Paused) return;
		inRange.RemoveAll(i => i.IsCaptured());
		if (focus != null && (!CanSeeLocation(focus, false) || focus.IsCaptured())) {
			focus = null;
		}
		if (focus == null) {
			foreach (Intruder i in inRange) {
				Vector2 point = new Vector2();
				// Half a tile is added so the sight check aims at the centre of the intruder's
				// tile.
				point.x = i.transform.position.x + Level.TILE_SIZE/2;
				point.y = i.transform.position.y + Level.TILE_SIZE/2;
				if (CanSeeLocation(point, false)) {
					if (terminal) terminal.IntruderSpotted(this, i);
					focus = i;
					break;
				}
			}
		} else if (terminal) {
			terminal.IntruderSpotted(this, focus);
		}
		// Rotate Sight towards Focus.

		float targetAngle = originalAngle;
		if (focus != null) {
			Vector3 dist = focus.transform.localPosition - transform.localPosition;
			// This fallback covers dist.x == 0, giving straight up or down, and gives 90 when
			// dist.y is also zero.
			targetAngle = Mathf.Sign(dist.y) * 90;
			if (dist.x != 0) {
				targetAngle = Mathf.Atan2(dist.y, dist.x) / Mathf.PI * 180;
			}
		}
		// The delta is wrapped into [-180, 180]: with a target of 10 and a current angle of 350,
		// -340 becomes +20, so the sight turns 20 degrees instead of 340.
		float deltaAngle = targetAngle - sightSprite.transform.localRotation.eulerAngles.z;

		// Turn fast in the other way if that's quicker.
		if (deltaAngle > 180) deltaAngle -= 360;
		else if (deltaAngle < -180) deltaAngle += 360;
		// When the remaining gap is smaller than this frame's step, the sight snaps to the target
		// so it does not overshoot and jitter.
		if (Mathf.Abs(deltaAngle) < turnSpeed * Time.deltaTime) {
			Direction = targetAngle;
		} else {
			Direction = Direction + Mathf.Sign(deltaAngle) * turnSpeed * Time.deltaTime;
		}
	}

	public override void Begin ()
	{
		base.Begin ();
		originalAngle = Direction;
	}

	public override void Init () {} // Nothing to be done, but allowed in case of future updates.
	public override void Deinit () {} // Nothing to be done, but allowed in case of future updates.

	protected override void OnIntruderEnter(Intruder intruder) {
		base.OnIntruderEnter(intruder);
	}

	protected override void OnIntruderExit(Intruder intruder) {
		base.OnIntruderExit(intruder);
	}
}
