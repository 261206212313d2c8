using UnityEngine;

public class ScreenshotManager : MonoBehaviour {
	public string _prefix = "screenshot_";
	public KeyCode _keyCode = KeyCode.O;

	static int mNumber = 0;

	void Start() {
        // To avoid creating multiple of these objects, in case the scene with it gets created again.
		if(GameObject.Find("ScreenshotManager") != null) {
			gameObject.name = "ss";
			Destroy(gameObject);
		} else {
			gameObject.name = "ScreenshotManager";
		}
	}

	void Update() {
		if(Input.GetKeyDown(_keyCode)) {
			// The counter is static, so numbering continues across scene reloads but restarts each
			// run, overwriting earlier files.
			Application.CaptureScreenshot(_prefix + mNumber + ".png");
			mNumber++;
		}
	}
}
