/*
 * Scales and recolors a menu item as it gains or loses selection, and links it to neighbouring
 * items for directional navigation. Setting selected starts an iTween value tween from the current
 * x scale to the target scale. Each tween step calls setValue, which sets the scale and blends the
 * colors of the listed text meshes and sprites by where the scale lies between the two limits. The
 * new state also reaches OnSelectionChanged listeners and an optional indicator object, and
 * hovering hands the item to its SelectionController.
 */
using UnityEngine;
using System;

public class SelectableMenuItem : MonoBehaviour {
	/// <summary>
	/// Raised on each real change of selected, after the tween has been started.
	/// </summary>
	public Action<SelectableMenuItem> OnSelectionChanged;
	
	public SelectableMenuItem _itemUp;
	public SelectableMenuItem _itemDown;
	public SelectableMenuItem _itemLeft;
	public SelectableMenuItem _itemRight;
	
	public float SelectedScale = 1;
	public float UnselectedScale = 0.7f;
	public bool ScaleItem = true;
	public float SelectTime = 0.125f;
	public GameObject _selectedGameObject;
	
	public Color SelectedColor = new Color(220, 25, 0);
	public Color UnselectedColor = Color.white;
	public tk2dTextMesh[] _textMeshes;
	public tk2dBaseSprite[] _sprites;
	
	public bool _startSelected = false;
	
	[HideInInspector]
	public SelectionController _selectionController;
	
	protected bool mSelected = false;
	protected float mInsideAlpha = 1;
	protected float mOutsideAlpha = 1;
	
	public bool selected {
		get { return mSelected; }
		set { 
			// Assigning the current value does nothing, so no tween restarts and no event fires.
			if (mSelected == value) {
				return;
			}
			
			mSelected = value;
			changeSelection();
		}
	}
	
	void Awake() {
		mSelected = _startSelected;
	}
	
	virtual protected void Start () {
		// Applies the starting state at once, without a tween.
		setValue(mSelected ? SelectedScale : UnselectedScale);
		if (_selectedGameObject != null) {
			_selectedGameObject.SetActive(mSelected);
		}
		
		gameObject.GetComponent<tk2dUIItem>().OnHoverOver += onHover;
	}
	
	// On Hover Over
	virtual protected void onHover() {
		if (_selectionController != null) {
			 _selectionController.setSelection(this);
		}
	}
	
	void OnDestroy() {
		iTween.Stop(gameObject);
	}

	// Called every time the selection value changes (uses iTween to animate)
	virtual protected void changeSelection() {
		float toScale = mSelected ? SelectedScale : UnselectedScale;
		
		// Stopping first keeps an earlier tween from fighting the new one; ignoretimescale keeps
		// it running while the time scale is zero.
		iTween.Stop(gameObject);
		iTween.ValueTo(gameObject, iTween.Hash(
			"time", SelectTime,
			"from", transform.localScale.x,
			"to", toScale,
			"onupdate", "setValue",
			"easetype", iTween.EaseType.easeInOutSine,
			"ignoretimescale", true));
		
		// Set selected gameobject active
		if (_selectedGameObject != null) {
			_selectedGameObject.SetActive(mSelected);
		}
		
		if (OnSelectionChanged != null) {
			OnSelectionChanged(this);
		}
	}
	
	// Called as the iTween anim updates
	protected void setValue(float value) {
		// Set scale
		setScale(value);
		
		// Blend colors
		float v = (value-UnselectedScale) / (SelectedScale-UnselectedScale);
		Color color = v*SelectedColor + (1-v)*UnselectedColor;
		// Keeps any alpha set through setAlpha in force while the tween runs.
		color.a *= mOutsideAlpha;
		
		mInsideAlpha = v;
		
		// Set color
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
	
	virtual protected void setScale(float value) {
		if (ScaleItem) {
			transform.localScale = new Vector3(value, value, 1);
		}
	}
	
	virtual public void activate() {
		tk2dUIItem uiItem = GetComponent<tk2dUIItem>();
		uiItem.SimulateClick();
	}
	
	/// <summary>
	/// Stores the outer alpha for later tween steps and multiplies it by the selection blend, so at
	/// v = 0 the items get alpha 0 whatever is passed in.
	/// </summary>
	public void setAlpha(float alpha) {
		mOutsideAlpha = alpha;
		
		alpha = mInsideAlpha * alpha;
		
		// Set color
		if (_textMeshes != null && _textMeshes.Length > 0) {
			foreach (tk2dTextMesh mesh in _textMeshes) {
				Color color = mesh.color;
				color.a = alpha;
				mesh.color = color;
			}
		}
		
		if (_sprites != null && _sprites.Length > 0) {
			foreach (tk2dBaseSprite sprite in _sprites) {
				Color color = sprite.color;
				color.a = alpha;
				sprite.color = color;
			}
		}		
	}
}
