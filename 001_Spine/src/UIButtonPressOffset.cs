/*
 * Moves a tk2d UI item by _downOffset while pressed and puts it back on up or release, with no
 * sprite change. OnEnable subscribes and OnDisable undoes it through the same flag checks.
 */
using UnityEngine;
 
[AddComponentMenu("2D Toolkit/UI/tk2dUIButtonPressOffset")]
 public class UIButtonPressOffset : tk2dUIBaseItemControl 
 {
	//------------
	// CONSTANTS
	//------------

	//--------
	// PUBLIC
	//--------
	public Vector3 _downOffset;

	//-----------
	// PROTECTED
	//-----------
	
	
	//-----------
	// PRIVATE
	//-----------
	private Vector3 _normalPosition;

    [SerializeField]
    bool useOnReleaseInsteadOfOnUp = false;
    public bool canButtonBeHeldDown = true;
 
    public bool UseOnReleaseInsteadOfOnUp 
    {
        get { return useOnReleaseInsteadOfOnUp; }
    }

	//-----------------------------
	// UNITY / GAMELOOP FUNCTIONS
	//-----------------------------
    void Awake()
    {
        // Captured once in Awake, so pressing always offsets from this point and repeated presses
        // don't add up.
        _normalPosition = transform.localPosition;
    }

    void OnEnable() 
    {
        if (this.uiItem) {
            this.uiItem.OnDown += ButtonDown;

            // When canButtonBeHeldDown is false only OnDown is attached, and the item stays offset
            // after a press.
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

            // The flags must match their values at OnEnable, so that the same handler is removed.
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
        transform.localPosition = _normalPosition + _downOffset;
    }

	private void ButtonUp() 
	{
        transform.localPosition = _normalPosition;
	}

	/// <summary>
	/// Takes effect at the next OnEnable, when handlers are attached again.
	/// </summary>
	public void InternalSetUseOnReleaseInsteadOfOnUp(bool state)
    {
        useOnReleaseInsteadOfOnUp = state;
    }

	//--------------------------------
	// IMPLEMENTAITON HELPER FUNCTIONS
	//--------------------------------


	//-------------
	// DEBUG
	//-------------
}
