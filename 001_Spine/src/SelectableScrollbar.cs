/*
 * Selectable item that drives a tk2dUIScrollbar: while selected, horizontal input moves the bar
 * each frame, and activation does nothing.
 */
using UnityEngine;

public class SelectableScrollbar : SelectableMenuItem {
	public tk2dUIItem _hoverItem;
	public float BarMoveSpeed = 1;
	
	override protected void Start () {
		setValue(mSelected ? SelectedScale : UnselectedScale);
		if (_selectedGameObject != null) {
			_selectedGameObject.SetActive(mSelected);
		}
		
		// Hover comes from a separate item, and the base Start is not called.
		_hoverItem.OnHoverOver += onHover;
	}
	
	public override void activate () {
		// Do nothing
	}
	
	void Update() {
		// Ignore if not selected
		if (!mSelected) { return; }
		
		float x = InputManager.getInstance().getAxisRaw(AxisType.Move_Horizontal);
		
		tk2dUIScrollbar bar = GetComponent<tk2dUIScrollbar>();
		bar.Value += x * BarMoveSpeed * tk2dUITime.deltaTime;
	}
}
