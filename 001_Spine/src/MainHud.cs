using UnityEngine;


public class MainHud : MonoBehaviour 
{
	public NumberLabel _coinsLabel;

    private GameObject mDebugInfoObj;
    private static bool mShowDebugInfo = false;
    
    public static void createHud(tk2dCamera uiCamera)
    {
        GameObject hudAnchorNode = new GameObject();
        hudAnchorNode.transform.parent = uiCamera.transform;
        // The local z is the negative of the camera's world z, which puts the node at world z 0
        // when the camera is neither rotated nor scaled.
        hudAnchorNode.transform.localPosition = new Vector3(0, 0, -uiCamera.transform.position.z);
        
        tk2dCameraAnchor anchor = hudAnchorNode.AddComponent<tk2dCameraAnchor>();
        anchor.AnchorPoint = tk2dBaseSprite.Anchor.UpperCenter;
        anchor.AnchorCamera = uiCamera.GetComponent<Camera>();
        // Places the anchor immediately, so the HUD attached next is positioned in this frame.
        anchor.ForceUpdateTransform();
        
        GameObject hudObj = (GameObject)Object.Instantiate(Resources.Load("main_hud"));
        hudObj.transform.parent = hudAnchorNode.transform;
        hudObj.transform.localPosition = Vector3.zero;
    }

    private void createDebugDisplay(tk2dCamera uiCamera)
    {
        GameObject hudAnchorNode = new GameObject();
        hudAnchorNode.transform.parent = uiCamera.transform;
        hudAnchorNode.transform.localPosition = new Vector3(0, 0, -uiCamera.transform.position.z);
        
        tk2dCameraAnchor anchor = hudAnchorNode.AddComponent<tk2dCameraAnchor>();
        anchor.AnchorPoint = tk2dBaseSprite.Anchor.LowerCenter;
        anchor.AnchorCamera = uiCamera.GetComponent<Camera>();
        anchor.AnchorOffsetPixels = new Vector2(0, 35);
        anchor.ForceUpdateTransform();        
        
        // Clones the coin label to reuse its text style, then removes NumberLabel so only the
        // plain text mesh stays (Destroy takes effect at the end of the frame).
        GameObject debugObj = (GameObject)Object.Instantiate(_coinsLabel.gameObject);
        Destroy(debugObj.GetComponent<NumberLabel>());
        debugObj.transform.parent = hudAnchorNode.transform;
        debugObj.transform.localPosition = Vector3.zero;
        debugObj.transform.localScale = new Vector3(0.8f, 0.8f, 1);

        tk2dTextMesh textMesh = debugObj.GetComponent<tk2dTextMesh>();
        // Raises the cloned character limit so longer level names fit.
        textMesh.maxChars = 100;
        textMesh.text = LevelManager.getInstance().getCurrentLevelName();
        textMesh.Commit();

        mDebugInfoObj = debugObj;
        // Follows the static flag, so a display created from Start matches the last toggle.
        mDebugInfoObj.SetActive(mShowDebugInfo);
    }
    
	private void Start() 
	{
		_coinsLabel.setPrefix("$");
		_coinsLabel.setValue(BankManager.getInstance().getAvailableCoins(), true);
		
		BankManager.getInstance().onCoinAmountChanged += onCoinAmountChanged;


        if (mShowDebugInfo)
        {
            createDebugDisplay(GameController.getInstance()._UICamera.GetComponent<tk2dCamera>());
        }
	}
	
	private void OnDestroy()
	{
		BankManager.getInstance().onCoinAmountChanged -= onCoinAmountChanged;
	}
	
	private void onCoinAmountChanged()
	{
		_coinsLabel.setValue(BankManager.getInstance().getAvailableCoins());
	}

    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.I))
        {
            // Static, so the choice carries over to HUDs created later.
            mShowDebugInfo = !mShowDebugInfo;

            // The display is created the first time it is switched on; later presses only activate
            // or deactivate it.
            if (mShowDebugInfo && mDebugInfoObj == null)
            {
                createDebugDisplay(tk2dCamera.CameraForLayer(_coinsLabel.gameObject.layer));
            }

            if (mDebugInfoObj != null)
            {
                mDebugInfoObj.SetActive(mShowDebugInfo);
            }
        }
    }
}
