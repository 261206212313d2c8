/*
 * Draws an animated bar through a ScalableTexture, easing the shown fill and width toward target
 * values. Awake copies the sliced sprite's UV bounds, size and color into the texture, then
 * destroys the sprite, so _sprite is null afterward. setValue and setSize set targets, optionally
 * snapping. Each update call moves the shown values toward the targets at _speed and _sizeSpeed
 * per second and pushes the result to the texture.
 */
using UnityEngine;

public class ProgressBar : MonoBehaviour {
    public tk2dSlicedSprite _sprite = null;
    public ScalableTexture _scalableTexture = null;
    public float _speed;
    public float _sizeSpeed;

    private float mValue = 0.0f;
    private float mShownValue = 0.0f;
    private Vector2 mOriginalSize;
    private Vector2 mCurrSize;
    private Vector2 mShownSize;

    void Awake()
    {
        //calculate sprite uvs rect
        Vector2 uvLowerLeft = new Vector2( float.MaxValue, float.MaxValue );
        Vector2 uvUpperRight = new Vector2( float.MinValue, float.MinValue );
        tk2dSpriteDefinition def = _sprite.GetCurrentSpriteDef();
        foreach( Vector2 uv in def.uvs ) {
            uvLowerLeft.x = Mathf.Min( uvLowerLeft.x, uv.x );
            uvLowerLeft.y = Mathf.Min( uvLowerLeft.y, uv.y );
            uvUpperRight.x = Mathf.Max( uvUpperRight.x, uv.x );
            uvUpperRight.y = Mathf.Max( uvUpperRight.y, uv.y );
        }
        //set sprite size and uvs
        Vector2 size = _sprite.dimensions;
        // Multiplying the pixel dimensions by texel size converts them to the units passed to the
        // texture.
        size.x *= def.texelSize.x;
        size.y *= def.texelSize.y;
        _scalableTexture.setSize( size, uvLowerLeft, uvUpperRight );
        _scalableTexture.color = _sprite.color;
        _scalableTexture.ratio = 0.4f; //scalable_texture.png sizes
        mOriginalSize = size;
        mShownSize = size;
        mCurrSize = size;
        //destroy sprite
        Destroy( _sprite );
        _sprite = null;
    }

    public void setValue( float value ) {
        setValue( value, false );
    }

    public void setValue( float value, bool imediate ) {
        mValue = value;
        if( imediate ) {
            // An immediate value snaps the shown value and forces a redraw at once.
            mShownValue = mValue;
            update( true );
        }
    }

    public float getValue() {
        return mValue;
    }

    public Vector2 getOriginalSize() {
        return mOriginalSize;
    }

    public Vector2 getSize() {
        return mCurrSize;
    }

    public Vector2 getShownSize() {
        return mShownSize;
    }

    public void setSize( Vector2 size, bool imediate = false ) {
        mCurrSize = size;
        if( imediate ) {
            // An immediate size also snaps the shown width, but it reaches the texture only on the
            // next update call.
            mShownSize = mCurrSize;
        }
    }

    public void setAlpha( float alpha ) {
        Color color = _scalableTexture.color;
        color.a = alpha;
        _scalableTexture.color = color;
    }

    public float getAlpha() {
        return _scalableTexture.color.a;
    }

    public void update() {
        update( false );
    }

    private void update( bool forceUpdate ) {
        if( _scalableTexture == null ) {
            return;
        }
        bool valueChanged = true;
        bool sizeChanged = true;
        //focus on healthBar value
        if( mShownValue < mValue ) {
            // With _speed 2 and deltaTime 0.1, a shown value of 0.5 heading to 1 becomes 0.7; Min
            // stops it from overshooting.
            mShownValue = Mathf.Min( mValue, mShownValue + _speed * Time.deltaTime );
        } else if( mShownValue > mValue ) {
            mShownValue = Mathf.Max( mValue, mShownValue - _speed * Time.deltaTime );
        } else {
            valueChanged = false;
        }
        // Only x eases, and y of the shown size changes only through an immediate setSize.
        if( mShownSize.x < mCurrSize.x ) {
            mShownSize.x = Mathf.Min( mCurrSize.x, mShownSize.x + _sizeSpeed * Time.deltaTime );
        } else if( mShownSize.x > mCurrSize.x ) {
            mShownSize.x = Mathf.Max( mCurrSize.x, mShownSize.x - _sizeSpeed * Time.deltaTime );
        } else {
            sizeChanged = false;
        }
        _scalableTexture.setSize( mShownSize, _scalableTexture.minUV, _scalableTexture.maxUV );
        // The flag is true when forced or when either the value or the width moved this step.
        _scalableTexture.setRatio( mShownValue, forceUpdate || valueChanged || sizeChanged );
    }
}
