using UnityEngine;

/**
 * Camera which follows an element provided it falls outside of the camera's view rect.
 */
public class CameraFollow : MonoBehaviour
{
	/*
	 * CameraFollow Class Instances
	 */
	public float _zoomShakeRestoreSpeed = 0.1f;					// The speed at which the camera will restore after a shake, based on the remaining shake magnitude (zoom)
	public float _moveShakeRestoreSpeed = 2f;					// The speed at which the camera will restore after a shake, based on the shake magnitude (move)
	
	public tk2dCamera _parallaxCamera;							// The parallax camera related to this one.
	public Transform _targetFollow;								// A given target to override whatever target the camera may be following.
	public Rect _viewRect;										// The main view rectangle which will absorb most of the changes until they trigger a movement.
	public Vector2 _offset;										// The original camera offset.
	
	public float _parallaxZoomMultiplier = 1.3f;				// The multiplier to apply to parallax camera's zoom
	public float _moveSpeed;									// The speed at which the camera will follow its target.
	public float _zoomSpeed;									// The speed at which the camera will alter its zoom factor to reach the target value.
	
	/**
	 * The target that the camera is currently following.
	 */
	private Transform mTransform;
	/// <summary>
	/// Setting a new target also caches its Rigidbody2D and clears the stored velocity, so the
	/// first frame's sign comparison starts from zero.
	/// </summary>
	public Transform _transform
	{
		get			{ return mTransform; }
		set			
		{
			mTransform = value;
			mRigidbody = mTransform.GetComponent<Rigidbody2D>();
			mTransformPreviousVelocity = Vector2.zero;
		}
	}
	
	/**
	 * Target tracking attributes
	 */
	private Rigidbody2D mRigidbody;
	private Vector2 mTransformPreviousVelocity;
	
	/*
	 * Internal class attributes
	 */
	private Rect mCurrRect;
	private Vector2 mFixedCenter;
	public Vector2 originalOffset { get; private set; }
	public float originalZoomFactor { get; private set; }
	public Rect originalViewRect { get; private set; }
	private bool mUseFixedCenter;
	private float mTargetZoom;
	private Vector2 mOffset;
	
	enum ShakeState
	{
		Inactive, Shaking, Restoring
	}
	
	// Position Shake
	public float _amountMultiplier = 10.0f;
	private ShakeState mMoveShakeState;
	private float mCameraShakeTime;
	private float mCameraShakeRestoreTime;
	private Vector2 mCameraShakeAmount;
	
	// Zoom Shake
	private ShakeState mZoomShakeState;
	private float mCameraZoomShakeTime;
	private float mCameraZoomShakeRestoreTime;
	private float mCameraZoomShakeAmount;
	
	private float mTargetMoveSpeed;
	private float mMoveSpeed;
	private float mZoomSpeed;
	public float _moveSpeedAdjust = 2f;
	private bool mFollowingTargetX;
	private bool mFollowingTargetY;
	
	/*
	 * Internal attributes
	 */
	private Vector3 mCurrPosition;
	private float mCurrZoomFactor;
	private tk2dCamera mThisCamera;
	
	/*
	 * Monobehaviour implementation
	 */
	void Awake()
	{
		mThisCamera = GetComponent<tk2dCamera>();
	}
	
	// Use this for initialization
	void Start ()
	{
		mCurrPosition = transform.position;
		mCurrZoomFactor = mThisCamera.ZoomFactor;
		mOffset = originalOffset = _offset;
		mTargetZoom = originalZoomFactor = mCurrZoomFactor;
		mCurrRect = originalViewRect = _viewRect;
		
		// The view rect keeps its size from _viewRect but is centered on the camera's starting
		// position.
		mCurrRect.center = (Vector2)mCurrPosition;
		mCameraShakeTime = 0;
		mCameraZoomShakeTime = 0;
		
		mMoveSpeed = mTargetMoveSpeed = _moveSpeed;
		mZoomSpeed = _zoomSpeed;
		
		mFollowingTargetX = mFollowingTargetY = false;
		mZoomShakeState = mMoveShakeState = ShakeState.Inactive;
	}
	
	public void setFixedCenter(Vector2 position)
	{
		mUseFixedCenter = true;
		mFixedCenter = position;
	}
	
	public void unsetFixedCenter()
	{
		mUseFixedCenter = false;
	}
	
	public void setFollowTarget(Transform target)
	{
		mUseFixedCenter = false;
		_targetFollow = target;
	}
	
	public void unsetFollowTarget()
	{
		_targetFollow = null;
	}
	
	public void setOffset(Vector2 offset)
	{
		mOffset = offset;
	}
	
	public void setTargetZoom(float zoomFactor)
	{
		mTargetZoom = zoomFactor;
	}
	
	/// <summary>
	/// With direct false the speed eases toward the new value at _moveSpeedAdjust per second inside
	/// update().
	/// </summary>
	public void setMoveSpeed(float speed, bool direct)
	{
		if (direct) {
			mTargetMoveSpeed = mMoveSpeed = speed;
		} else {
			mTargetMoveSpeed = speed;
		}
	}
	
	public void setZoomSpeed(float speed)
	{
		mZoomSpeed = speed;
	}
	
	/**
	 * Edits the original zoom value, letting us keep track of camera-editing skills used without losing track of what is its
	 * original zoom value. Should be used mainly by game elements which change it's status, like blacksmith's shop,
	 * making its target zoom always get re-adjusted to a new "original" value.
	 */
	public void setOriginalZoom(float zoom)
	{
		originalZoomFactor = zoom;
	}
	
	/**
	 * Replaces the current view rect with a new one, keeping its center.
     */
	public void setViewRect(Rect rect)
	{
		_viewRect = rect;
		Vector2 center = mCurrRect.center;
		mCurrRect = _viewRect;
		mCurrRect.center = center;
	}
	
	/**
	 * Tells the camera to recenter on the player.
	 */
	public void retargetOnPlayer()
	{
		if (_transform == null) {
			return;
		}
		
		Vector3 newPos = _transform.position;
		newPos.z = transform.position.z;
		mCurrRect.center = (Vector2)newPos;
	}
	
	/// <summary>
	/// Meant to be called once per frame by the owner. The order matters: follow logic, then lerp,
	/// then bounds, then shake, so the shake never shifts the stored position or gets clamped.
	/// </summary>
	public void update()
	{
		// Eases the speed toward its target, e.g. from 5 to 3 with adjust 2 it takes one second.
		if(mMoveSpeed > mTargetMoveSpeed) {
			mMoveSpeed = Mathf.Max(mTargetMoveSpeed, mMoveSpeed - _moveSpeedAdjust * Time.deltaTime);
		}
		else if(mMoveSpeed < mTargetMoveSpeed) {
			mMoveSpeed = Mathf.Min(mTargetMoveSpeed, mMoveSpeed + _moveSpeedAdjust * Time.deltaTime);
		}
		
		Vector2 offset = mOffset;
		if(mUseFixedCenter)
		{
			// A fixed center overrides following and ignores the offset.
			mCurrRect.center = mFixedCenter;
			offset = Vector2.zero;
			mFollowingTargetX = mFollowingTargetY = false;
		}
		else if (_transform != null)
		{
			Vector2 rectCenter = mCurrRect.center;
			Vector2 targetPosition = (Vector2)(_targetFollow == null ? _transform.position : _targetFollow.position);
			// Once the target leaves the rect on an axis, that axis keeps tracking the target
			// until the velocity check below releases it.
			if(mFollowingTargetX || targetPosition.x < mCurrRect.xMin || targetPosition.x > mCurrRect.xMax)
			{
				rectCenter.x = targetPosition.x;
				mFollowingTargetX = true;
			}
			if(mFollowingTargetY || targetPosition.y < mCurrRect.yMin || targetPosition.y > mCurrRect.yMax)
			{
				rectCenter.y = targetPosition.y;
				mFollowingTargetY = true;
			}
			
			if(mRigidbody != null)
			{
				// Compare velocities from previous frame to this one, to see if the player is still colliding.
				Vector2 velocity = mRigidbody.velocity;
				// Following on an axis stops when the velocity on it is zero or has changed sign.
				if(!Utils.approximately(Mathf.Sign(mTransformPreviousVelocity.x), Mathf.Sign(velocity.x), 0.00001f) ||
					Utils.approximately(velocity.x, 0, 0.00001f))
				{
					mFollowingTargetX = false;
				}
				if(!Utils.approximately(Mathf.Sign(mTransformPreviousVelocity.y), Mathf.Sign(velocity.y), 0.00001f) ||
					Utils.approximately(velocity.y, 0, 0.00001f))
				{
					mFollowingTargetY = false;
				}
				mTransformPreviousVelocity = velocity;
			}
			
			mCurrRect.center = rectCenter;
		}
		
		if (mFollowingTargetX == true) {
			// Within 0.1 units of the goal on X, the position snaps to the goal to stop the lerp
			// from creeping forever.
			if(Mathf.Abs(mCurrPosition.x - offset.x - mCurrRect.center.x) <= 0.1f) {
				mCurrPosition.x = mCurrRect.center.x + offset.x;
			}
		}
		
		Vector2 pos = Vector2.Lerp((Vector2)mCurrPosition, mCurrRect.center + offset, Time.deltaTime * mMoveSpeed);
		
		mCurrZoomFactor = Mathf.Lerp(mCurrZoomFactor, mTargetZoom, Time.deltaTime * mZoomSpeed);
		mThisCamera.ZoomFactor = mCurrZoomFactor;
		
		// The unclamped position is written before forceBoundaries, which looks up the tile map at
		// pos and reads the camera extents.
		transform.position = new Vector3(pos.x, pos.y, mCurrPosition.z);
		pos = forceBoundaries(mThisCamera, pos);
		// Only the clamped, shake-free position is kept, so shakes never build up over frames.
		mCurrPosition.x = pos.x;
		mCurrPosition.y = pos.y;
		
		pos = (Vector2)applyEffects(pos);
		
		transform.position = new Vector3(pos.x, pos.y, transform.position.z);
		
		adjustParallaxCamera();
	}
	
	/// <summary>
	/// Keeps the screen inside the tile map holding pos by insetting the map corners by half the
	/// screen extents. Returns pos unchanged when no map is found.
	/// </summary>
	private Vector2 forceBoundaries(tk2dCamera cam, Vector2 pos)
	{
		int tileX, tileY;
		var tileMap = TileMapManager.getInstance().getTileMapAt(pos, out tileX, out tileY);
		
		if (tileMap != null) {
			Vector2 boundsPos1 = (Vector2)tileMap.GetTilePosition(0, 0);
			Vector2 boundsPos2 = (Vector2)tileMap.GetTilePosition(tileMap.width, tileMap.height);
			
			// Refreshes the matrix so ScreenExtents matches the zoom set earlier this frame.
			cam.UpdateCameraMatrix();
			
			float sw = cam.ScreenExtents.width * 0.5f;
			float sh = cam.ScreenExtents.height * 0.5f;
			
			pos.x = Mathf.Clamp(pos.x, boundsPos1.x + sw, boundsPos2.x - sw);
			pos.y = Mathf.Clamp(pos.y, boundsPos1.y + sh, boundsPos2.y - sh);
		}
		
		return pos;
	}
	
	/// <summary>
	/// Snaps back right away to the follow target with the original zoom, offset and speeds, and
	/// stops all shakes. Does nothing when no target is set.
	/// </summary>
	public void reset()
	{
		if (_transform == null) {
			return;
		}
		
		Vector3 followPosition = _targetFollow == null ? _transform.position : _targetFollow.position;
		mCurrZoomFactor = mTargetZoom = originalZoomFactor;
		mThisCamera.ZoomFactor = mCurrZoomFactor;
		mOffset = originalOffset;
		
		mMoveSpeed = mTargetMoveSpeed = _moveSpeed;
		mZoomSpeed = _zoomSpeed;
		
		mMoveShakeState = ShakeState.Inactive;
		mZoomShakeState = ShakeState.Inactive;
		mCameraShakeTime = 0;
		mCameraZoomShakeTime = 0;
		
		mFollowingTargetX = mFollowingTargetY = false;
		
		Vector3 cameraCenterPosition = transform.position;
		followPosition.z = cameraCenterPosition.z;
		
		transform.position = mCurrPosition = followPosition + (Vector3)mOffset;
		mCurrRect = _viewRect;
		mCurrRect.center = (Vector2)followPosition;
		
		adjustParallaxCamera();
	}
	
	private Vector3 applyEffects(Vector3 pos)
	{
		pos = applyMoveShakeEffect(pos);
		pos = applyZoomShakeEffect(pos);
		
		return pos;
	}
	
	/// <summary>
	/// Shaking runs at full amplitude for the given time, then Restoring fades it out over
	/// magnitude / _moveShakeRestoreSpeed seconds, e.g. amount 2 at speed 2 fades over 1 second.
	/// </summary>
	private Vector3 applyMoveShakeEffect(Vector3 pos)
	{
		mCameraShakeTime -= Time.deltaTime;
		
		Vector2 shakeAmount = mCameraShakeAmount;
		switch(mMoveShakeState)
		{
		case ShakeState.Inactive:
			return pos;
		case ShakeState.Shaking:
			if(mCameraShakeTime <= 0)
			{
				mMoveShakeState = ShakeState.Restoring;
				mCameraShakeRestoreTime = mCameraShakeTime = mCameraShakeAmount.magnitude / _moveShakeRestoreSpeed;
			}
			break;
		case ShakeState.Restoring:
			if(mCameraShakeTime <= 0)
			{
				mMoveShakeState = ShakeState.Inactive;
				return pos;
			}
			
			// The factor goes from 1 to 0 as the restore time runs out.
			float factor = EaseUtils.easeOutSine(1.0f, 0.0f, 1.0f - Mathf.Clamp01(mCameraShakeTime / mCameraShakeRestoreTime));
			shakeAmount = mCameraShakeAmount * factor;
			
			break;
		}
		
		pos.x += Random.Range(-shakeAmount.x, shakeAmount.x);
		pos.y += Random.Range(-shakeAmount.y, shakeAmount.y);
		
		return pos;
	}
	
	private Vector3 applyZoomShakeEffect(Vector3 pos)
	{
		mCameraZoomShakeTime -= Time.deltaTime;
		
		float zoomAmount = mCameraZoomShakeAmount;
		switch(mZoomShakeState)
		{
		case ShakeState.Inactive:
			return pos;
		case ShakeState.Shaking:
			if(mCameraZoomShakeTime <= 0)
			{
				mZoomShakeState = ShakeState.Restoring;
				mCameraZoomShakeRestoreTime = mCameraZoomShakeTime = mCameraZoomShakeAmount / _zoomShakeRestoreSpeed;
			}
			break;
		case ShakeState.Restoring:
			if(mCameraZoomShakeTime <= 0)
			{
				mZoomShakeState = ShakeState.Inactive;
				return pos;
			}
			
			float factor = EaseUtils.easeOutSine(1.0f, 0.0f, 1.0f - Mathf.Clamp01(mCameraZoomShakeTime / mCameraZoomShakeRestoreTime));
			zoomAmount = mCameraZoomShakeAmount * factor;
			
			break;
		}
		
		// Applied after the smooth zoom was written, so the jitter lasts only this frame.
		mThisCamera.ZoomFactor += Random.Range(-zoomAmount, zoomAmount);
		
		return pos;
	}
	
	private void adjustParallaxCamera()
	{
		// The parallax zoom follows the main zoom, including the shake jitter.
		_parallaxCamera.ZoomFactor = _parallaxZoomMultiplier * mThisCamera.ZoomFactor;
	}
	
	/*
	 * External methods
	 */
	public void addCameraShake(float time, Vector2 amount)
	{
		// A new shake replaces the current one only when idle or restoring, when it is stronger,
		// or when equal and longer.
		if(mMoveShakeState != ShakeState.Shaking ||
			amount.sqrMagnitude > mCameraShakeAmount.sqrMagnitude ||
			(amount.sqrMagnitude == mCameraShakeAmount.sqrMagnitude && time > mCameraShakeTime))
		{
			mCameraShakeTime = time;
			// The stored amount is multiplied by _amountMultiplier while the comparison above uses
			// the raw amount.
			mCameraShakeAmount = amount * _amountMultiplier;
			mMoveShakeState = ShakeState.Shaking;
		}
	}
	
	public void addCameraZoomShake(float time, float amount)
	{
		if(mZoomShakeState != ShakeState.Shaking ||
			amount > mCameraZoomShakeAmount ||
			(amount == mCameraZoomShakeAmount && time > mCameraZoomShakeTime))
		{
			mCameraZoomShakeTime = time;
			mCameraZoomShakeAmount = amount * _amountMultiplier;
			mZoomShakeState = ShakeState.Shaking;
		}
	}
}
