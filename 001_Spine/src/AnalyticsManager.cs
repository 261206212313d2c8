/*
 * Sends analytics events as HTTP form posts to the Google Analytics collect endpoint from a lazily
 * created component that persists across scenes. A caller runs setup with a tracking id once.
 * After that, each logEvent call builds one event hit and posts it in a coroutine, and the
 * response is ignored.
 */
using UnityEngine;
using System.Collections;

public class AnalyticsManager : MonoBehaviour
{
    private static AnalyticsManager mInstance = null;
    public static AnalyticsManager getInstance()
    {
        if (mInstance == null)
        {
            GameObject obj = new GameObject("AnalyticsManager");
            // Handed to StandardUtils.dontDestroyOnLoad so the one instance outlives scene loads;
            // later calls reuse mInstance.
            StandardUtils.dontDestroyOnLoad(obj);
            mInstance = obj.AddComponent<AnalyticsManager>();
        }
        return mInstance;
    }

    private string mTrackingId = string.Empty;

    public void setup(string trackingId)
    {
        mTrackingId = trackingId;
    }

    public void logEvent(string category, string action, string label = "", int value = int.MinValue)
    {
        // With no tracking id yet, or when running in the editor, the event is dropped silently.
        if (mTrackingId.Length <= 0 || Application.isEditor)
        {
            return;
        }

        WWWForm form = new WWWForm();
        form.AddField("v", 1);
        form.AddField("tid", mTrackingId);
        form.AddField("cid", SystemInfo.deviceUniqueIdentifier);
        form.AddField("t", "event");
        form.AddField("ec", category);
        form.AddField("ea", action);
        if (label.Length > 0)
        {
            form.AddField("el", label);
        }
        // The default int.MinValue means no value, so 0 is still sent while any negative value is
        // left out.
        if (value >= 0)
        {
            form.AddField("ev", value);
        }

        StartCoroutine(postForm(form));
    }

    private IEnumerator postForm(WWWForm form)
    {
        string url = "http://www.google-analytics.com/collect";
        WWW www = new WWW(url, form);
        yield return www;
    }
}
