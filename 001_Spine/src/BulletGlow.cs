/*
 * A bullet with an optional glow sprite whose alpha pulses in and out while the bullet is alive.
 */
using UnityEngine;

public class BulletGlow : Bullet
{
	public tk2dSprite _glowSprite;
	public Material _glowMaterial;

	public float _glowSpeed = 2.0f;

	private float mRatio;

	protected override void Start()
	{
		base.Start ();

		if(_glowSprite != null)
		{
			Texture tex = _glowSprite.GetComponent<Renderer>().sharedMaterial.mainTexture; 
			_glowSprite.GetComponent<Renderer>().material = _glowMaterial;
			_glowSprite.GetComponent<Renderer>().material.mainTexture = tex; //Assign our texture
		}

		// A random start phase in [0, 2) keeps bullets from pulsing in sync.
		mRatio = Random.Range (0.0f, 2.0f);
	}

	public override void update ()
	{
		if(!mActive || mDestroyed) return;

		base.update ();

		mRatio += _glowSpeed * Time.deltaTime;
		float glowRatio = mRatio;
		// mRatio runs from 0 to 2 and wraps; above 1 it is mirrored, e.g. 1.25 gives 0.75, so the
		// alpha rises and then falls.
		if (mRatio >= 2.0f) {
			glowRatio = mRatio = 0.0f;
		}
		if (mRatio >= 1.0f) {
			glowRatio = 2.0f - mRatio;
		}
		setAlpha (EaseUtils.easeInOutSine (0.0f, 1.0f, glowRatio));

	}

	private void setAlpha(float alpha)
	{
		if(_glowSprite != null)
		{
			Color col = _glowSprite.color;
			col.a = alpha;
			_glowSprite.color = col;
		}
	}
}
