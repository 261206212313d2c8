/*
 * An enemy made of a scrolling puke stream with a looping sound that fades with the stream's
 * on-screen visibility. It also places a solid copy of its attack area. Start swaps the tiled
 * sprite for the scrolling texture at the same size, starts the sound and subscribes to master SFX
 * volume changes. OnDestroy undoes the subscription and releases the sound. Audio volume is always
 * the fade level times the master SFX volume.
 */
using UnityEngine;
using Rewired;

public class TurretPuke : Enemy {
	public ScrollableTexture _pukeObject;
	public tk2dTiledSprite _tiledPuke;
	public float _pukeVolumeSpeed = 1.0f;
	public AudioClip _pukeSound;

	private AudioSource mPukeSource;
	private float mVolume;

	private GameObject mBlockArea;

	protected override void Start() {
		base.Start();

		tk2dCamera camera = tk2dCamera.CameraForLayer( _pukeObject.gameObject.layer );
		// Converts the tiled sprite's dimensions into world size using the camera's size at the
		// sprite's depth. The tiled sprite is then destroyed.
		float scale = camera.GetSizeAtDistance( _tiledPuke.transform.position.z - camera.transform.position.z );
		_pukeObject.transform.position = _tiledPuke.transform.position;
		_pukeObject.setSize( _tiledPuke.dimensions.x*scale, _tiledPuke.dimensions.y*scale );
		Destroy( _tiledPuke.gameObject );
		_tiledPuke = null;

		mPukeSource = AudioManager.createLoopedSource( _pukeSound );
		mVolume = 1;
		// Starts silent when off-screen, so the fade-in begins from zero.
		if ( !mRenderer.isVisible ) {
			mPukeSource.volume = mVolume = 0;
		}
		mPukeSource.Play();

		// We need to create a dupe that removes its PlayerDetect, since we will stop
		// a lot of enemies from hitting us
		if ( _attackArea != null ) {
			mBlockArea = Instantiate( _attackArea.gameObject );
			// The copy keeps the collider but loses detection, so it blocks without attacking.
			Destroy( mBlockArea.GetComponent<PlayerDetect>() );
			BoxCollider2D blockCollider = (BoxCollider2D)mBlockArea.GetComponent<Collider2D>();
			//make it smaller so it won't push
			blockCollider.size -= new Vector2( 0.1f, 0.1f );
			mBlockArea.name = "block_area";
			mBlockArea.transform.parent = _attackArea.transform.parent;
			mBlockArea.transform.position = _attackArea.transform.position;
			mBlockArea.layer = LayerMask.NameToLayer( "No Roll Block" );
			mBlockArea.SetActive( true );
		}

		tk2dUIAudioManager.Instance.onMasterSFXVolumeChanged += onVolumeChanged;
	}

	protected override void OnDestroy() {
		// It will return null when shutting down
		tk2dUIAudioManager audioManager = tk2dUIAudioManager.TryGetInstance();
		if ( audioManager != null ) {
			audioManager.onMasterSFXVolumeChanged -= onVolumeChanged;
		}

		AudioManager.destroyLoopedSource( mPukeSource );

		base.OnDestroy();
	}

	public GameObject getBlockArea() {
		return mBlockArea;
	}

	private void onVolumeChanged( float oldVolume, float volume ) {
		// Example: a fade level of 0.5 with master volume 0.8 plays at 0.4.
		mPukeSource.volume = mVolume*volume;
	}

	protected override void updateLiving() {
		_pukeObject.update();

		if ( _pukeObject.GetComponent<Renderer>().isVisible ) {
			// Fades at _pukeVolumeSpeed per second and stays within 0 to 1. At the default of 1, a
			// full fade takes one second.
			mVolume = Mathf.Min( 1, mVolume + Time.deltaTime*_pukeVolumeSpeed );
		}
		else {
			mVolume = Mathf.Max( 0, mVolume - Time.deltaTime*_pukeVolumeSpeed );
		}
		mPukeSource.volume = mVolume*tk2dUIAudioManager.Instance.MasterSFXVolume;
	}

	public override bool isVisible() {
		return false;
	}

	public override Vector3 getCenter() {
		return transform.position;
	}
}
