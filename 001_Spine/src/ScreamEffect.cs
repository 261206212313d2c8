/*
 * Fades a scream ring sprite in while it is Connected. After disconnect it fades the ring out
 * while growing it, and once the ratio reaches 0 the state becomes Done and shouldDestroy reports
 * true. Alpha is the fade ratio eased by easeInOutExpo.
 */
using UnityEngine;

public class ScreamEffect : UpdatableObject 
{
	private enum ScreamState
	{
		Connected,
		Disconnected,
		Done
	}

	private ScreamState mScreamState;
	private float mRatio;

	public tk2dSprite _screamRing;

	public float FadeInSpeed = 4.0f;
	public float FadeOutSpeed = 2.0f;
	public float ScaleOutSpeed = 0.5f;

	protected override void Start()
	{
		base.Start();

		mScreamState = ScreamState.Connected;
		mRatio = 0.0f;

		tk2dSpriteAnimator s = _screamRing.GetComponent<tk2dSpriteAnimator>();
		s.PlayFrom(0.0f);
	}
	
	public override void fixedUpdate()
	{
		switch(mScreamState)
		{
			case ScreamState.Connected:
			{
				// At the default speed of 4, the fade in reaches full in 0.25 seconds; at a
				// fade-out speed of 2, a full ring fades out in 0.5 seconds.
				mRatio = Mathf.Min(1.0f, mRatio + FadeInSpeed * Time.deltaTime);
			}
			break;

			case ScreamState.Disconnected:
			{
				mRatio = Mathf.Max(0.0f, mRatio - FadeOutSpeed * Time.deltaTime);
				if(mRatio <= 0.0f)
				{
					mScreamState = ScreamState.Done;
				}

				// The growth changes the transform's local scale, which is separate from the
				// sprite scale set in setRadius.
				float scale = _screamRing.transform.localScale.x;
				scale += ScaleOutSpeed * Time.deltaTime;

				_screamRing.transform.localScale = new Vector3(scale, scale, 1);
			}
			break;

			case ScreamState.Done:
			{
				// Returns before the color step, so a finished ring is never written again.
				return;
			}
		}

		Color c = _screamRing.color;
		float alpha = EaseUtils.easeInOutExpo(0, 1, mRatio);
		if(c.a != alpha)
		{
			c.a = alpha;
			_screamRing.color = c;
		}
	}
	
	public override bool shouldDestroy()
	{
		return mScreamState == ScreamState.Done;
	}

	public void disconnect()
	{
		mScreamState = ScreamState.Disconnected;
	}

	public void setRadius(float radius)
	{
		Bounds b = _screamRing.CurrentSprite.GetUntrimmedBounds();
		// Scales the sprite so that the smaller side of its untrimmed bounds spans the diameter.
		// For example, radius 2 with bounds of 8 by 10 gives a scale of 0.5.
		float ratio = radius * 2 / Mathf.Min(b.size.x, b.size.y);
		_screamRing.scale = new Vector3(ratio, ratio, 1);
	}
}
