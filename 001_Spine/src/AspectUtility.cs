/*
 * Fits a camera's viewport to a wanted aspect ratio with bars on two sides, and keeps one shared
 * black background camera behind it to fill them. Awake finds the camera and applies this once;
 * setCamera can run again after a screen change.
 */
using UnityEngine;

public class AspectUtility : MonoBehaviour
{
    private Camera mCamera;
    public float _wantedAspectRatio = 16.0f / 9.0f;
    static private Camera mBackgroundCam = null;

    void Awake()
    {
        mCamera = GetComponent<Camera>();
        if (!mCamera)
            mCamera = Camera.main;

        if (!mCamera)
        {
            Debug.LogError("No camera available");
            return;
        }
        setCamera();
    }

    void OnDestroy()
    {
        mBackgroundCam = null;
    }

    public void setCamera()
    {
        float aspect = (float)Screen.width / Screen.height;
        // Both ratios are cut to two decimals before comparing, so 1.7777 and 1.7799 both become
        // 1.77 and count as a match.
        if (((int)(aspect * 100)) / 100.0f == ((int)(_wantedAspectRatio * 100)) / 100.0f)
        {
            mCamera.rect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
            if (mBackgroundCam)
            {
                Destroy(mBackgroundCam.gameObject);
            }
        }
        else
        {
            if (aspect > _wantedAspectRatio)
            {
                // A wider screen gets side bars: 2.0 against 1.78 gives an inset of 0.11, split
                // evenly left and right.
                float inset = 1.0f - _wantedAspectRatio / aspect;
                mCamera.rect = new Rect(inset / 2, 0, 1.0f - inset, 1.0f);
            }
            else
            {
                float inset = 1.0f - aspect / _wantedAspectRatio;
                mCamera.rect = new Rect(0, inset / 2, 1.0f, 1.0f - inset);
            }

            if (!mBackgroundCam)
            {
                mBackgroundCam = new GameObject("BackgroundCam", typeof(Camera)).GetComponent<Camera>();
                // The lowest depth makes it render first, and the empty culling mask means it only
                // clears to black.
                mBackgroundCam.depth = int.MinValue;
                mBackgroundCam.clearFlags = CameraClearFlags.SolidColor;
                mBackgroundCam.backgroundColor = Color.black;
                mBackgroundCam.cullingMask = 0;
            }
        }

        // The tk2d camera keeps its own rect, so it is given the same viewport.
        mCamera.GetComponent<tk2dCamera>().CameraSettings.rect = mCamera.rect;
    }
}
