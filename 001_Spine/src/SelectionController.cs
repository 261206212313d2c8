/*
 * Keeps one selected item among the menu items, moving the selection with directional input or
 * hover and activating the item on the MenuYes button. Start hands itself to each item in _items
 * and selects _startMenuItem, which must be set.
 */
using UnityEngine;

public class SelectionController : MonoBehaviour {
	public float MinTimeBetweenSwitches = 0.2f;
	public AudioClip _switchSound;
	public SelectableMenuItem[] _items;
	public SelectableMenuItem _startMenuItem;
	
	private SelectableMenuItem mCurrentItem;
	private float mLastItemSwitch;
	private bool mInputBlocked;
	
	void Start() {
		foreach (SelectableMenuItem item in _items) {
			item._selectionController = this;
		}
		
		mCurrentItem = _startMenuItem;
		mLastItemSwitch = 0;
		mCurrentItem.selected = true;
	}
	
	void Update() {
		if (mInputBlocked) { return; }
		
		InputManager input = InputManager.getInstance();
		
		float x = input.getAxisRaw(AxisType.Move_Horizontal);
		float y = input.getAxisRaw(AxisType.Move_Vertical);
		
		// Real time is used so switching stays rate-limited even when the time scale is zero.
		if (Time.realtimeSinceStartup - mLastItemSwitch > MinTimeBetweenSwitches) {
			if (!Utils.approximately(x, 0, 0.00001f) || !Utils.approximately(y, 0, 0.00001f)) {
				SelectableMenuItem nextItem = null;
				// Vertical input wins, and horizontal is only tried when there is no neighbour in
				// the vertical direction; for example y = 0.5, x = 0.9 with no _itemUp moves to
				// _itemRight.
				if (Mathf.Abs(y) > 0.3f) {
					if (y < 0) {
						nextItem = mCurrentItem._itemDown;
					} else {
						nextItem = mCurrentItem._itemUp;
					}
				}

				if (nextItem == null && Mathf.Abs(x) > 0.3f) {
					if (x < 0) {
						nextItem = mCurrentItem._itemLeft;
					} else {
						nextItem = mCurrentItem._itemRight;
					}
				}
				
				if (nextItem != null) {
					mLastItemSwitch = Time.realtimeSinceStartup;
					
					// The sound plays only on a real change of item.
					if (mCurrentItem != null && mCurrentItem != nextItem) {
						AudioManager.playOneShot(_switchSound, false);
					}
					
					mCurrentItem.selected = false;
					mCurrentItem = nextItem;
					mCurrentItem.selected = true;
				}
			}
		}

		if (input.getButton(ButtonType.MenuYes)) {
			mCurrentItem.activate();
		}
	}
	
	public void setSelection(SelectableMenuItem item) {
		// Deselects every other listed item, since hover can pick any of them regardless of the
		// current one.
		foreach (SelectableMenuItem current in _items) {
			if (current != item) {
				current.selected = false;
			}
		}
		
		if (mCurrentItem != null && mCurrentItem != item) {
			AudioManager.playOneShot(_switchSound, false);
		}
		
		mCurrentItem = item;
		mCurrentItem.selected = true;
	}
	
	public void setInputBlocked(bool block) {
		mInputBlocked = block;
	}
}
