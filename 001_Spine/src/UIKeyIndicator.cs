/*
 * Shows a screen-edge arrow with a countdown badge that points toward an orb. The orb creates it,
 * calls setTarget, and toggles show and hide as its renderer leaves or enters view. updatePosition
 * projects the orb into the game camera's viewport, takes the angle from the screen centre, pushes
 * that direction onto the viewport border and converts it to world space with the UI camera. Both
 * parts start at zero scale and grow or shrink with iTween scale tweens.
 */
using UnityEngine;

public class UIKeyIndicator : UpdatableObject
{

	/*********
	* PUBLIC
	*********/
	public GameObject _arrow;
	public GameObject _badge;
	public tk2dTextMesh _timeLabel;


	/**********
	* PRIVATE
	**********/
	private OrbKey mTarget;
	private float mBadgeDistance;
	private bool mHiding = true;


	protected override void Awake() {
		base.Awake();

		mTarget = null;

		// Half the authored distance between arrow and badge, used as the badge's inward offset.
		mBadgeDistance = (_badge.transform.localPosition - _arrow.transform.localPosition).magnitude * 0.5f;
		
		_arrow.transform.localScale = new Vector3(0.0f, 0.0f, 1.0f);
		_badge.transform.localScale = new Vector3(0.0f, 0.0f, 1.0f);
	}


	public void setTarget(OrbKey key) {
		mTarget = key;
		updatePosition();
	}

	public override bool shouldDestroy() {
		return false;
	}


	public override void fixedUpdate() {
		if (mTarget == null) {
			return;
		}

		updatePosition();
	}

	private void updatePosition() {
		GameController gameController = GameController.getInstance();
		// Positioning is skipped while hidden or without a GameController.
		if (mHiding || gameController == null) {
			return;
		}

		Vector3 viewportPos = gameController._gameCamera.WorldToViewportPoint(mTarget.transform.position);

		float rot = Mathf.Atan2(viewportPos.y - 0.5f, viewportPos.x - 0.5f);
		Vector3 newLocalPos = new Vector3(Mathf.Cos(rot), Mathf.Sin(rot), 0.0f);

		// Dividing by the larger component puts the direction on a square edge, and 0.495 keeps it
		// just inside; at 30°, (0.866, 0.5) becomes (1, 0.577), which maps to viewport (0.995,
		// 0.786).
		float length = Mathf.Max(Mathf.Abs(newLocalPos.x), Mathf.Abs(newLocalPos.y));
		newLocalPos.x = Mathf.Abs(newLocalPos.x / length) * Mathf.Sign(newLocalPos.x) * 0.495f + 0.5f;
		newLocalPos.y = Mathf.Abs(newLocalPos.y / length) * Mathf.Sign(newLocalPos.y) * 0.495f + 0.5f;

		newLocalPos = gameController._UICamera.ViewportToWorldPoint(newLocalPos);
		newLocalPos.z = _arrow.transform.position.z;

		_arrow.transform.eulerAngles = new Vector3(0.0f, 0.0f, rot * Mathf.Rad2Deg);
		_arrow.transform.position = newLocalPos;

		// Rotating by π points back toward the centre, so the badge sits inward of the arrow.
		rot -= Mathf.PI;
		_badge.transform.position = newLocalPos + new Vector3(Mathf.Cos(rot), Mathf.Sin(rot), 0.0f) * mBadgeDistance;

		// The remaining time is clamped at zero and rounded up, so 2.1 shows "3".
		_timeLabel.text = Mathf.CeilToInt(Mathf.Max(0.0f, mTarget.getTimeLeftToCatch())).ToString();
	}

	public void show() {
		// Without a target, show falls back to hide. Because of the state guards, calling show or
		// hide every step does not restart the tweens.
		if (mTarget == null) {
			hide();
			return;
		}

		if (!mHiding) {
			return;
		}

		iTween.Stop(_arrow);
		iTween.Stop(_badge);
		iTween.ScaleTo(_arrow, iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", iTween.EaseType.easeOutElastic));
		iTween.ScaleTo(_badge, iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", iTween.EaseType.easeOutElastic));
		updatePosition();

		mHiding = false;
	}

	public void hide() {
		if (mHiding) {
			return;
		}
		
		iTween.Stop(_arrow);
		iTween.Stop(_badge);
		iTween.ScaleTo(_arrow, new Vector3(0.0f, 0.0f, 1.0f), 0.25f);
		iTween.ScaleTo(_badge, new Vector3(0.0f, 0.0f, 1.0f), 0.25f);

		mHiding = true;
	}
}
