/*
 * Fades a tab overlay's alpha up to its starting value or down to zero with iTween. The fades run
 * on unscaled time, so they still run while the time scale is zero.
 */
using UnityEngine;

public class StoreTabButton : MonoBehaviour 
{
	//------------
	// CONSTANTS
	//------------

	//--------
	// PUBLIC
	//--------
	public ColorMesh _overlay;

	public GameObject _content;
	
	public float FadeInSpeed;
	
	public float FadeOutSpeed;
	
	//-----------
	// PROTECTED
	//-----------
	
	
	//-----------
	// PRIVATE
	//-----------
	private float mMaxAlpha;
	
	
	
	
	//-----------------------------
	// UNITY / GAMELOOP FUNCTIONS
	//-----------------------------
	
	private void Start()
	{
		// The alpha set in the scene is the ceiling that showOverlay fades back to.
		mMaxAlpha = _overlay._color.a;
	}
	
	private void OnDestroy()
	{
		iTween.Stop(gameObject);
	}
	
	//-------------
	// PUBLIC API
	//-------------
	
	public void showOverlay()
	{	
		// Stopping first keeps a new fade from running alongside an older one. Starting from the
		// current alpha lets a reversed fade continue from where it is.
		iTween.Stop(gameObject);
		iTween.ValueTo( gameObject, iTween.Hash( "speed", FadeInSpeed, 
												"from", _overlay._color.a,
												"to", mMaxAlpha,
												"onupdate", "setAlpha",
												"easetype", iTween.EaseType.easeOutSine,
												"ignoretimescale", true
		));
	}
	
	public void hideOverlay()
	{
		iTween.Stop( gameObject );
		iTween.ValueTo( gameObject, iTween.Hash( "speed", FadeOutSpeed,
												"from", _overlay._color.a, 
												"to", 0.0f, 
												"onupdate", "setAlpha", 
							   					"easetype", iTween.EaseType.easeInSine,
												"ignoretimescale", true
		));		
	}
	
	//--------------------------------
	// IMPLEMENTAITON HELPER FUNCTIONS
	//--------------------------------
	private void setAlpha(float alpha) {
		// iTween calls this by the name given in onupdate, so renaming it stops the fades from
		// showing.
		_overlay.setAlpha(alpha);
	}
	
	//-------------
	// DEBUG
	//-------------
	
}
