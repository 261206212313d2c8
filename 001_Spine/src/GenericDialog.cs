/*
 * Builds a modal, screen-centred dialog with a title, a text and up to two buttons, and animates
 * it in and out. Callers call createGenericDialog, then setGreenButton or setRedButton as needed,
 * then show, because show lays out only the buttons that exist at that moment. A small state
 * machine tracks the animations: iTween completion callbacks move it to Showing and Left. Only
 * Showing accepts keyboard or gamepad confirm and cancel. Left destroys the object on the next
 * Update after onDialogDismissed has fired.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GenericDialog : MonoBehaviour {
    public GameObject _parentNode;
    public ColorMesh _backLayer;
    public tk2dSlicedSprite _background;
    public tk2dTextMesh _title;
    public tk2dTextMesh _text;

    public GameObject _greenButtonPrefab;
    public GameObject _redButtonPrefab;

    public Action<GenericDialog> onDialogDismissed;
    public Action<GenericDialog> onGreenButtonClick;
    public Action<GenericDialog> onRedButtonClick;

    public float EnterTime = 0.5f;
    public float LeaveTime = 0.25f;
    public float BackgroundMaxAlpha = 0.6f;

    private DialogState mDialogState;
    private GenericDialogButton mGreenButton;
    private GenericDialogButton mRedButton;
    private enum DialogState { Entering, Showing, Leaving, Left };

    /// <summary>
    /// Parents the dialog to a new MiddleCenter camera anchor two units in front of the tk2d camera
    /// for its layer. ForceUpdateTransform positions the anchor before the dialog is attached at
    /// zero offset, so it appears in the screen centre.
    /// </summary>
    public static GenericDialog createGenericDialog(string titleId, string textId) {
        GameObject camAnchorObj = (GameObject)GameObject.Instantiate((GameObject)Resources.Load("generic_dialog"));
        tk2dCamera cam = tk2dCamera.CameraForLayer(camAnchorObj.layer);
        GameObject anchorObj = new GameObject();
        anchorObj.transform.parent = cam.transform;
        anchorObj.transform.localPosition = new Vector3(0.0f, 0.0f, 2.0f);

        tk2dCameraAnchor camAnchor = anchorObj.AddComponent<tk2dCameraAnchor>();
        camAnchor.AnchorPoint = tk2dBaseSprite.Anchor.MiddleCenter;
        camAnchor.AnchorCamera = cam.GetComponent<Camera>();
        camAnchor.ForceUpdateTransform();

        camAnchorObj.transform.parent = anchorObj.transform;
        camAnchorObj.transform.localPosition = Vector3.zero;
        camAnchorObj.SetActive(true);

        GenericDialog dialog = camAnchorObj.GetComponent<GenericDialog>();
        dialog.initialize(titleId, textId);

        return dialog;
    }

    /// <summary>
    /// Title and text are localisation ids resolved through LanguageManager, not literal strings.
    /// </summary>
    private void initialize(string titleId, string textId) {
        LanguageManager languageManager = LanguageManager.getInstance();
        _title.text = languageManager.getText(titleId);
        _text.text = languageManager.getText(textId);
    }

    /// <summary>
    /// The click handler closes the dialog after the caller's onGreenButtonClick runs.
    /// </summary>
    public void setGreenButton(string textId) {
        mGreenButton = addButton(_greenButtonPrefab, textId);
        tk2dUIItem button = mGreenButton.GetComponent<tk2dUIItem>();
        button.OnClick += onGreenButtonPressed;
    }

    public void setRedButton(string textId) {
        mRedButton = addButton(_redButtonPrefab, textId);
        tk2dUIItem button = mRedButton.GetComponent<tk2dUIItem>();
        button.OnClick += onRedButtonPressed;
    }

    /// <summary>
    /// Buttons are parented to _parentNode so they scale with the dialog's enter and leave
    /// animation.
    /// </summary>
    private GenericDialogButton addButton(GameObject prefab, string textId) {
        GameObject buttonObject = (GameObject)GameObject.Instantiate(prefab);
        buttonObject.transform.parent = _parentNode.transform;
        GenericDialogButton dialogButton = buttonObject.GetComponent<GenericDialogButton>();
        dialogButton.setText(LanguageManager.getInstance().getText(textId));
        return dialogButton;
    }

    /// <summary>
    /// Converts the background's sprite dimensions into local units with texelSize, then splits
    /// that width equally between buttons. For example, a width of 4 with two buttons gives
    /// buttonWidth 2 and centres at -1 and 1. Buttons sit one button height above the bottom edge,
    /// and z -0.5 puts them in front.
    /// </summary>
    public void show() {
        Vector2 size = _background.dimensions;
        size.x *= _background.GetCurrentSpriteDef().texelSize.x;
        size.y *= _background.GetCurrentSpriteDef().texelSize.y;

        bool gamepadEnabled = InputManager.getInstance().isGamepadAttached();

        List<GenericDialogButton> buttons = new List<GenericDialogButton>();
        if (mGreenButton != null) buttons.Add(mGreenButton);
        if (mRedButton != null) buttons.Add(mRedButton);

        int buttonsCount = buttons.Count;
        if (buttonsCount > 0) {
            float buttonWidth = size.x / buttonsCount;
            float xOffset = -size.x * 0.5f + buttonWidth * 0.5f;
            float yOffset = -size.y * 0.5f + buttons[0].getSize().y;

            for (int i = 0; i < buttonsCount; ++i) {
                buttons[i].transform.localPosition = new Vector3(xOffset + buttonWidth * i, yOffset, -0.5f);
                buttons[i].setGamepad(gamepadEnabled);
            }
        }

        mDialogState = DialogState.Entering;
        // Starting at zero scale lets the elastic tween pop the dialog in. The back layer is
        // scaled up to cover the screen and faded from transparent black.
        _parentNode.transform.localScale = new Vector3(0.0f, 0.0f, 1.0f);
        _backLayer.transform.localScale = new Vector3(100.0f, 100.0f, 1.0f);
        _backLayer._color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        _backLayer.updateColors();

        // ignoretimescale lets the dialog animate even when the game's time scale is 0.
        // setBackAlpha and onEntered are called by name through iTween, so renaming them breaks
        // the tween.
        iTween.ValueTo(gameObject, iTween.Hash("time", EnterTime, "from", 0.0f, "to", BackgroundMaxAlpha, "onupdate", "setBackAlpha",
                "easetype", iTween.EaseType.easeOutSine, "ignoretimescale", true));
        iTween.ScaleTo(_parentNode, iTween.Hash("scale", Vector3.one, "time", EnterTime, "easetype", iTween.EaseType.easeOutElastic,
                "oncomplete", "onEntered", "oncompletetarget", gameObject, "ignoretimescale", true));
    }

    private void setBackAlpha(float alpha) {
        _backLayer.setAlpha(alpha);
    }

    /// <summary>
    /// Mirrors show with shorter, non-elastic tweens; onLeft runs by name when the scale reaches
    /// zero.
    /// </summary>
    private void leave() {
        mDialogState = DialogState.Leaving;
        iTween.ValueTo(gameObject, iTween.Hash("time", LeaveTime, "from", BackgroundMaxAlpha, "to", 0.0f, "onupdate", "setBackAlpha",
                "easetype", iTween.EaseType.easeInSine, "ignoretimescale", true));
        iTween.ScaleTo(_parentNode, iTween.Hash("scale", new Vector3(0.0f, 0.0f, 1.0f), "time", LeaveTime,
                "oncomplete", "onLeft", "oncompletetarget", gameObject, "ignoretimescale", true));
    }

    private void onEntered() {
        mDialogState = DialogState.Showing;
    }

    /// <summary>
    /// The object is not destroyed here but on the next Update in the Left state, after the
    /// dismissal callback has run.
    /// </summary>
    private void onLeft() {
        mDialogState = DialogState.Left;
        if (onDialogDismissed != null) onDialogDismissed(this);
    }

    /// <summary>
    /// The caller's callback runs before the leave animation starts.
    /// </summary>
    private void onGreenButtonPressed() {
        if (onGreenButtonClick != null) onGreenButtonClick(this);
        leave();
    }

    private void onRedButtonPressed() {
        if (onRedButtonClick != null) onRedButtonClick(this);
        leave();
    }

    private void Update() {
        switch (mDialogState) {
            case DialogState.Entering: {
                break;
            }
            case DialogState.Showing: {
                InputManager input = InputManager.getInstance();

                // Confirm is checked before cancel, so if both are pressed in one frame only the
                // green action runs.
                if (mGreenButton != null && input.getButtonDown(ButtonType.MenuYes)) {
                    onGreenButtonPressed();
                }
                else if (mRedButton != null && input.getButtonDown(ButtonType.MenuNo)) {
                    onRedButtonPressed();
                }
                break;
            }
            case DialogState.Leaving: {
                break;
            }
            case DialogState.Left: {
                Destroy(gameObject);
                break;
            }
        }
    }
}
