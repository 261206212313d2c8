// Replaces 2D Toolkit: tk2dCamera, tk2dCameraAnchor, tk2dPixelPerfectHelper. An orthographic
// tk2d camera shows its native resolution (pixels of 1 / orthographicPixelsPerMeter units)
// divided by its zoom, centred on itself, and sets its Camera's orthographic size to match.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class tk2dCameraSettings
{
    public float orthographicPixelsPerMeter = 100f;
    public Rect rect = new Rect(0f, 0f, 1f, 1f);
}

[RequireComponent(typeof(Camera))]
public class tk2dCamera : MonoBehaviour
{
    public int nativeResolutionWidth = 960;
    public int nativeResolutionHeight = 640;
    [SerializeField] tk2dCameraSettings cameraSettings = new tk2dCameraSettings();
    [SerializeField] float zoomFactor = 1f;

    public tk2dCameraSettings CameraSettings { get { return cameraSettings; } }
    public Camera ScreenCamera { get { return GetComponent<Camera>(); } }
    public float ZoomFactor { get { return zoomFactor; } set { zoomFactor = value; UpdateCameraMatrix(); } }

    // The visible area in world units, relative to the camera's position.
    public Rect ScreenExtents
    {
        get
        {
            float unit = GetSizeAtDistance(0f) / zoomFactor;
            float w = nativeResolutionWidth * unit, h = nativeResolutionHeight * unit;
            return new Rect(-w * 0.5f, -h * 0.5f, w, h);
        }
    }

    // World units of one native pixel (orthographic: the same at any distance).
    public float GetSizeAtDistance(float distance) { return 1f / cameraSettings.orthographicPixelsPerMeter; }

    public void UpdateCameraMatrix()
    {
        Camera cam = GetComponent<Camera>();
        if (cam == null) return;
        cam.orthographic = true;
        cam.orthographicSize = ScreenExtents.height * 0.5f;
    }

    static readonly List<tk2dCamera> sEnabled = new List<tk2dCamera>();

    void Awake() { UpdateCameraMatrix(); }
    void OnEnable() { sEnabled.Add(this); }
    void OnDisable() { sEnabled.Remove(this); }
    void LateUpdate() { UpdateCameraMatrix(); }

    // The first enabled tk2d camera whose Camera renders that layer.
    public static tk2dCamera CameraForLayer(int layer)
    {
        sEnabled.RemoveAll(c => c == null);
        foreach (tk2dCamera c in sEnabled)
        {
            Camera cam = c.GetComponent<Camera>();
            if (cam != null && (cam.cullingMask & (1 << layer)) != 0) return c;
        }
        return null;
    }
}

// Keeps its object at an anchor point of its camera's view (plus an offset in native pixels).
public class tk2dCameraAnchor : MonoBehaviour
{
    [SerializeField] tk2dBaseSprite.Anchor anchor = tk2dBaseSprite.Anchor.UpperLeft;
    [SerializeField] Vector2 offset = Vector2.zero;
    [SerializeField] Camera anchorCamera;

    public tk2dBaseSprite.Anchor AnchorPoint { get { return anchor; } set { anchor = value; } }
    public Vector2 AnchorOffsetPixels { get { return offset; } set { offset = value; } }
    public Camera AnchorCamera { get { return anchorCamera; } set { anchorCamera = value; } }

    public void ForceUpdateTransform() { UpdateTransform(); }

    void Update() { UpdateTransform(); }

    void UpdateTransform()
    {
        Camera cam = anchorCamera != null ? anchorCamera : GetComponentInParent<Camera>();
        tk2dCamera tk = cam == null ? null : cam.GetComponent<tk2dCamera>();
        if (tk == null) return;
        Rect r = tk.ScreenExtents;
        float pixel = tk.GetSizeAtDistance(0f) / tk.ZoomFactor;
        int a = (int)anchor;
        var p = new Vector3(r.xMin + r.width * 0.5f * (a % 3) + offset.x * pixel, r.yMin + r.height * 0.5f * (a / 3) + offset.y * pixel, 0f);
        if (transform.parent == cam.transform)
        {
            p.z = transform.localPosition.z;
            transform.localPosition = p;
        }
        else
        {
            Vector3 w = cam.transform.TransformPoint(p);
            w.z = transform.position.z;
            transform.position = w;
        }
    }
}

public static class tk2dPixelPerfectHelper
{
    // World units of one screen pixel at that distance from a perspective camera.
    public static float CalculateScaleForPerspectiveCamera(float fov, float zdist)
    {
        return Mathf.Abs((float)Math.Tan(Mathf.Deg2Rad * fov * 0.5f) * zdist * 2f / Screen.height);
    }
}
