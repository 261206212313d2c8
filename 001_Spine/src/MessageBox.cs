/*
 * Shows a modal popup with text and a row of buttons in front of a dimming layer, animated in and
 * out with iTween, and runs the chosen button's callback only after the close animation ends.
 * Callers Create the box, add buttons, then call Show. A click, a mapped input button from any
 * player, or the back key all go through leave, which animates the box out and ends in onEnd
 * destroying the box and its fade layer. A static wait dialog reuses the same flow with no
 * buttons.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MessageBox : MonoBehaviour
{
    public AudioClip _popupSound;
    public ColorMesh _background;
    public tk2dTextMesh _text;
    public float _bottomOffset = 0.1f;

    /// <summary>
    /// This tween name is shared by the show and fade tweens so that leave can stop them by name.
    /// </summary>
    private string mActionName = "action_move";

    private class ButtonInfo
    {
        public GameObject obj;
        public Action callback;
        public int buttonType;

        public ButtonInfo(GameObject obj, Action callback, int buttonType)
        {
            this.obj = obj;
            this.callback = callback;
            this.buttonType = buttonType;
        }
    }

    private List<ButtonInfo> mButtons = new List<ButtonInfo>();
    /// <summary>
    /// Holds the index of the pressed button, or -1 when the box was closed by back, in which case
    /// no callback runs.
    /// </summary>
    private int mButtonIndex = -1;

    private static MessageBox mWaitDialog = null;

    public static MessageBox Create(string text)
    {
        GameObject mb = (GameObject)GameObject.Instantiate(Resources.Load("MessageBox"));
        MessageBox mbComp = mb.GetComponent<MessageBox>();

        // Parented to the camera that renders the prefab's layer, then placed 5 units along that
        // camera's local z.
        mb.transform.parent = tk2dCamera.CameraForLayer(mb.layer).GetComponent<Camera>().transform;
        mb.transform.localPosition = new Vector3(0.0f, 0.0f, 5.0f);

        mbComp._text.text = text;
        mbComp._text.Commit();

        return mbComp;
    }

    public static void ShowWaitDialog()
    {
        // Any previous wait dialog is closed first, so at most one is tracked at a time.
        HideWaitDialog();
        mWaitDialog = MessageBox.Create(LanguageManager.getInstance().getText("wait_dialog_text"));
        mWaitDialog.Show();
    }

    public static void HideWaitDialog()
    {
        if (mWaitDialog != null)
        {
            mWaitDialog.leave();
            mWaitDialog = null;
        }
    }

    private void OnDestroy()
    {
        // Unregisters the back handler however the box ends up destroyed.
        BackManager.RemoveTarget(OnBackPressed);
        iTween.Stop(gameObject);
    }

    public void AddButton(string text, Action callback, int buttonType = -1)
    {
        GameObject btn = (GameObject)GameObject.Instantiate(Resources.Load("StretchableButton"));
        StretchableButton btncomp = btn.GetComponent<StretchableButton>();
        btncomp.setText(text);
        AddButton(btn, callback, buttonType);
    }

    public void AddButton(GameObject btn, Action callback, int buttonType = -1)
    {
        // The name stores the button's list index and OnButtonPress parses it back; the third
        // button is named "2".
        btn.name = mButtons.Count.ToString();
        btn.transform.parent = transform;
        btn.transform.localScale = Vector3.one;
        btn.GetComponent<tk2dUIItem>().OnClickUIItem += OnButtonPress;

        ButtonInfo info = new ButtonInfo(btn, callback, buttonType);
        mButtons.Add(info);
    }

    public void Show()
    {
        transform.localScale = Vector3.zero;

        // Buttons share 80% of the background width in equal slots centred on zero; a width of 10
        // with two buttons gives slots of 4 at x = -2 and x = 2. The row sits _bottomOffset above
        // the background's bottom edge.
        float totalWidth = _background.transform.localScale.x * 0.8f;
        float buttonWidth = totalWidth / mButtons.Count;
        Vector2 offset = new Vector2((-buttonWidth * mButtons.Count + buttonWidth) * 0.5f, -(_background.transform.localScale.y * 0.5f) + _bottomOffset);
        float maxWidth = 0.0f;
        foreach (ButtonInfo info in mButtons)
        {
            info.obj.transform.localPosition = offset;
            offset.x += buttonWidth;

            StretchableButton button = info.obj.GetComponent<StretchableButton>();
            if (button != null)
            {
                maxWidth = Mathf.Max(maxWidth, button.getWidth());
            }
        }
        // A second pass widens every stretchable button to match the widest one.
        foreach (ButtonInfo info in mButtons)
        {
            StretchableButton button = info.obj.GetComponent<StretchableButton>();
            if (button != null)
            {
                button.setMinimumWidth(maxWidth);
            }
        }

        iTween.ScaleTo(gameObject, iTween.Hash(
            "name", mActionName,
            "scale", Vector3.one,
            "time", 0.5f,
            "easetype", iTween.EaseType.easeOutElastic,
            "ignoretimescale", true));

        // The fade layer starts at zero alpha, is scaled to the full screen extent, and sits 1
        // unit behind the box on z; its ColorMesh builds its mesh with that colour in Start.
        GameObject fadeObject = (GameObject)GameObject.Instantiate(Resources.Load("fade_layer"));
        Rect rect = tk2dCamera.CameraForLayer(fadeObject.layer).ScreenExtents;
        fadeObject.transform.position = gameObject.transform.position + new Vector3(0.0f, 0.0f, 1.0f);
        fadeObject.transform.localScale = new Vector3(rect.width, rect.height, 1.0f);
        mFadeObject = fadeObject.GetComponent<ColorMesh>();
        mFadeObject._color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        mFadeObject.updateColors();

        // Fades the backdrop to 0.4 alpha through setAlpha callbacks; ignoretimescale keeps both
        // tweens running while game time is paused or scaled.
        iTween.ValueTo(gameObject, iTween.Hash(
            "name", mActionName,
            "time", 0.25f,
            "from", 0.0f,
            "to", 0.4f,
            "onupdate", "setAlpha",
            "easetype", iTween.EaseType.easeOutSine,
            "ignoretimescale", true));

        BackManager.AddTarget(OnBackPressed);

        if (_popupSound != null)
        {
            AudioManager.playOneShot(_popupSound);
        }
    }

    void Update()
    {
        InputManager input = InputManager.getInstance();
        int maxPlayers = PlayerManager.getMaxPlayerCount();
        foreach (ButtonInfo info in mButtons)
        {
            for (int a = 0; a < maxPlayers; ++a)
            {
                // Only buttons with a non-negative buttonType respond, and the break stops
                // checking further players once one has pressed.
                if (info.buttonType >= 0 && input.getButtonDown(a, (ButtonType)info.buttonType))
                {
                    OnButtonPress(info.obj.GetComponent<tk2dUIItem>());
                    break;
                }
            }
        }
    }

    private void setAlpha(float alpha)
    {
        mFadeObject.setAlpha(alpha);
    }

    private void OnBackPressed()
    {
        mButtonIndex = -1;
        leave();
    }

    private void OnButtonPress(tk2dUIItem item)
    {
        mButtonIndex = int.Parse(item.gameObject.name);
        leave();
    }

    private void invoke(Action action)
    {
        if (action != null)
        {
            action();
        }
    }

    private void onEnd()
    {
        // The callback runs before this box and its fade layer are destroyed.
        if (mButtonIndex >= 0)
        {
            invoke(mButtons[mButtonIndex].callback);
        }

        iTween.Stop(gameObject);
        DestroyObject(mFadeObject.gameObject);
        DestroyObject(gameObject);
        mFadeObject = null;
    }

    private void leave()
    {
        // Disabling the UI items blocks further clicks during the close animation.
        tk2dUIItem[] buttons = gameObject.GetComponentsInChildren<tk2dUIItem>();
        foreach (tk2dUIItem button in buttons)
        {
            button.enabled = false;
        }

        // Stops any unfinished show tweens so they do not fight the close tweens.
        iTween.StopByName(gameObject, mActionName);
        iTween.ScaleTo(gameObject, iTween.Hash(
            "scale", Vector3.zero,
            "time", 0.25f,
            "easetype", iTween.EaseType.easeInOutExpo,
            "ignoretimescale", true));

        // Fades from the current alpha, which may still be partway through the fade-in, and calls
        // onEnd when done.
        iTween.ValueTo(gameObject, iTween.Hash(
            "name", mActionName,
            "time", 0.25f,
            "from", mFadeObject._color.a,
            "to", 0.0f,
            "onupdate", "setAlpha",
            "easetype", iTween.EaseType.easeInOutSine,
            "oncomplete", "onEnd",
            "onCompleteTarget", gameObject,
            "ignoretimescale", true));
    }
    
    private ColorMesh mFadeObject;
}
