/*
 * Gives a tk2d UI item a pressed look. On down it swaps the sprite or sliced sprite to
 * _buttonDownSprite and shifts the object by _buttonDownOffset. On up or release it restores
 * _buttonUpSprite and the starting position. OnEnable attaches the handlers and OnDisable removes
 * them through the same branches.
 */
using UnityEngine;
 
[AddComponentMenu("2D Toolkit/UI/tk2dUIButtonPress")]
 public class UIButtonPress: tk2dUIBaseItemControl 
 {
	//------------
	// CONSTANTS
	//------------

	//--------
	// PUBLIC
	//--------
	public string _buttonUpSprite;
	public string _buttonDownSprite;
	
	public Vector3 _buttonDownOffset = new Vector3(0, -0.01f, 0);
	
	public bool canButtonBeHeldDown = true;

	//-----------
	// PROTECTED
	//-----------
	

	//-----------
	// PRIVATE
	//-----------
	private Vector3 _initialPosition;

	[SerializeField]
	bool useOnReleaseInsteadOfOnUp = false;
	
	
	//-----------------------------
	// UNITY / GAMELOOP FUNCTIONS
	//-----------------------------
	public bool UseOnReleaseInsteadOfOnUp 
	{
		get { return useOnReleaseInsteadOfOnUp; }
	}

	void Awake() 
	{
		// The rest position is captured once, so each press offsets from it and not from wherever
		// the button is.
		this._initialPosition = transform.localPosition;
	}
	
	void OnEnable()
	{
		if (this.uiItem) {
			this.uiItem.OnDown += ButtonDown;
			
			// When canButtonBeHeldDown is false no up handler is attached, and the pressed look
			// stays after a press.
			if (this.canButtonBeHeldDown) 
			{
				if (this.useOnReleaseInsteadOfOnUp) {
					this.uiItem.OnRelease += this.ButtonUp;
				} else {
					this.uiItem.OnUp += this.ButtonUp;
				}
			}
		}
	}

 	void OnDisable() 
 	{
		if (this.uiItem)
		{
	    	this.uiItem.OnDown -= this.ButtonDown;
			
			// Both flags must hold the values they had in OnEnable, or the handler removed is not
			// the one that was added.
			if (this.canButtonBeHeldDown) 
	    	{
				if (this.useOnReleaseInsteadOfOnUp) {
					this.uiItem.OnRelease -= this.ButtonUp;
				} else {
	    			this.uiItem.OnUp -= this.ButtonUp;
				}
			}
	   	}
	}

	//-------------
	// PUBLIC API
	//-------------
	private void ButtonDown() 
	{
		tk2dSprite sprite = GetComponent<tk2dSprite>();
		tk2dSlicedSprite slicedSprite = GetComponent<tk2dSlicedSprite>();

		// A plain sprite takes priority. With neither component, only the position changes.
		if (sprite != null)
		{
			sprite.SetSprite(this._buttonDownSprite);
		}
		else if (slicedSprite != null)
		{
			slicedSprite.SetSprite(this._buttonDownSprite);
		}
		
		transform.localPosition = this._initialPosition + this._buttonDownOffset;
	}
 
	private void ButtonUp() 
	{
		tk2dSprite sprite = GetComponent<tk2dSprite>();
		tk2dSlicedSprite slicedSprite = GetComponent<tk2dSlicedSprite>();
		
		if (sprite != null)
		{
			sprite.SetSprite(this._buttonUpSprite);
		}
		else if (slicedSprite != null)
		{
			slicedSprite.SetSprite(this._buttonUpSprite);
		}
		
		transform.localPosition = this._initialPosition;
	}

	/// <summary>
	/// Changes which event ButtonUp listens to, starting from the next OnEnable.
	/// </summary>
	public void InternalSetUseOnReleaseInsteadOfOnUp(bool state)
	{
		useOnReleaseInsteadOfOnUp = state;
	}
}
