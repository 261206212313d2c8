/*
 * An enemy vine that rises out of the ground on appear() and sinks back on disappear().
 * updateLiving steps a state machine on a shared countdown: Hidden, DelayBeforeAppear, Appearing
 * (rising), AppearingScale (elastic stretch to full height), Showing, Disappearing, then Hidden.
 * Every frame while the vine moves it adds a short camera shake and controller vibration. It only
 * attacks while its sprite is active, and it ignores health changes and kill requests.
 */
using UnityEngine;

public class Vine : Enemy {
	private enum VineState {
		DelayBeforeAppear,
		Appearing,
		AppearingScale,
		Showing,
		Disappearing,
		Hidden,
	}

	public AudioClip _vineAppearSound;
	public AudioClip _vineDisappearSound;
	public GameObject _dirtParticles;
	public GameObject _dirtObject;
	public GameObject _vineObject;
	public bool StartHidden = true;
	public float DelayBeforeAppear = 0.25f;
	public float VineAppearDuration;
	public float VineDisappearDuration;
	public float VineShakeAmount;
	public float AppearScale = 0.65f;
	public float ScaleDuration = 0.5f;
	public float AppearCameraShakeAmount = 0.1f;
	public float DisappearCameraShakeAmount = 0.1f;
	public float AppearVibrationAmount = 0.3f;
	public float DisappearVibrationAmount = 0.3f;

	private tk2dClippedSprite mVineObject;
	private VineState mVineState;
	private float mTimeLeft;
	private Vector3 mTotalVinePos;
	private float mVineHeight;

	protected override void Start() {
		base.Start();

		mVineObject = _renderObject.GetComponent<tk2dClippedSprite>();
		mTotalVinePos = mVineObject.transform.localPosition;
		mVineHeight = mVineObject.GetBounds().size.y;
		// The resting position is lowered by the sprite's full height. setVine raises the sprite
		// from there by ratio times that height.
		mTotalVinePos.y -= mVineHeight;

		if ( StartHidden ) {
			_dirtObject.SetActive( false );
			// Hidden vines start squashed to AppearScale, so AppearingScale can stretch them back
			// to 1.
			_vineObject.transform.localScale = new Vector3( 1, AppearScale, 1 );

			mVineState = VineState.Hidden;
			setVine( 0, 0 );
		}
		else {
			_dirtObject.SetActive( true );
			_vineObject.transform.localScale = Vector3.one;

			mVineState = VineState.Showing;
			setVine( 1, 0 );
		}
	}

	protected override void updateLiving() {
		mTimeLeft -= Time.deltaTime;

		CameraFollow cameraScript = GameController.getInstance()._gameCameraFollow;
		VibrationManager vibrationManager = VibrationManager.getInstance();
		switch ( mVineState ) {
			case VineState.DelayBeforeAppear:
				if ( mTimeLeft <= 0 ) {
					mTimeLeft = VineAppearDuration;
					mVineState = VineState.Appearing;
				}
				break;

			case VineState.Appearing:
				// Progress rises from 0 to 1 as the countdown runs out. For example, a duration of
				// 1 with 0.5 left gives 0.5 before easing. Random horizontal jitter shakes the
				// vine.
				float percent = 1 - Mathf.Clamp01( mTimeLeft/VineAppearDuration );
				percent = EaseUtils.easeOutSine( 0, 1, percent );
				setVine( percent, Random.Range( -VineShakeAmount, VineShakeAmount ) );

				// Each shake lasts 0.1 seconds and is renewed every frame, so the shake runs for
				// the whole motion.
				cameraScript.addCameraShake( 0.1f, Vector2.one*AppearCameraShakeAmount );
				vibrationManager.addVibration( VibrationManager.VibrationType.CameraShake, AppearVibrationAmount, 0.1f );

				if ( mTimeLeft <= 0 ) {
					mTimeLeft = ScaleDuration;
					mVineState = VineState.AppearingScale;
				}
				break;

			case VineState.AppearingScale:
				percent = 1 - Mathf.Clamp01( mTimeLeft/ScaleDuration );
				float vineScale = EaseUtils.easeOutElastic( AppearScale, 1, percent );
				_vineObject.transform.localScale = new Vector3( 1, vineScale, 1 );

				cameraScript.addCameraShake( 0.1f, Vector2.one*AppearCameraShakeAmount );
				vibrationManager.addVibration( VibrationManager.VibrationType.CameraShake, AppearVibrationAmount, 0.1f );

				if ( mTimeLeft <= 0 ) {
					mVineState = VineState.Showing;
				}
				break;

			case VineState.Showing:
				break;

			case VineState.Disappearing:
				// Progress runs from 1 down to 0. At 0, setVine deactivates the sprite, which also
				// stops attacks.
				percent = Mathf.Clamp01( mTimeLeft/VineDisappearDuration );
				percent = EaseUtils.easeOutSine( 0, 1, percent );
				setVine( percent, Random.Range( -VineShakeAmount, VineShakeAmount ) );

				cameraScript.addCameraShake( 0.1f, Vector2.one*DisappearCameraShakeAmount );
				vibrationManager.addVibration( VibrationManager.VibrationType.CameraShake, DisappearVibrationAmount, 0.1f );

				if ( mTimeLeft <= 0 ) {
					mVineState = VineState.Hidden;
				}
				break;

			case VineState.Hidden:
				break;
		}
	}

	protected override void updateAttack() {
		// No attacks while the vine is fully retracted.
		if ( mVineObject.gameObject.activeSelf ) {
			base.updateAttack();
		}
	}

	private void setVine( float ratio, float shakeAmount ) {
		// The clipped bottom fraction equals the share of height the sprite sits below its resting
		// position. At ratio 0.25, the bottom 75% is hidden and the sprite is raised a quarter of
		// its height.
		mVineObject.clipBottomLeft = new Vector2( 0, 1 - ratio );
		mVineObject.transform.localPosition = new Vector3( mTotalVinePos.x + shakeAmount, mTotalVinePos.y + ratio*mVineHeight, mTotalVinePos.z );

		mVineObject.gameObject.SetActive( ratio > 0 );
	}

	public void appear() {
		// The sound plays even when the call is then ignored.
		AudioManager.playOneShot( _vineAppearSound, true );
		switch ( mVineState ) {
			case VineState.DelayBeforeAppear:
			case VineState.Appearing:
			case VineState.AppearingScale:
			case VineState.Showing:
				return;

			default:
				// From Hidden or Disappearing the rise restarts from zero after the delay. Dirt
				// appears, and particles spawn one unit in front.
				mTimeLeft = DelayBeforeAppear;
				mVineState = VineState.DelayBeforeAppear;

				_dirtObject.SetActive( true );
				GameObject temp = (GameObject)Instantiate( _dirtParticles );
				temp.transform.position = transform.position + new Vector3( 0, 0, -1 );

				break;
		}
	}

	public void disappear() {
		AudioManager.playOneShot( _vineDisappearSound, true );
		switch ( mVineState ) {
			case VineState.Disappearing:
			case VineState.Hidden:
				return;

			default:
				// Can interrupt a rise in progress; the sink then runs from fully raised.
				mTimeLeft = VineDisappearDuration;
				mVineState = VineState.Disappearing;
				break;
		}
	}

	public override Vector3 getCenter() {
		return transform.position;
	}

	public override void onHealthTaken( int amount ) {
	}

	public override void onHealthGiven( int amount ) {
	}

	public override void kill( DamageReceiver.KillReason reason ) {
	}
}
