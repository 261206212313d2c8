/*
 * Fades extra text and sprites with the selection state of a parent menu item, then makes them
 * pulse while it stays selected. A selection change tweens alpha to the selected or unselected
 * level. When that tween ends with the parent still selected, fadeOut and fadeIn start each other
 * on completion, cycling between the two pulse limits until the next change.
 */
using UnityEngine;

public class SelectableMenuItemObject : MonoBehaviour {
	public SelectableMenuItem _parent;
	
	public float _selectedAlpha;
	public float _unselectedAlpha;
	public float _fadeTime;
	
	public float _animFadeTime;
	public float _animMinAlpha;
	public float _animMaxAlpha;
	
	public tk2dTextMesh[] _textMeshes;
	public tk2dBaseSprite[] _sprites;
	
	float mAlpha = 0;
	
	void Awake() {
		_parent.OnSelectionChanged += onSelectionChanged;
		setAlpha(0);
	}
	
	public void onSelectionChanged(SelectableMenuItem item) {
		float toAlpha = item.selected ? _selectedAlpha : _unselectedAlpha;
		
		// Stopping here also ends a running pulse loop.
		iTween.Stop(gameObject);
		iTween.ValueTo(gameObject, iTween.Hash(
			"time", _fadeTime,
			"from", mAlpha,
			"to", toAlpha,
			"onupdate", "setAlpha",
			"easetype", iTween.EaseType.easeInOutSine,
			"oncomplete", "onSelectionChangedDone",
			"ignoretimescale", true));
	}
	
	void onSelectionChangedDone() {
		if (_parent.selected) {
			fadeOut();
		}
	}
	
	void fadeIn() {
		iTween.Stop(gameObject);
		iTween.ValueTo(gameObject, iTween.Hash(
			"time", _animFadeTime,
			"from", mAlpha,
			"to", _animMaxAlpha,
			"onupdate", "setAlpha",
			"easetype", iTween.EaseType.easeInOutSine,
			"oncomplete", "fadeOut",
			"ignoretimescale", true));
	}
	
	void fadeOut() {
		iTween.Stop(gameObject);
		iTween.ValueTo(gameObject, iTween.Hash(
			"time", _animFadeTime,
			"from", mAlpha,
			"to", _animMinAlpha,
			"onupdate", "setAlpha",
			"easetype", iTween.EaseType.easeInOutSine,
			"oncomplete", "fadeIn",
			"ignoretimescale", true));
	}
	
	protected void setAlpha(float alpha) {
		Color color = Color.white;
		
		// mAlpha holds the current value so every new tween starts from it; RGB is reset to white
		// on each call.
		mAlpha = color.a = alpha;
		
		if (_textMeshes != null && _textMeshes.Length > 0) {
			foreach (tk2dTextMesh mesh in _textMeshes) {
				mesh.color = color;
			}
		}

		if (_sprites != null && _sprites.Length > 0) {
			foreach (tk2dBaseSprite sprite in _sprites) {
				sprite.color = color;
			}
		}
	}
}
