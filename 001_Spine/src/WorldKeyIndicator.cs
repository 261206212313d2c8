/*
 * Runs the countdown label that floats over an orb as its child. fixedUpdate refreshes the text
 * whenever a target is set, and show and hide tween the scale between _minScale and _maxScale.
 * OrbKey mirrors _maxScale.x on each drop to match its own facing.
 */
using UnityEngine;

public class WorldKeyIndicator : UpdatableObject
{

	/*********
	* PUBLIC
	*********/
	public tk2dTextMesh _timeLabel;
	public float _scaleInDuration = 0.5f;
	public float _scaleOutDuration = 0.25f;
	public Vector3 _minScale = new Vector3(0.0f, 0.0f, 1.0f);
	public Vector3 _maxScale = Vector3.one;


	/**********
	* PRIVATE
	**********/
	private OrbKey mTarget;
	/// <summary>
	/// Starts as hidden, matching the zero scale set in Awake.
	/// </summary>
	private bool mHiding = true;


	protected override void Awake() {
		base.Awake();

		transform.localScale = new Vector3(0.0f, 0.0f, 1.0f);
	}


	public void setTarget(OrbKey key) {
		mTarget = key;
	}

	public override bool shouldDestroy() {
		return false;
	}


	public override void fixedUpdate() {
		if (mTarget == null) {
			return;
		}

		// Rounded up and clamped at zero, as in the UI indicator.
		_timeLabel.text = Mathf.CeilToInt(Mathf.Max(0.0f, mTarget.getTimeLeftToCatch())).ToString();
	}

	public void show() {
		// show and hide return early when already in the requested state, so OrbKey's calls on
		// every step do not restart the tween.
		if (!mHiding) {
			return;
		}

		iTween.Stop(gameObject);
		iTween.ScaleTo(gameObject, iTween.Hash("scale", _maxScale, "time", _scaleInDuration, "easetype", iTween.EaseType.easeOutElastic));

		mHiding = false;
	}

	public void hide() {
		if (mHiding) {
			return;
		}
		
		iTween.Stop(gameObject);
		iTween.ScaleTo(gameObject, _minScale, _scaleOutDuration);

		mHiding = true;
	}
}
