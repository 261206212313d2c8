/*
 * Store list entry with name and price labels, a normal border and separator, and a highlight pair
 * that fades in and out. Clicks on its tk2dUIItem are passed on through onItemClick. setAlpha
 * fades the whole entry while keeping the highlight level.
 */
using UnityEngine;
using System;

public class StoreItem : MonoBehaviour {
	public Action<StoreItem> onItemClick;
	
	public tk2dTextMesh _nameLabel;
	public tk2dTextMesh _priceLabel;
	
	public tk2dBaseSprite _normalBorder;
	public tk2dBaseSprite _normalSeparator;
	
	public tk2dBaseSprite _highlightBorder;
	public tk2dBaseSprite _highlightSeparator;
	
	public float FadeInSpeed = 3;
	public float FadeOutSpeed = 3;
	
	private float mHighlightAlpha = 1;
	
	[HideInInspector]
	public int listIndex;
	
	[HideInInspector]
	public int itemIndex;
	
	/// <summary>
	/// Instantiates the prefab and starts with the highlight hidden; the prefab must carry a
	/// StoreItem.
	/// </summary>
	public static StoreItem createItem(GameObject prefab, string spriteId) {
		GameObject gameObj = (GameObject)GameObject.Instantiate(prefab);
		
		StoreItem item = gameObj.GetComponent<StoreItem>();
		item.setHighlightAlpha(0);
		
		return item;
	}

	// Use this for initialization
	void Start () {
		gameObject.GetComponent<tk2dUIItem>().OnClick += onClick;
	}
	
	void OnDestroy() {
		iTween.Stop(gameObject);
	}
	
	void onClick () {
		if (onItemClick != null) {
			onItemClick(this);
		}
	}

	public float getHeight() {
		// Requires a BoxCollider; a collider 2 units tall gives 2.2.
		return ((BoxCollider)GetComponent<Collider>()).size.y*1.1f;
	}
	
	public void showSelection(bool immediate = false) {
		iTween.Stop(gameObject);
		if (immediate) {
			// Unlike the tween path, sets the colors at once.
			setHighlightAlpha(1);
		} else {
			iTween.ValueTo(gameObject, iTween.Hash(
				"speed", FadeInSpeed,
				"from", _highlightBorder.color.a,
				"to", 1f,
				"onupdate", "setHighlightAlpha",
				"easetype", iTween.EaseType.easeOutSine,
				"ignoretimescale", true));
		}
	}
	
	public void hideSelection(bool immediate = false) {
		iTween.Stop(gameObject);
		if (immediate) {
			setHighlightAlpha(0);
		} else {	
			iTween.ValueTo(gameObject, iTween.Hash(
				"speed", FadeOutSpeed,
				"from", _highlightBorder.color.a,
				"to", 0f,
				"onupdate", "setHighlightAlpha",
				"easetype", iTween.EaseType.easeInSine,
				"ignoretimescale", true));
		}
	}
	
	private void setHighlightAlpha(float alpha) {
		// The separator takes the border's whole color, RGB included.
		Color color = _highlightBorder.color;
		color.a = alpha;
		_highlightBorder.color = color;
		_highlightSeparator.color = color;
		
		mHighlightAlpha = alpha;
	}
	
	public void setAlpha(float alpha) {
		Color color = _nameLabel.color;
		color.a = alpha;
		_nameLabel.color = color;
		
		color = _priceLabel.color;
		color.a = alpha;
		_priceLabel.color = color;
		
		color = _normalBorder.color;
		color.a = alpha;
		_normalBorder.color = color;
		
		color = _normalSeparator.color;
		color.a = alpha;
		_normalSeparator.color = color;
		
		// The restore keeps mHighlightAlpha as the unscaled level so later setAlpha calls scale
		// from it, not from an already faded value.
		float highlightAlpha = mHighlightAlpha;
		setHighlightAlpha(alpha*mHighlightAlpha);
		mHighlightAlpha = highlightAlpha;
	}
}
