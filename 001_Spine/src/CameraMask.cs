/*
 * Full-screen tinted sprite on the UI camera that fades between two pulse colors while pulsing and
 * returns to its starting color when stopped. startPulsing and stopPulsing set the mode and pick a
 * target. fixedUpdate moves the color toward that target each tick. onColorReached chooses the
 * next target each time the current one is reached.
 */
using UnityEngine;

public class CameraMask : UpdatableObject
{
	public float ColorSpeed = 1f;
	public Color MaxPulseColor = new Color(1, 0, 0, 0.5f);
	public Color MinPulseColor = new Color(1, 0, 0, 0.2f);
	public int MaxLifeForPulse = 20;
	
	public AudioClip _pulsingLoopSound;
	
	/// <summary>
	/// Set in Start and cleared in OnDestroy, so currentInstance returns null before the first
	/// Start and after destruction.
	/// </summary>
	private static CameraMask mInstance = null;
	
	public static CameraMask currentInstance()
	{
		return mInstance;
	}
	
	tk2dCamera mCamera;
	tk2dSprite mSprite;
	Color mInitialColor, mTargetColor;
	bool mPulsing;
	bool mDone;
	
	// Use this for initialization
	protected override void Start ()
	{
		mInstance = this;
		base.Start();
		
		mPulsing = false;
		mDone = true;
		mCamera = GameController.getInstance()._UICamera.GetComponent<tk2dCamera>();
		mSprite = GetComponent<tk2dSprite>();
		
		adjustSize();
		
		mInitialColor = mSprite.color;
	}
	
	protected override void OnDestroy()
	{
		mInstance = null;
		base.OnDestroy();
	}
	
	void adjustSize()
	{
		Rect extents = mCamera.ScreenExtents;
		Vector2 size = mSprite.GetBounds().size;
		transform.localScale = new Vector3(extents.width / size.x, extents.height / size.y, 1f);
	}
	
	public override void fixedUpdate ()
	{
		adjustSize();
		
		if (!mInitialized || mDone) {
			return;
		}
		
		mSprite.color = Utils.advanceColor(mSprite.color, mTargetColor, Time.deltaTime * ColorSpeed);
		if (Utils.areSimilarColors(mSprite.color, mTargetColor)) {
			onColorReached();
		}
	}
	
	public override bool shouldDestroy()
	{
		return false;
	}
	
	public void startPulsing()
	{
		if (mPulsing) {
			return;
		}
		
		mPulsing = true;
		mDone = false;
		onColorReached();
	}
	
	public void stopPulsing()
	{
		if (!mPulsing) {
			return;
		}
		
		mPulsing = false;
		mDone = false;
		onColorReached();
	}
	
	/// <summary>
	/// While pulsing, reaching MinPulseColor sets the target to MaxPulseColor and plays the sound,
	/// so it plays once per cycle; from any other color the target becomes MinPulseColor. When not
	/// pulsing, the first call targets the initial color and the next call marks the mask done.
	/// </summary>
	void onColorReached()
	{
		if (!mPulsing) {
			if (Utils.areSimilarColors(mTargetColor, mInitialColor)) {
				mDone = true;
			} else {
				mTargetColor = mInitialColor;
			}
		} else {
			if (Utils.areSimilarColors(mSprite.color, MinPulseColor)) {
				mTargetColor = MaxPulseColor;
				AudioManager.playOneShot(_pulsingLoopSound, true);
			} else {
				mTargetColor = MinPulseColor;
			}
		}
	}
}
