/*
 * Fades a chosen set of tk2d sprites, text meshes, selectable items and color meshes between
 * hidden and shown, and switches UI item input and particle emission to match. fadeIn and fadeOut
 * only set the state and their side effects. Update then moves mRatio by tk2dUITime.deltaTime *
 * FadeSpeed each frame, eases it with a sine curve and applies the result as alpha. When the ratio
 * reaches its end, the state goes back to Done, buttons are re-enabled (fade-in) or the object is
 * deactivated (fade-out), and onFadeDone fires. Awake and setEnabled jump straight to 0 or 1 with
 * no easing.
 */
using UnityEngine;


public class FadeNode : MonoBehaviour 
{
    public enum FadeState
    {
        FadingIn,
        FadingOut,
        Done
    }

    public System.Action onFadeDone;
    public System.Action<float> onFadingAlpha;

    // Defines which components will be seeing their alpha changed
	public tk2dBaseSprite[] _sprites;
	public tk2dTextMesh[] _textMeshes;
	public tk2dUIItem[] _uiItems;
    public SelectableMenuItem[] _selectableItems;
    public ColorMesh[] _colorMeshes;
    public ParticleSystem[] _particles;


	public float FadeSpeed = 2;

	public bool _startShowing = true;

    private FadeState mFadeState = FadeState.Done;

    /// <summary>
    /// Linear fade progress, 0 meaning hidden and 1 fully shown; Update eases it before it is used
    /// as alpha.
    /// </summary>
    private float mRatio = 1;


	private void Awake()
	{
		mRatio = _startShowing ? 1 : 0;
		setAlpha(mRatio);
		setButtonsEnabled(_startShowing);
        setParticlesActive(_startShowing);
	}


    public FadeState getFadeState()
    {
        return mFadeState;
    }

    public float getRatio()
    {
        return mRatio;
    }

    public void setEnabled(bool enabled)
    {
        mRatio = enabled ? 1 : 0;
        setAlpha(mRatio);
        setButtonsEnabled(enabled);
        gameObject.SetActive(enabled);
    }


    /// <summary>
    /// Buttons are disabled at once, so nothing can be pressed while the node fades away.
    /// </summary>
    public void fadeOut()
    {
        setButtonsEnabled(false);
        mFadeState = FadeState.FadingOut;
        setParticlesActive(false);
	}

	
	public void fadeIn()
	{		
		// The object must be active for Update to run; buttons stay disabled until the ratio
		// reaches 1.
		mFadeState = FadeState.FadingIn;
		gameObject.SetActive(true);
        setParticlesActive(true);
	}


	public void setButtonsEnabled(bool enabled)
	{
		foreach (tk2dUIItem item in _uiItems)
		{
			item.enabled = enabled;
		}
	}

	
	private void Update () 
	{
		switch (mFadeState)
		{
            case FadeState.FadingIn:
            {
                // With FadeSpeed 2, a full fade takes 0.5 s of UI time; e.g. ratio 0.9 + 0.1 * 2 =
                // 1.1, clamped to 1, which ends the fade.
                mRatio = Mathf.Min(1, mRatio + tk2dUITime.deltaTime * FadeSpeed);
                if (mRatio >= 1)
                {
                    //done
                    setButtonsEnabled(true);
                    mFadeState = FadeState.Done;

                    if (onFadeDone != null)
                    {
                        onFadeDone();
                    }
                }
            }
            break;

            case FadeState.FadingOut:
            {
                mRatio = Mathf.Max(0, mRatio - tk2dUITime.deltaTime * FadeSpeed);
                if (mRatio <= 0)
                {
                    mFadeState = FadeState.Done;
                    // Deactivating stops further Updates until fadeIn reactivates the object.
                    gameObject.SetActive(false);

                    if (onFadeDone != null)
                    {
                        onFadeDone();
                    }
                }
            }
            break;
            // Returns before setAlpha, so idle frames leave the targets' colors untouched.
            case FadeState.Done: return;
		}

        float alpha = EaseUtils.easeInOutSine(0, 1, mRatio);
		setAlpha(alpha);
	}
	
	
	private void setAlpha(float alpha)
	{
		foreach (tk2dBaseSprite sprite in _sprites)
		{
			Color color = sprite.color;
			color.a = alpha;
			sprite.color = color;
		}

		foreach(tk2dTextMesh textMesh in _textMeshes)
		{
			Color color = textMesh.color;
			color.a = alpha;
			textMesh.color = color;
		}

        foreach (SelectableMenuItem item in _selectableItems)
        {
            item.setAlpha(alpha);
        }

        foreach(ColorMesh mesh in _colorMeshes)
        {
            mesh.setAlpha(alpha);
        }

        // Listeners receive the eased alpha on every setAlpha call, including those from Awake and
        // setEnabled.
        if (onFadingAlpha != null)
        {
            onFadingAlpha(alpha);
        }
	}


	private void setParticlesActive(bool active)
	{
		foreach (ParticleSystem particleSystem in _particles)
		{
			particleSystem.enableEmission = active;
			
			// Emission is toggled on every system, but Play is called only when turning on one
			// that isn't already playing.
			if (active && !particleSystem.isPlaying)
			{
				particleSystem.Play(true);
			}
		}
	}
}
