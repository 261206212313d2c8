/*
 * Flashes the screen with one color, once per component. Start creates a transparent "fade_layer"
 * mesh that covers the camera extents. appear tweens its alpha from 0 to 1. onFadeIn then sets the
 * full color, raises OnFlashCovering and its trigger, and starts a fade back to 0 after ShowTime.
 * onFadeOut raises OnFlashEnded and its trigger, then destroys the layer and this object. appear
 * relies on Start having run first.
 */
using UnityEngine;

public class ScreenFlash : MonoBehaviour {
    private ColorMesh mFadeObject = null;
    public Color FlashColor = new Color( 1.0f, 1.0f, 1.0f, 1.0f );
    public float FadeInTime = 0.25f;
    public float ShowTime = 0.0f;
    public float FadeOutTime = 0.5f;
    public ScriptTrigger _onFlashCoveringTrigger = null;
    public event System.Action OnFlashCovering;
    public ScriptTrigger _onFlashEndedTrigger = null;
    public event System.Action OnFlashEnded;
    
    void Start () {
        GameObject mFadeObject = (GameObject)Instantiate( Resources.Load( "fade_layer" ) );
        tk2dCamera camera = tk2dCamera.CameraForLayer( mFadeObject.layer );
        // The layer is sized to the screen extents and placed 0.5 units further along z than the
        // camera.
        mFadeObject.transform.localScale = new Vector3( camera.ScreenExtents.width, camera.ScreenExtents.height, 1.0f );
        mFadeObject.transform.position = camera.transform.position + new Vector3( 0.0f, 0.0f, 0.5f );
        Color color = FlashColor;
        // Alpha starts at 0 so the layer is invisible until appear.
        color.a = 0.0f;
        this.mFadeObject = mFadeObject.GetComponent<ColorMesh>();
        this.mFadeObject._color = color;
        this.mFadeObject.updateColors();
    }

    public void appear() {
        // iTween calls setAlpha by name with each eased value, and calls onFadeIn on this object
        // when the fade ends.
        iTween.ValueTo( this.gameObject, iTween.Hash(
            "time", FadeInTime, "from", 0.0f, "to", 1.0f,
            "onupdate", "setAlpha",
            "easetype", iTween.EaseType.easeInSine,
            "oncomplete", "onFadeIn", "onCompleteTarget", this.gameObject
        ) );
    }

    private void setAlpha( float alpha ) {
        mFadeObject.setAlpha( alpha );
    }

    private void onFadeIn() {
        // Restoring FlashColor makes the screen fully covered when the covering event fires.
        mFadeObject._color = FlashColor;
        mFadeObject.updateColors();
        if( OnFlashCovering != null ) {
            OnFlashCovering();
        }
        if( _onFlashCoveringTrigger != null ) {
            _onFlashCoveringTrigger.trigger();
        }
        iTween.ValueTo( this.gameObject, iTween.Hash(
            "delay", ShowTime, "time", FadeOutTime, "from", 1.0f, "to", 0.0f,
            "onupdate", "setAlpha",
            "easetype", iTween.EaseType.easeOutSine,
            "oncomplete", "onFadeOut", "onCompleteTarget", this.gameObject
        ) );
    }

    private void onFadeOut() {
        if( OnFlashEnded != null ) {
            OnFlashEnded();
        }
        if( _onFlashEndedTrigger != null ) {
            _onFlashEndedTrigger.trigger();
        }
        // Destroying both objects makes each ScreenFlash single use.
        Destroy( mFadeObject.gameObject );
        Destroy( this.gameObject );
    }
}
