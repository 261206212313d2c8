/*
 * Fades the screen to black, loads a level either normally or additively, waits a delay, and fades
 * back in before removing itself. transitionTo creates a named GameObject holding this component
 * and refuses to make a second one while it exists. Start freezes time, spawns a fade layer and
 * tweens it to opaque using unscaled time. After onFadeIn, LateUpdate steps the LoadState machine
 * one state per frame: clearing old objects, loading, dropping old cameras, showing an optional
 * prefab, then waiting. The final tween ends in onFadeOut, which destroys the fade layer and this
 * object.
 */
using UnityEngine;

public class SceneFadeTransition : MonoBehaviour {
	/// <summary>
	/// The object name serves as both the lock against double transitions and the key that
	/// isTransitioning searches for.
	/// </summary>
	static string ObjectName = "transitioning scene";
	
	enum LoadState {
		Fading = 0,
		Destroy,
		WaitingForDestroy,
		Loading,
		LoadDone,
		DelayAfterLoad,
		Done,
	}
	LoadState mLoadState;

	ColorMesh mFadeObject;
	
	public float FadeInTime = 0.25f;
	public float FadeOutTime = 0.5f;

	public string LevelToLoad;
    public bool UseAdditive;

	public float DelayAfterLoad;
    public GameObject _prefabToShow = null;

	GameObject mUICamera = null;
	GameObject mBackgroundCam = null;

    float mTimeLeft;

	public static bool isTransitioning() {
		return GameObject.Find(ObjectName) != null;
	}

	public static SceneFadeTransition transitionTo(string levelName, bool useAdditive) {
        if(GameObject.Find(ObjectName) != null) {
            Debug.Log("trying to load scene twice!!");
            return null;
        }

		// The level and mode are assigned right after AddComponent, before Start runs, so Start
		// and LateUpdate see them.
		GameObject go = new GameObject(ObjectName);
        
		SceneFadeTransition sft = (SceneFadeTransition)go.AddComponent<SceneFadeTransition>();
		sft.LevelToLoad = levelName;
        sft.UseAdditive = useAdditive;
        
        return sft;
    }

	void Start() {
        // Freeze everything until new scene is shown.
        Time.timeScale = 0.0f;
        
		// The fade_layer prefab must carry a ColorMesh. It is scaled to ten times the screen
		// extents and placed 0.5 along z from its camera so that it covers the view.
		GameObject lyr = (GameObject)Instantiate(Resources.Load("fade_layer"));

		tk2dCamera cam = tk2dCamera.CameraForLayer(lyr.layer);
        
		lyr.transform.localScale = new Vector3(cam.ScreenExtents.width*10.0f,
		                                       cam.ScreenExtents.height*10.0f,
		                                       1.0f);

        lyr.transform.position = cam.transform.position + new Vector3(0.0f, 0.0f, 0.5f);
		mFadeObject = lyr.GetComponent<ColorMesh>();
		mFadeObject._color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
		mFadeObject.updateColors();

		// ignoretimescale is required because timeScale was just set to 0. The fade reaches full
		// opacity after FadeInTime and then calls onFadeIn.
		iTween.ValueTo(gameObject, iTween.Hash("time", FadeInTime,
		                                       "from", 0.0f,
		                                       "to", 1.0f,
		                                       "onupdate", "setAlpha",
		                                       "easetype", iTween.EaseType.easeInSine,
		                                       "oncomplete", "onFadeIn",
		                                       "onCompleteTarget", gameObject,
                                               "ignoretimescale", true));

        // Both the controller and the fade layer are marked to persist, so the black cover and the
        // state machine outlive the level load.
        StandardUtils.dontDestroyOnLoad(gameObject);
        StandardUtils.dontDestroyOnLoad(lyr);

        mLoadState = LoadState.Fading;
	}

	void setAlpha(float alpha) {
		mFadeObject.setAlpha(alpha);
	}

	void onFadeIn() {
        // Set the color to black, just in case it got rounded up to less.
        mFadeObject._color = new Color(0.0f, 0.0f, 0.0f, 1.0f);
        mFadeObject.updateColors();

		mLoadState = LoadState.Destroy;
	}

	void LateUpdate() {
		switch(mLoadState) {
			// An additive load does not unload the current scene, so the old objects are destroyed
			// by hand here; a normal load leaves that to the load itself.
			case LoadState.Destroy:
                // If we need to keep any object from destroying on transition, we do
                // StandardUtils.dontDestroyOnLoad() when creating it.
                if(UseAdditive) {
                    destroyAllObjects();
                }

				mLoadState = LoadState.WaitingForDestroy;
			
				break;

			case LoadState.WaitingForDestroy:
				//Do not load scene on the same frame as we destroy objects.
				mLoadState = LoadState.Loading;
				break;

			case LoadState.Loading:
                if(UseAdditive) {
                    LevelManager.getInstance().loadLevelAdditive(LevelToLoad);
                } else {
					LevelManager.getInstance().loadLevel(LevelToLoad);
                }
                
                // Time is set to 0 again after the load call so the newly loaded level stays
                // frozen until the delay ends.
                Time.timeScale = 0.0f;

				mLoadState = LoadState.LoadDone;
				break;

			case LoadState.LoadDone:
                // The cameras kept alive in destroyAllObjects are destroyed only now, a frame
                // after the new level was requested.
                if(UseAdditive) {
                    destroyUICameras();
                }

                mTimeLeft = DelayAfterLoad;
				mLoadState = LoadState.DelayAfterLoad;

                if(_prefabToShow != null) {
                    Instantiate(_prefabToShow);
                }

                break;
                
            case LoadState.DelayAfterLoad:
                // The delay counts down with tk2dUITime.deltaTime because game time is frozen. A
                // DelayAfterLoad of 0 passes on the first frame of this state.
                mTimeLeft -= tk2dUITime.deltaTime;
                if(mTimeLeft <= 0.0f) {

                    Time.timeScale = 1.0f;

                    // This tween has no ignoretimescale, so the fade-out runs on the game time
                    // that was just restored.
                    iTween.ValueTo(gameObject, iTween.Hash("time", FadeOutTime,
                                                           "from", 1.0f,
                                                           "to", 0.0f,
                                                           "onupdate", "setAlpha",
                                                           "easetype", iTween.EaseType.easeOutSine,
                                                           "oncomplete", "onFadeOut",
                                                           "onCompleteTarget", gameObject));

                    mLoadState = LoadState.Done;
                }
                break;
		}
	}
    
    /// <summary>
    /// Keeps the UI camera (from GameController if present, otherwise found by name) and the
    /// background camera, then destroys each root object still slated for unloading. Child objects
    /// are skipped because destroying a root also destroys its children. Finally, everything under
    /// the UI camera is cleared.
    /// </summary>
    void destroyAllObjects() {
		var gameCtrl = GameController.getInstance();
		if(gameCtrl != null) {
            mUICamera = GameController.getInstance()._UICamera.gameObject;
        } else {
            mUICamera = GameObject.Find("UICamera");
        }
        
        if(mUICamera != null) {
            StandardUtils.dontDestroyOnLoad(mUICamera);
        }

		mBackgroundCam = GameObject.Find("BackgroundCam");
		if(mBackgroundCam != null) {
			StandardUtils.dontDestroyOnLoad(mBackgroundCam);
		}

        GameObject[] allObjects = getAllSceneObjects();
        foreach(GameObject go in allObjects) {
            if(!StandardUtils.willDestroyOnLoad(go))
                continue;
    
            // Do not destroy children.
            if(go.transform.parent != null)
                continue;

            Destroy(go);
        }

        if(mUICamera != null) {
            for(int c = mUICamera.transform.childCount - 1; c >= 0; c--)
                Destroy(mUICamera.transform.GetChild(c).gameObject);
        }
    }

    /// <summary>
    /// Creates a temporary GameObject, moves it to the first sibling slot, and reports a prefab
    /// when the given object's root still has sibling index 0. The temporary object is destroyed
    /// afterwards.
    /// </summary>
    bool isPrefab(Transform This) {
        bool retVal = false;
        
        GameObject test = new GameObject();
        Transform newParent = This.root;
        test.transform.SetAsFirstSibling();
        if(newParent.GetSiblingIndex() == 0)
            retVal = true;

        Destroy(test);
        
        return retVal;
    }

    /// <summary>
    /// Active roots come from FindObjectsOfType. Resources.FindObjectsOfTypeAll also returns
    /// inactive objects and assets, so a root from that list is added only if it is not already
    /// listed, is inactive, and isPrefab rejects it.
    /// </summary>
    GameObject[] getAllSceneObjects() {
        var actualObjects = new System.Collections.Generic.List<GameObject>();
        
        // Find all game objects that do not have a parent (i.e. roots).
        GameObject[] allObjects = (GameObject[])FindObjectsOfType (typeof(GameObject));
        foreach(GameObject go in allObjects)
            if(go.transform.parent == null)
                actualObjects.Add(go);
        
        // Find inactive objects that do not have a parent.
        GameObject[] resources = (GameObject[])Resources.FindObjectsOfTypeAll (typeof(GameObject));
        
        foreach(GameObject go in resources) {
            // Skip objects with a parent, we'll get those through the roots.
            if(go.transform.parent != null)
                continue;

            // Skip if we already have it.
            bool skip = false;
            foreach(GameObject go2 in actualObjects) {
                if(go2.GetInstanceID() == go.GetInstanceID()) {
                    skip = true;
                    break;
                }
            }
            if(skip)
                continue;
            
            // Skip if active.
            if(go.activeSelf)
                continue;

            // And finally, skip prefabs.
            if(isPrefab(go.transform))
                continue;
            
            actualObjects.Add(go);
        }
        
        return actualObjects.ToArray();
    }

    void destroyUICameras() {
		if(mUICamera != null) {
			Destroy(mUICamera);
			mUICamera = null;
		}
		
		if(mBackgroundCam != null) {
			Destroy(mBackgroundCam);
			mBackgroundCam = null;
		}
    }

    /// <summary>
    /// Once this object is destroyed, isTransitioning returns false and a new transition can start.
    /// </summary>
    void onFadeOut() {
		Destroy(mFadeObject.gameObject);
		Destroy(gameObject);
	}
}
