/*
 * Pause menu. Start freezes Time.timeScale, pauses sounds, tweens the menu in, copies the current
 * screen into the background texture and fills the stats labels. Update polls three buttons, which
 * lead to options, resume or home. Options disables every tk2dUIItem until the options menu
 * reports it has exited. Resume runs leave, which tweens everything out. When the scale tween
 * completes, onExit raises OnIngameMenuExit, unpauses sounds and destroys the menu. Every tween
 * ignores timescale, because scaled time is frozen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class IngameMenu : MonoBehaviour 
{
    public System.Action<IngameMenu> OnIngameMenuWillExit;
    public System.Action<IngameMenu> OnIngameMenuExit;

    public TextureMesh _background;
    public GameObject _parentNode;
    public Grid _grid;

    public tk2dTextMesh _labelPercentage;
    public tk2dTextMesh _labelHours;
    public tk2dTextMesh _labelMinutes;
    public tk2dTextMesh _labelSeconds;
    public tk2dTextMesh _labelRareFruits;
    public tk2dTextMesh _labelTokens;
    public tk2dTextMesh _labelObjective;
    

    public GameObject _optionsMenuPrefab;


    public float EnterTime = 0.5f;
    public float LeaveTime = 0.25f;

    public float BackgroundMaxAlpha = 0.7f;
    public float NodeMaxScale = 0.7f;

    /// <summary>
    /// True while the options menu is open, during leave and after home is pressed; Update then
    /// skips input and stops advancing mDelta.
    /// </summary>
    private bool mBlockInput = false;

    private Texture2D mTexture;
    /// <summary>
    /// Unscaled seconds since the menu opened, fed to the background material's "delta" float and
    /// tweened back to 0 on leave.
    /// </summary>
    private float mDelta = 0f;


    

	private void Start () 
	{
        // With timeScale at 0, scaled time stops, which is why this menu uses tk2dUITime.deltaTime
        // and ignoretimescale tweens.
        Time.timeScale = 0;
		tk2dUIAudioManager.Instance.PauseAllSounds();
        LogManager.getInstance().onPaused();

        show();


        _background.gameObject.layer = LayerMask.NameToLayer("Default");
        // Full-screen RGB24 texture without mipmaps, so ReadPixels can copy the whole frame into
        // it.
        mTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        StartCoroutine(renderToTexture());

        //update hud
        GameController gameController = GameController.getInstance();
        // E.g. 3725 s gives seconds 5, minutes 2 and hours 1, shown as "1", "02", "05".
        int gameTime = Mathf.FloorToInt(gameController.getGameTime());
        int seconds = (gameTime % 60);
        int minutes = (gameTime / 60) % 60;
        int hours = gameTime / 60 / 60;
        _labelHours.text = hours.ToString();
        _labelMinutes.text = minutes.ToString("D2");
        _labelSeconds.text = seconds.ToString("D2");
        _labelRareFruits.text = "X " + gameController.getRareObjectsDestroyedCount();

        SpawnManager spawnManager = SpawnManager.getInstance();
        // Shown as a count of partial tokens; e.g. 2 full tokens, 4 partials per full and 1
        // partial give "X 9".
        _labelTokens.text = "X " + (spawnManager.getHealthTokensCount() * spawnManager.getPartialsPerFullHealthToken() + spawnManager.getPartialHealthTokensCount());

        _labelObjective.text = ObjectivesManager.getInstance().getCurrentObjectiveText();

        MapManager mapManager = MapManager.getInstance();

        // Several grid areas can share one map name; the set makes each map count once in both
        // totals.
        HashSet<string> usedMaps = new HashSet<string>();
        Grid.AreaInfo[] infos = _grid.getAreasInfo();
        int visitedMapsCount = 0;
        int totalMapsCount = 0;
        foreach (Grid.AreaInfo info in infos)
        {
            if (usedMaps.Contains(info.mapName))
                continue;

            usedMaps.Add(info.mapName);

            ++totalMapsCount;

            if (mapManager.isSectionVisited(info.mapName))
            {
                ++visitedMapsCount;
            }
        }

        // Floors the percentage, e.g. 2 of 3 maps gives 66.67, shown as "66 %".
        _labelPercentage.text = Mathf.FloorToInt((float)visitedMapsCount / totalMapsCount * 100) + " %";
	}
	
	
    private IEnumerator renderToTexture()
    {
        // Waits until the frame has finished rendering, so ReadPixels copies the finished image.
        yield return new WaitForEndOfFrame();

        mTexture.ReadPixels(new Rect(0, 0, mTexture.width, mTexture.height), 0, 0);
        mTexture.Apply();

        _background.GetComponent<Renderer>().material.mainTexture = mTexture;
        _background.gameObject.layer = LayerMask.NameToLayer("UI Layer");
        
        // Dividing by the camera's viewport rect size makes up for a partial viewport; e.g. a
        // width of 0.5 doubles the x scale.
        tk2dCamera cam = tk2dCamera.CameraForLayer(_background.gameObject.layer);
        if (cam != null)
        {
            Vector2 camSize = cam.GetComponent<Camera>().rect.size;            
            Vector3 scale = _background.transform.localScale;
            scale.x *= (1 / camSize.x);
            scale.y *= (1 / camSize.y);
            _background.transform.localScale = scale;
        }
        
    }

    /// <summary>
    /// Stops this menu's tweens so none keeps running on it or on _parentNode after destruction.
    /// </summary>
    private void OnDestroy()
    {
        iTween.Stop(gameObject);
        iTween.Stop(_parentNode);
    }
    
    private void Update()
    {
        if (mBlockInput)
            return;

        // Uses UI time because scaled deltaTime is zero while paused.
        setDelta(mDelta + tk2dUITime.deltaTime);

        InputManager im = InputManager.getInstance();
        
        // Each button is checked on its own, so more than one handler can run in the same frame.
        if (im.getButtonDown(ButtonType.StoreBuy))
        {
            onPressedOptions();
        }
        if (im.getButtonDown(ButtonType.PauseBack))
        {
            onPressedResume();
        }
        if (im.getButtonDown(ButtonType.PauseExit))
        {
            onPressedHome();
        }
    }

    public void onPressedOptions()
    {
        mBlockInput = true;

        // Disables every tk2dUIItem in the scene before the options prefab is created, so the new
        // menu's own items stay enabled.
        var uiItems = GameObject.FindObjectsOfType<tk2dUIItem>();
        foreach (var item in uiItems)
        {
            item.enabled = false;
        }

        GameObject optionsNode = GameObject.Instantiate(_optionsMenuPrefab) as GameObject;
        // Puts the options menu under the UI camera at local z 3.
        optionsNode.transform.parent = GameController.getInstance()._UICamera.transform;
        optionsNode.transform.localPosition = new Vector3(0, 0, 3);
        OptionsMenu options = optionsNode.GetComponent<OptionsMenu>();
        options.onOptionsExit += onOptionsExit;
        options._isPopupWindow = false;
    }

    private void onOptionsExit()
    {
        mBlockInput = false;

        // Re-enables every tk2dUIItem found in the scene, including any that were disabled before
        // options opened.
        var uiItems = GameObject.FindObjectsOfType<tk2dUIItem>();
        foreach (var item in uiItems)
        {
            item.enabled = true;
        }
    }

    public void onPressedResume()
    {
        LogManager.getInstance().onResumed();
        leave();
    }

    public void onPressedHome()
    {
        // Input stays blocked for the rest of this menu's life while the scene changes to the main
        // menu.
        mBlockInput = true;

        tk2dUIAudioManager.Instance.ClearPausedSounds();
        LogManager.getInstance().onGameLeft();
        SceneFadeTransition.transitionTo("mainmenu", false);
    }

    private void setBackAlpha(float alpha)
    {
        _background.setAlpha(alpha);
    }

    private void setDelta(float delta)
    {
        mDelta = delta;
        _background.GetComponent<Renderer>().material.SetFloat("delta", delta);
    }

    private void show()
    {
        iTween.Stop(gameObject);
        iTween.Stop(_parentNode);

        // The background is sized to the camera's screen extents. Over EnterTime it goes from
        // alpha 0 to BackgroundMaxAlpha, while the node grows from scale 0 to NodeMaxScale with an
        // elastic ease.
        Rect ext = tk2dCamera.CameraForLayer(gameObject.layer).ScreenExtents;
        _background.transform.localScale = new Vector3(ext.width, ext.height, 1);
        setBackAlpha(0);
        _parentNode.transform.localScale = new Vector3(0, 0, 1);

        iTween.ValueTo(gameObject, iTween.Hash(
                             "time", EnterTime,

                             "from", 0f,
                             "to", BackgroundMaxAlpha,
                             "onupdate", "setBackAlpha",
                             "easetype", iTween.EaseType.easeOutSine,

                             "ignoretimescale", true));

        iTween.ScaleTo(_parentNode, iTween.Hash(
                             "scale", new Vector3(NodeMaxScale, NodeMaxScale, 1),
                             "time", EnterTime,
                             "easetype", iTween.EaseType.easeOutElastic,

                             "ignoretimescale", true));
    }

    private void leave()
    {
        mBlockInput = true;

        if (OnIngameMenuWillExit != null)
        {
            OnIngameMenuWillExit(this);
        }

        // Stops any tweens from show that are still running, so they don't fight the leave tweens.
        iTween.Stop(gameObject);
        iTween.Stop(_parentNode);

        // Starts from the current alpha, so leaving during the entry animation doesn't jump.
        iTween.ValueTo(gameObject, iTween.Hash(
                             "time", LeaveTime,

                             "from", _background.getAlpha(),
                             "to", 0f,
                             "onupdate", "setBackAlpha",
                             "easetype", iTween.EaseType.easeInSine,

                             "ignoretimescale", true));

        // Only the scale tween carries the oncomplete callback; onExit runs when the node reaches
        // zero scale, after LeaveTime.
        iTween.ScaleTo(_parentNode, iTween.Hash(
                             "scale", new Vector3(0, 0, 1),

                             "time", LeaveTime,
                             "easetype", iTween.EaseType.easeInSine,

                             "oncompletetarget", gameObject,
                             "oncomplete", "onExit",

                             "ignoretimescale", true));

        // Tweens the shader delta back to 0; Update won't overwrite it because mBlockInput is now
        // true.
        iTween.ValueTo(gameObject, iTween.Hash(
                            "time", LeaveTime,

                            "from", mDelta,
                            "to", 0f,
                            "onupdate", "setDelta",
                            "easetype", iTween.EaseType.easeInSine,

                            "ignoretimescale", true));
    }

    /// <summary>
    /// Raises OnIngameMenuExit before sounds are unpaused and the object is destroyed.
    /// </summary>
    private void onExit()
    {
        if (OnIngameMenuExit != null)
        {
            OnIngameMenuExit(this);
        }

        tk2dUIAudioManager.Instance.UnpauseAllSounds();
        
        Destroy(gameObject);
    }
}
