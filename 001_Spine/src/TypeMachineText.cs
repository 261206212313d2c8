/*
 * Shows a text line under the UI camera as a timed sequence. It waits FadeInDuration, reveals
 * characters at CharactersPerSecond while a looped typing sound plays, holds for ShowTime, fades
 * the colour alpha out, then destroys itself. Update steps through TextState and resets
 * mElapsedTime at each change.
 */
using UnityEngine;

public class TypeMachineText : MonoBehaviour
{
	//------------
	// CONSTANTS
	//------------
	
	//--------
	// PUBLIC
	//--------
	public float CharactersPerSecond = 100.0f;
	public float FadeInDuration = 0.25f;
	public float FadeOutDuration = 0.25f;
	public float ShowTime = 1.0f;
	
	public AudioClip _typeSound;
	public tk2dTextMesh _text;
	
	//-----------
	// PROTECTED
	//-----------
	
	
	//-----------
	// PRIVATE
	//-----------
	private TextState mTextState;
	
	private float mElapsedTime;
	private AudioSource mTypeSource;
	
	//-----------------------------
	// UNITY / GAMELOOP FUNCTIONS
	//-----------------------------
	
	private void Start()
	{
		// Start hides everything: both the colour alpha and the per-character mesh alpha go to
		// zero. The looped source is stopped at once, so it only plays while letters are drawn.
		_text.maxChars = _text.text.Length;
		_text.Commit();

		mTypeSource = AudioManager.createLoopedSource(_typeSound);
		mTypeSource.Stop();

		mElapsedTime = 0.0f;
		setAlpha( 0.0f );
		_text.setMeshAlpha( 0, 0.0f );
		attachToUICamera();
		
		mTextState = TextState.FadingIn;
	}
	
	private void OnDestroy()
	{
		// The looped source belongs to this object and is released with it.
		AudioManager.destroyLoopedSource(mTypeSource);
	}
	
	private enum TextState
	{
		FadingIn,
		DrawingLetters,
		Showing,
		FadingOut,
		Left
	}
	
	private void attachToUICamera()
	{
		tk2dCamera camera = tk2dCamera.CameraForLayer(gameObject.layer);
		
		// Places a new anchor at the upper centre of the camera for this object's layer, then
		// reparents the text to the anchor's origin.
		GameObject anchordObject = new GameObject();
		anchordObject.transform.parent = camera.transform;
		anchordObject.transform.localPosition = new Vector3(0, 0, 0.5f);
		tk2dCameraAnchor cameraAnchor = anchordObject.AddComponent<tk2dCameraAnchor>();
		cameraAnchor.AnchorPoint = tk2dBaseSprite.Anchor.UpperCenter;
		cameraAnchor.AnchorCamera = camera.GetComponent<Camera>();
		cameraAnchor.ForceUpdateTransform();

		transform.parent = anchordObject.transform;
		transform.localPosition = Vector3.zero;
		gameObject.SetActive(true);
	}

	private void setAlpha( float alpha )
	{
		Color textColor = _text.color;
		textColor.a = alpha;
		_text.color = textColor;
		_text.Commit();
	}

	//-------------
	// PUBLIC API
	//-------------
	private void Update()
	{
		mElapsedTime += tk2dUITime.deltaTime;

		switch( mTextState )
		{
		case TextState.FadingIn:
			if ( mElapsedTime >= FadeInDuration )
			{
				mElapsedTime = 0.0f;
				mTextState = TextState.DrawingLetters;
				mTypeSource.Play();
			}
			break;
		case TextState.DrawingLetters:
			updateText();
			break;

		case TextState.Showing:
			if ( mElapsedTime >= ShowTime )
			{
				mElapsedTime = 0.0f;
				mTextState = TextState.FadingOut;
			}
			break;

		case TextState.FadingOut:
			// The eased alpha runs from 1 to 0 as elapsed time goes from 0 to FadeOutDuration. The
			// clamp keeps a frame past the end from going below zero.
			setAlpha( EaseUtils.easeInOutSine(0.0f, 1.0f, 1.0f - Mathf.Clamp01( mElapsedTime/FadeOutDuration ) ) );
			if ( mElapsedTime >= FadeOutDuration )
			{
				mElapsedTime = 0.0f;
				mTextState = TextState.Left;
			}
			break;

		case TextState.Left:
			// Destroying runs OnDestroy, which releases the typing sound.
			Destroy( gameObject );
			break;

		}
	}
	
	
	//--------------------------------
	// IMPLEMENTAITON HELPER FUNCTIONS
	//--------------------------------
	private void updateText()
	{
		// All text is revealed after Length / CharactersPerSecond seconds. Example: 50 characters
		// at 100 per second take 0.5 seconds.
		if ( mElapsedTime >= _text.text.Length/CharactersPerSecond )
		{
			_text.setMeshAlpha( _text.text.Length, 1.0f );
			mElapsedTime = 0.0f;
			mTextState = TextState.Showing;
			mTypeSource.Stop();
		}
		else
		{
			// The whole part counts fully revealed characters and the fraction is passed as the
			// alpha. Example: 100 per second after 0.125 s gives 12.5, so 12 and 0.5 go to
			// setMeshAlpha.
			float totalChars = CharactersPerSecond * mElapsedTime;
			float t = totalChars - Mathf.Floor(totalChars);
			int iTotalChars = Mathf.FloorToInt(totalChars);
			_text.setMeshAlpha( iTotalChars, t );
		}
	}
	
	//-------------
	// DEBUG
	//-------------
	
}
