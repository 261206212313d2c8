/*
 * Cycles through a list of tk2d sprites with crossfades. Start leaves only index 0 visible. Then,
 * on each fixedUpdate, the current sprite's alpha rises and every other sprite's alpha falls by
 * Time.deltaTime * _fadeSpeed, clamped to 0..1. The current index advances after every
 * _timeForShow seconds.
 */
using UnityEngine;


public class ImageSwitcher : UpdatableObject 
{
    public tk2dSprite[] _images;
    public float _timeForShow;
    public float _fadeSpeed;

    private int mCurrIndex;
	private float mTimeLeft;
	
	protected override void Start()
	{
		base.Start();

        mCurrIndex = 0;
        mTimeLeft = _timeForShow;

        for (int i = _images.Length - 1; i >= 0; i--)
        {
            if (i != mCurrIndex)
            {
                setAlpha(_images[i], 0);
            }
        }
	}

    public override void fixedUpdate()
    {
        float deltaFade = Time.deltaTime * _fadeSpeed;

        mTimeLeft -= Time.deltaTime;
        if (mTimeLeft <= 0)
        {
            // Wraps to the first image, e.g. with 3 images index 2 becomes 0.
            mCurrIndex = (mCurrIndex + 1) % _images.Length;
            mTimeLeft = _timeForShow;
        }

        for (int i = _images.Length - 1; i >= 0; i--)
        {
            if (i == mCurrIndex)
            {
                setAlpha(_images[i], _images[i].color.a + deltaFade);
            }
            else
            {
                setAlpha(_images[i], _images[i].color.a - deltaFade);
            }
        }
    }

	public override bool shouldDestroy()
	{
		return false;
	}

    private void setAlpha(tk2dSprite sprite, float alpha)
    {
        Color color = sprite.color;
        // Clamping lets fixedUpdate add or subtract without bounds checks; e.g. 0.95 + 0.1 stays
        // at 1.
        color.a = Mathf.Clamp01(alpha);
        sprite.color = color;
    }

}
