/*
 * Plays the HUD sequence after a health token is caught. A grid of small token slots fades in over
 * a darkened full-screen layer. The next empty slot then lights up and shakes with particles and
 * sound. Finally either the whole set scales and moves to the player's face frame, when that slot
 * completes the set, or the display fades out. Control passes through iTween callbacks: Start,
 * onFadeInDone, onShakeStart and onPlacementDone, then showCompletedTokensAnimation or fadeOut,
 * then leave and onLeft. displayAddToken is the static entry point that creates the prefab under a
 * HUD camera anchor and hands it the cinematic bars to hide.
 */
using UnityEngine;
using System.Collections;

public class HealthTokenDisplay : MonoBehaviour
{
    //Health token display functions
    public float UnavailableTokenAlpha = 0.75f;
    public float FadeInTime;
    public float DelayBeforePlacement;
    public float PlacementTime;
    public float DelayAfterPlacement;

    //Move and scale to full
    public float DelayForHealthUpText;
    public float FullSetScaleTime;
    public float FullSetMoveTime;
    public float FullSetScale;

    //Full fade and value animations
    public float FullSetFadeOutDelay;
    public float FullSetFadeOutTime;
    public float FadeOutTime;

    //Fade layer settings
    public float FadeLayerFadeAlpha = 0.6f;
    public float FadeLayerFadeInTime = 0.25f;
    public float FadeLayerFadeOutTime = 0.25f;

    //Sound and particles
    public AudioClip _tokenPlacementSound;
    public GameObject _tokenPlacementParticles;
    public Transform[] _particlesPosition;

    //Object references
    public GridMesh _gridMesh;
    public HealthUpText _hpUpText;

    /// <summary>
    /// One multiplier per slot: 1 for filled slots and UnavailableTokenAlpha for empty ones.
    /// </summary>
    float[] mAlphaMultiplier;
    /// <summary>
    /// The number of partial tokens already owned, which is also the index of the slot being
    /// filled.
    /// </summary>
    int mTokenCount;
    ColorMesh mFadeLayer;
    CinematicBars mCinematicBars;

    // Use this for initialization
    void Start()
    {
        SpawnManager lSpawner = SpawnManager.getInstance();
        int lNumSmallTokens = lSpawner.getPartialsPerFullHealthToken();
        mTokenCount = lSpawner.getPartialHealthTokensCount();
        mAlphaMultiplier = new float[lNumSmallTokens];
        for (int i = 0; i < lNumSmallTokens; ++i)
        {
            // Four slots with two owned give multipliers 1, 1, 0.75 and 0.75.
            mAlphaMultiplier[i] = i < mTokenCount ? 1.0f : UnavailableTokenAlpha;
        }

        setAlpha(0f);
        iTween.ValueTo(gameObject, iTween.Hash("time", FadeInTime, "from", 0.0f, "to", 1.0f, "easetype", iTween.EaseType.easeOutSine, "onupdate", "setAlpha", "oncomplete", "onFadeInDone"));

        //Fade layer
        GameObject lFadeLayerTemp = (GameObject)Instantiate(Resources.Load("fade_layer"));
        tk2dCamera lCamera = tk2dCamera.CameraForLayer(lFadeLayerTemp.layer);
        // Scales the fade quad to the camera's screen extents and centres it on the camera at z
        // 30.
        lFadeLayerTemp.transform.localScale = new Vector3(lCamera.ScreenExtents.width, lCamera.ScreenExtents.height, 1);
        Vector3 lPosition = lCamera.transform.position;
        lPosition.z = 30;
        lFadeLayerTemp.transform.position = lPosition;
        mFadeLayer = lFadeLayerTemp.GetComponent<ColorMesh>();
        mFadeLayer._color = Color.black;
        setFadeLayerAlpha(0);
        iTween.ValueTo(gameObject, iTween.Hash("time", FadeLayerFadeInTime, "from", 0.0f, "to", FadeLayerFadeAlpha, "easetype", iTween.EaseType.easeOutSine, "onupdate", "setFadeLayerAlpha"));
    }

    private void onFadeInDone()
    {
        float lLightTimeDelay = DelayBeforePlacement;
        // With a delay of 0.5 and a placement time of 2, the light ramp runs from 0.5 to 1.0. The
        // shake starts at 90% of that ramp, at 0.95, and runs 1.55 seconds, ending at 2.5.
        float lLightTime = PlacementTime * 0.25f;
        float lShakeTimeDelay = lLightTimeDelay + lLightTime * 0.9f;
        float lShakeTime = DelayBeforePlacement + PlacementTime - lShakeTimeDelay;

        iTween.ValueTo(gameObject, iTween.Hash("delay", lLightTimeDelay,
            "time", lLightTime,
            "easetype", iTween.EaseType.easeInOutSine,
            "from", UnavailableTokenAlpha,
            "to", 1.0f,
            "onupdate", "setCurrentSpriteAlpha",
            "oncomplete", "onShakeStart"));

        iTween.ShakePosition(gameObject, iTween.Hash("delay", lShakeTimeDelay,
            "time", lShakeTime,
            "amount", new Vector3(0.1f, 0.1f, 0),
            "oncompletetarget", gameObject,
            "oncomplete", "onPlacementDone"));
    }

    private void onShakeStart()
    {
        // Needs one particle position per slot, indexed by the slot being filled.
        GameObject lTempParticles = (GameObject)GameObject.Instantiate(_tokenPlacementParticles, _particlesPosition[mTokenCount].position, Quaternion.identity);
        lTempParticles.layer = _gridMesh.gameObject.layer;
        if (_tokenPlacementSound != null)
        {
            AudioManager.playOneShot(_tokenPlacementSound);
        }
    }

    private void onPlacementDone()
    {
        // Clears any x/y drift left by the shake while keeping depth.
        transform.localPosition = new Vector3(0, 0, transform.localPosition.z);
        mAlphaMultiplier[mTokenCount] = 1.0f;

        // True when the slot just filled was the last one: four slots with mTokenCount 3 complete
        // the set.
        if (mTokenCount >= mAlphaMultiplier.Length - 1)
        {
            showCompletedTokensAnimation();
        }
        else
        {
            fadeOut();
        }
    }

    private void showCompletedTokensAnimation()
    {
        PlayerController lPlayer = PlayerManager.getInstance().getMainPlayer();
        Vector3 lShowSetPosition = PlayerHud.getFaceFramePosition(lPlayer.getPlayerIndex());
        lShowSetPosition.z -= 1; //try to get in front of hud

        // Scale and move start together after DelayAfterPlacement, and the fade starts
        // FullSetFadeOutDelay later. leave runs when the move completes.
        iTween.ScaleTo(gameObject, iTween.Hash("delay", DelayAfterPlacement,
            "time", FullSetScaleTime,
            "easetype", iTween.EaseType.easeInOutSine,
            "scale", new Vector3(FullSetScale, FullSetScale, 1)));

        iTween.ValueTo(gameObject, iTween.Hash("delay", DelayAfterPlacement + FullSetFadeOutDelay,
            "time", FullSetFadeOutTime,
            "from", 1.0f,
            "to", 0f,
            "easetype", iTween.EaseType.easeInSine,
            "onupdate", "setAlpha"));

        iTween.MoveTo(gameObject, iTween.Hash("delay", DelayAfterPlacement,
            "time", FullSetMoveTime,
            "position", lShowSetPosition,
            "easetype", iTween.EaseType.easeInOutSine,
            "oncomplete", "leave"));

        StartCoroutine(showHealthUpText());
        // The bars finish hiding when the move ends.
        hideCinematicBars(DelayAfterPlacement + FullSetMoveTime);
    }

    IEnumerator showHealthUpText()
    {
        // Detaching the text keeps it clear of this object's scaling, moving and later
        // destruction.
        _hpUpText.transform.parent = null;
        yield return new WaitForSeconds(DelayForHealthUpText);
        _hpUpText.appear();
    }

    void fadeOut()
    {
        iTween.ValueTo(gameObject, iTween.Hash("delay", DelayAfterPlacement,
            "time", FadeOutTime,
            "from", 1.0f,
            "to", 0f,
            "easetype", iTween.EaseType.easeInSine,
            "onupdate", "setAlpha",
            "oncomplete", "leave"));
    }

    void leave()
    {
        // The token is credited only here, after its animation has finished.
        SpawnManager.getInstance().addPartialHealthToken(1);
        PlayerManager.getInstance().restorePlayersMovements();

        iTween.ValueTo(gameObject, iTween.Hash("time", FadeLayerFadeOutTime,
            "from", FadeLayerFadeAlpha,
            "to", 0f,
            "easetype", iTween.EaseType.easeInSine,
            "onupdate", "setFadeLayerAlpha",
            "oncomplete", "onLeft"));

        hideCinematicBars(FadeLayerFadeOutTime);
    }

    void hideCinematicBars(float time)
    {
        // Clearing the reference makes the second call, from leave after the full-set path, do
        // nothing.
        if (mCinematicBars != null)
        {
            mCinematicBars.DisappearTime = time;
            mCinematicBars.disappear();
            mCinematicBars = null;
        }
    }

    void onLeft()
    {
        Destroy(mFadeLayer.gameObject);
        Destroy(gameObject);
    }

    void setFadeLayerAlpha(float alpha)
    {
        mFadeLayer.setAlpha(alpha);
    }

    void setAlpha(float alpha)
    {
        // Walks the slots row-major and flips the row, so index 0 maps to row _lines - 1: in a 2x2
        // grid, index 0 is cell (0,1) and index 3 is cell (1,0). mAlphaMultiplier must hold at
        // least _cols * _lines entries.
        for (int i = _gridMesh._cols * _gridMesh._lines - 1; i >= 0; --i)
        {
            int lX = i % _gridMesh._cols;
            int lY = i / _gridMesh._cols;
            lY = _gridMesh._lines - 1 - lY;
            _gridMesh.setAlpha(lX, lY, alpha * mAlphaMultiplier[i]);
        }
    }

    void setCurrentSpriteAlpha(float alpha)
    {
        // The same slot-to-cell mapping as setAlpha, applied to the slot being filled.
        int lX = mTokenCount % _gridMesh._cols;
        int lY = mTokenCount / _gridMesh._cols;
        lY = _gridMesh._lines - 1 - lY;
        _gridMesh.setAlpha(lX, lY, alpha);
    }

    public static void displayAddToken(CinematicBars cinematicBars)
    {
        // Loads the prefab, then parents it to a new anchor pinned to the middle centre of the
        // camera that renders its layer, at local z 10.
        GameObject prefab = (GameObject)Resources.Load("health_token_display");
        GameObject instance = (GameObject)GameObject.Instantiate(prefab);
        tk2dCamera lHUDCamera = tk2dCamera.CameraForLayer(instance.layer);

        //Attach to hud camera
        GameObject lAnchor = new GameObject();
        lAnchor.transform.parent = lHUDCamera.transform;
        lAnchor.transform.localPosition = new Vector3();
        tk2dCameraAnchor cameraAnchor = lAnchor.AddComponent<tk2dCameraAnchor>();
        cameraAnchor.AnchorPoint = tk2dBaseSprite.Anchor.MiddleCenter;
        cameraAnchor.AnchorCamera = lHUDCamera.GetComponent<Camera>();
        cameraAnchor.ForceUpdateTransform();

        instance.transform.parent = lAnchor.transform;
        instance.transform.localPosition = new Vector3(0, 0, 10);
        instance.SetActive(true);

        HealthTokenDisplay script = instance.GetComponent<HealthTokenDisplay>();
        // The bars are stored so they can be hidden once the animation ends.
        script.mCinematicBars = cinematicBars;
    }
}
