/*
 * Shows a store equipment slot sprite with a highlight that fades in and out, and can reset the
 * sprite to the one it started with.
 */
using UnityEngine;

public class StoreEquipItem : MonoBehaviour {
	
	public tk2dSprite _sprite;
	public tk2dSprite _highlight;
	
	public float FadeInSpeed = 8;
	public float FadeOutSpeed = 6;
	
	private float mHighlightAlpha = 0;
	private string mBlankSpriteId;

	// Use this for initialization
	void Awake () {
		// The sprite present at Awake counts as the blank one that setBlank restores.
		mBlankSpriteId = _sprite.GetCurrentSpriteDef().name;
	}
	
	void Start () {
	}
	
	void OnDestroy() {
		iTween.Stop(gameObject);
	}

	public void showSelection(bool immediate = false) {
		iTween.Stop(gameObject);
		if (immediate) {
			// Only stores the value; the highlight's color changes on the next setAlpha call.
			mHighlightAlpha = 1;
		} else {
			// Tween length follows speed, so a partly faded highlight finishes sooner.
			iTween.ValueTo(gameObject, iTween.Hash(
				"speed", FadeInSpeed,
				"from", _highlight.color.a,
				"to", 1f,
				"onupdate", "setHighlightAlpha",
				"easetype", iTween.EaseType.easeOutSine,
				"ignoretimescale", true));
		}
	}
	
	public void hideSelection(bool immediate = false) {
		iTween.Stop(gameObject);
		if (immediate) {
			mHighlightAlpha = 0;
		} else {	
			iTween.ValueTo(gameObject, iTween.Hash(
				"speed", FadeOutSpeed,
				"from", _highlight.color.a,
				"to", 0f,
				"onupdate", "setHighlightAlpha",
				"easetype", iTween.EaseType.easeInSine,
				"ignoretimescale", true));
		}
	}
	
	private void setHighlightAlpha(float alpha) {
		Color color = _highlight.color;
		color.a = alpha;
		_highlight.color = color;
		
		mHighlightAlpha = alpha;
	}
	
	public void setAlpha(float alpha) {
		Color color = _sprite.color;
		color.a = alpha;
		_sprite.color = color;
		
		// Draws the highlight scaled by the item alpha but keeps the unscaled value: highlight 1
		// with alpha 0.5 draws at 0.5 and stays stored as 1.
		float highlightAlpha = mHighlightAlpha;
		setHighlightAlpha(alpha*mHighlightAlpha);
		mHighlightAlpha = highlightAlpha;
	}
	
	public void setBlank() {
		_sprite.SetSprite(mBlankSpriteId);
	}
}
