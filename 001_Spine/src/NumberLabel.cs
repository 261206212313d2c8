/*
 * Shows an integer that counts toward a target value instead of jumping to it. mCurrentAmount
 * moves toward mTargetAmount at _speed units per second of tk2dUITime. The text is rebuilt from
 * prefix, divided digits and suffix only when the floored value changes.
 */
using UnityEngine;

public class NumberLabel : MonoBehaviour {
	public float _speed = 500.0f;
	public tk2dTextMesh _textLabel;
	
	private float mCurrentAmount;
	private int mTargetAmount;
	private string mPrefix = string.Empty;
	private string mSuffix = string.Empty;
	
	private void Update() {
		int currAmountInt = Mathf.FloorToInt(mCurrentAmount);
		if (mCurrentAmount > mTargetAmount) {
			// The Max and Min clamps stop overshoot. For example, at current 100, target 90, speed
			// 500 and delta 0.016, the first step goes to 92 and the next is clamped to 90.
			mCurrentAmount = Mathf.Max(mCurrentAmount - _speed * tk2dUITime.deltaTime, (float)(mTargetAmount));
		}
		else if (mCurrentAmount < mTargetAmount) {
			mCurrentAmount = Mathf.Min(mCurrentAmount + _speed * tk2dUITime.deltaTime, (float)(mTargetAmount));
		}
		if (currAmountInt != Mathf.FloorToInt(mCurrentAmount)) {
			updateLabel();
		}
	}

	private void updateLabel() {
		_textLabel.text = mPrefix + Utils.AddDividers(Mathf.FloorToInt(mCurrentAmount).ToString()) + mSuffix;
		_textLabel.Commit();
	}
	
	public void setValue(int value) {
		setValue(value, false);
	}

	/// <summary>
	/// Passing true for reset jumps straight to the value with no count animation.
	/// </summary>
	public void setValue(int value, bool reset) {
		mTargetAmount = value;
		if (reset) {
			mCurrentAmount = value;
		}
		updateLabel();
	}

	public void setPrefix(string prefix) {
		mPrefix = prefix;
		updateLabel();
	}
	
	public void setSuffix(string suffix) {
		mSuffix = suffix;
		updateLabel();
	}
}
