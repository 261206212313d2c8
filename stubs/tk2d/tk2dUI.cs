// Replaces 2D Toolkit: UI items, item controls, scrollbar, scrollable area, text input, drop-down
// menu and tk2dUITime. Nothing is drawn and there is no pointer hit test: the host and tests
// press items with tk2dUIItem.SimulateClick().
using System;
using System.Collections.Generic;
using UnityEngine;

public static class tk2dUITime
{
    // Runs while Time.timeScale is 0 (paused menus).
    public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}

public class tk2dUIItem : MonoBehaviour
{
    public event Action OnDown, OnUp, OnClick, OnRelease, OnHoverOver;
    public event Action<tk2dUIItem> OnClickUIItem;

    // Messages sent, with this item as argument, to sendMessageTarget (scene wiring).
    public GameObject sendMessageTarget;
    public string SendMessageOnDownMethodName = "";
    public string SendMessageOnUpMethodName = "";
    public string SendMessageOnClickMethodName = "";
    public string SendMessageOnReleaseMethodName = "";

    public Transform[] editorExtraBounds = new Transform[0];
    public Transform[] editorIgnoreBounds = new Transform[0];

    // Raised on every press of any item (a focused text input lets go of its focus).
    internal static event Action<tk2dUIItem> AnyPress;

    // A press and release over the item: down, up, click, release. Disabled items do not react.
    public void SimulateClick()
    {
        if (!isActiveAndEnabled) return;
        if (AnyPress != null) AnyPress(this);
        Raise(OnDown, SendMessageOnDownMethodName);
        Raise(OnUp, SendMessageOnUpMethodName);
        Raise(OnClick, SendMessageOnClickMethodName);
        if (OnClickUIItem != null && isActiveAndEnabled) OnClickUIItem(this);
        Raise(OnRelease, SendMessageOnReleaseMethodName);
    }

    void Raise(Action e, string method)
    {
        if (!isActiveAndEnabled) return;
        if (e != null) e();
        if (sendMessageTarget != null && !string.IsNullOrEmpty(method)) sendMessageTarget.SendMessage(method, this, SendMessageOptions.RequireReceiver);
    }
}

public class tk2dUIBaseItemControl : MonoBehaviour
{
    public tk2dUIItem uiItem;
}

public class tk2dUIScrollbar : MonoBehaviour
{
    [SerializeField] float percent;
    public event Action<tk2dUIScrollbar> OnScroll;

    public float Value
    {
        get { return percent; }
        set
        {
            value = Mathf.Clamp01(value);
            if (value == percent) return;
            percent = value;
            if (OnScroll != null) OnScroll(this);
        }
    }
}

// Moves contentContainer along its axis by Value (0..1) of the length that does not fit.
public class tk2dUIScrollableArea : MonoBehaviour
{
    public enum Axes { XAxis, YAxis }

    public GameObject contentContainer;
    public Axes scrollAxes = Axes.YAxis;
    [SerializeField] float contentLength = 1f;
    [SerializeField] float visibleAreaLength = 1f;
    [SerializeField] float percent;
    [SerializeField] List<float> stopPoints = new List<float>();
    [NonSerialized] Vector3? mContentStart;

    public float ContentLength { get { return contentLength; } set { contentLength = value; UpdateContent(); } }
    public float VisibleAreaLength { get { return visibleAreaLength; } set { visibleAreaLength = value; UpdateContent(); } }
    public float Value { get { return percent; } set { percent = Mathf.Clamp01(value); UpdateContent(); } }

    // A content position (distance along the axis) that setPosition can scroll to.
    public void AddStopPoint(float point) { stopPoints.Add(point); }

    // Scrolls so that stop point index comes where the first one is.
    public void setPosition(int index)
    {
        if (index < 0 || index >= stopPoints.Count) return;
        float room = contentLength - visibleAreaLength;
        Value = room > 0f ? (stopPoints[index] - stopPoints[0]) / room : 0f;
    }

    void Awake() { if (contentContainer != null) mContentStart = contentContainer.transform.localPosition; }

    void UpdateContent()
    {
        if (contentContainer == null) return;
        if (mContentStart == null) mContentStart = contentContainer.transform.localPosition;
        float scroll = Mathf.Max(0f, contentLength - visibleAreaLength) * percent;
        Vector3 p = mContentStart.Value;
        if (scrollAxes == Axes.XAxis) p.x -= scroll; else p.y += scroll;
        contentContainer.transform.localPosition = p;
    }
}

// Takes focus when selectionBtn is clicked and loses it on a press of another item or on Enter;
// while focused it types Input.inputString ('\b' erases).
public class tk2dUITextInput : MonoBehaviour
{
    public tk2dUIItem selectionBtn;
    public tk2dTextMesh inputLabel;
    public tk2dTextMesh emptyDisplayLabel;   // shown while the text is empty and not focused
    public string emptyDisplayText = "";
    public int maxCharacterLength = 30;
    [SerializeField] string text = "";
    [NonSerialized] bool mFocus;

    public event Action<tk2dUITextInput> OnSelected, OnDeselected;

    public bool IsFocus { get { return mFocus; } }
    public string Text
    {
        get { return text; }
        set { value = value ?? ""; text = value.Length > maxCharacterLength ? value.Substring(0, maxCharacterLength) : value; ShowText(); }
    }

    public void SetFocus(bool focus)
    {
        if (focus == mFocus) return;
        mFocus = focus;
        ShowText();
        if (focus) { if (OnSelected != null) OnSelected(this); }
        else if (OnDeselected != null) OnDeselected(this);
    }

    protected virtual void Awake()
    {
        if (selectionBtn == null) selectionBtn = GetComponent<tk2dUIItem>();
        if (emptyDisplayLabel != null && !string.IsNullOrEmpty(emptyDisplayText)) { emptyDisplayLabel.text = emptyDisplayText; emptyDisplayLabel.Commit(); }
        ShowText();
    }

    void OnEnable()
    {
        if (selectionBtn != null) selectionBtn.OnClick += Focus;
        tk2dUIItem.AnyPress += OnAnyPress;
    }

    void OnDisable()
    {
        if (selectionBtn != null) selectionBtn.OnClick -= Focus;
        tk2dUIItem.AnyPress -= OnAnyPress;
        mFocus = false;
    }

    void Focus() { SetFocus(true); }

    void OnAnyPress(tk2dUIItem item) { if (this != null && item != selectionBtn) SetFocus(false); }

    void Update()
    {
        if (!mFocus) return;
        string typed = text;
        foreach (char c in Input.inputString)
        {
            if (c == '\b') { if (typed.Length > 0) typed = typed.Substring(0, typed.Length - 1); }
            else if (c == '\n' || c == '\r') { Text = typed; SetFocus(false); return; }
            else if (c != '\t' && c != (char)27) typed += c;
        }
        if (typed != text) Text = typed;
    }

    void ShowText()
    {
        if (inputLabel != null) { inputLabel.text = text; inputLabel.Commit(); }
        if (emptyDisplayLabel != null) emptyDisplayLabel.gameObject.SetActive(text.Length == 0 && !mFocus);
    }
}

// The open list of choices is art only: the host or a test picks with Index.
public class tk2dUIDropDownMenu : MonoBehaviour
{
    public tk2dTextMesh selectedTextMesh;
    [SerializeField] List<string> itemList = new List<string>();
    [SerializeField] int index;

    public List<string> ItemList { get { return itemList; } set { itemList = value; } }
    public int Index
    {
        get { return index; }
        set
        {
            index = Mathf.Clamp(value, 0, Mathf.Max(0, itemList.Count - 1));
            if (selectedTextMesh != null) { selectedTextMesh.text = index < itemList.Count ? itemList[index] : ""; selectedTextMesh.Commit(); }
        }
    }

    public void UpdateList() { Index = index; }
}
