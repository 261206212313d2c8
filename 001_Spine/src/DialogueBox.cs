using UnityEngine;
using System;

/// <summary>
/// View of one dialogue row (prefab "dialogue_box"): speaker name, portrait and text, the text
/// typed in letter by letter as TypeMachineText does. It hangs at the top or bottom of the UI
/// camera and closes on MenuYes or MenuSkipDialog, or Fire when the row says closewithfire.
/// </summary>
public class DialogueBox : MonoBehaviour {

	public tk2dTextMesh _name;
	public tk2dTextMesh _text;
	public tk2dSprite _characterSprite;

	public float CharactersPerSecond = 60.0f;
	// Distance of the box from the screen edge it is anchored to.
	public float ScreenOffset = 0.75f;

	public Action<DialogueBox> onClosed;

	private string mDialogueId;
	private bool mCloseWithFire;
	private bool mTyping;
	private float mElapsedTime;
	private int mShownFrame;
	private GameObject mAnchorObject;

	public string getDialogueId() {
		return mDialogueId;
	}

	/// <summary>
	/// The row's placement "top" puts the box at the top of the screen, anything else at the
	/// bottom. The text is the language entry of the row's block id.
	/// </summary>
	public void show(SpreadsheetDialoguesData data) {
		mDialogueId = data.Dialogueid;
		mCloseWithFire = data.Closewithfire;

		setText(_name, data.Charactername);
		setText(_text, LanguageManager.getInstance().getText(data.Block));
		// Every letter starts hidden.
		_text.setMeshAlpha(0, 0.0f);
		mTyping = true;
		mElapsedTime = 0.0f;

		bool hasSprite = !string.IsNullOrEmpty(data.Charactersprite);
		_characterSprite.gameObject.SetActive(hasSprite);
		if(hasSprite) {
			_characterSprite.SetSprite(data.Charactersprite);
		}

		if(data.Placement == "top") {
			attachToUICamera(tk2dBaseSprite.Anchor.UpperCenter, -ScreenOffset);
		} else {
			attachToUICamera(tk2dBaseSprite.Anchor.LowerCenter, ScreenOffset);
		}

		mShownFrame = Time.frameCount;
	}

	/// <summary>
	/// Destroys the box without reporting a close.
	/// </summary>
	public void hide() {
		enabled = false;
		Destroy(mAnchorObject != null ? mAnchorObject : gameObject);
	}

	private void setText(tk2dTextMesh textMesh, string text) {
		textMesh.maxChars = Mathf.Max(textMesh.maxChars, text.Length);
		textMesh.text = text;
		textMesh.Commit();
	}

	private void attachToUICamera(tk2dBaseSprite.Anchor anchorPoint, float yOffset) {
		tk2dCamera camera = tk2dCamera.CameraForLayer(gameObject.layer);
		if(camera == null) {
			return;
		}

		mAnchorObject = new GameObject("DialogueAnchor");
		mAnchorObject.transform.parent = camera.transform;
		mAnchorObject.transform.localPosition = new Vector3(0, 0, 1.0f);
		tk2dCameraAnchor cameraAnchor = mAnchorObject.AddComponent<tk2dCameraAnchor>();
		cameraAnchor.AnchorPoint = anchorPoint;
		cameraAnchor.AnchorCamera = camera.GetComponent<Camera>();
		cameraAnchor.ForceUpdateTransform();

		transform.parent = mAnchorObject.transform;
		transform.localPosition = new Vector3(0, yOffset, 0);
	}

	private void Update() {
		if(mTyping) {
			// UI time, so the text keeps typing while the game is paused.
			mElapsedTime += tk2dUITime.deltaTime;
			updateText();
		}

		// The press that closed the previous row (and opened this one) does not close this one too.
		if(Time.frameCount == mShownFrame) {
			return;
		}

		InputManager input = InputManager.getInstance();
		if(input.getButtonDown(ButtonType.MenuYes) || input.getButtonDown(ButtonType.MenuSkipDialog)
		   || (mCloseWithFire && input.getButtonDown(ButtonType.Fire))) {
			close();
		}
	}

	private void updateText() {
		int length = _text.text.Length;
		float totalChars = CharactersPerSecond * mElapsedTime;
		if(totalChars >= length) {
			_text.setMeshAlpha(length, 1.0f);
			mTyping = false;
		} else {
			// The letter now appearing gets the fractional part as its alpha.
			_text.setMeshAlpha(Mathf.FloorToInt(totalChars), totalChars - Mathf.Floor(totalChars));
		}
	}

	private void close() {
		enabled = false;
		if(onClosed != null) {
			onClosed(this);
		}
		hide();
	}
}
