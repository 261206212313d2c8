using UnityEngine;

/// <summary>
/// A camera effect that simulates a camera's flash. It adjusts the alpha component of the color of a GameObject, using iTween.
/// </summary>
public class CameraFlash : MonoBehaviour
{
	/// <summary>
	/// The object to apply the flash effect on
	/// </summary>
	public GameObject _flashObject;
	
	/// <summary>
	/// The time it takes for the flash to fully fade-into.
	/// </summary>
	public float FadeInTime = 0.125f;
	
	/// <summary>
	/// The time for the flash to remain fully faded-into.
	/// </summary>
	public float StayTime = 0.1f;
	
	/// <summary>
	/// The time it takes for the flash to fully fade-out.
	/// </summary>
	public float FadeOutTime = 0.125f;
	
	/// <summary>
	/// Starts fully transparent so nothing shows until flash() is called.
	/// </summary>
	void Start()
	{
		setAlpha(0);
	}
	
	void OnDestroy()
	{
		iTween.Stop(gameObject);
	}
	
	/// <summary>
	/// Makes the flash effect start.
	/// </summary>
	public void flash()
	{
		GetComponent<Renderer>().enabled = true;
		// Stopping first lets a new flash restart from the current alpha instead of stacking
		// tweens on the same object.
		iTween.Stop(gameObject);
		// Fades in from whatever alpha is current, so a flash during a fade-out continues smoothly
		// instead of jumping.
		iTween.ValueTo(gameObject, iTween.Hash("time", FadeInTime, "from", _flashObject.GetComponent<Renderer>().material.color.a, "to", 1f, "onupdate", "setAlpha", "oncomplete", "onFadeInDone"));
	}
	
	private void setAlpha(float alpha)
	{
		Color tempColor = _flashObject.GetComponent<Renderer>().material.color;
		tempColor.a = alpha;
		_flashObject.GetComponent<Renderer>().material.color = tempColor;
	}
	
	private void onFadeInDone()
	{
		iTween.Stop(gameObject);
		// StayTime is used as the tween delay, so the flash holds at full alpha before the
		// fade-out begins.
		iTween.ValueTo(gameObject, iTween.Hash("delay", StayTime, "time", FadeOutTime, "from", _flashObject.GetComponent<Renderer>().material.color.a, "to", 0f, "onupdate", "setAlpha", "oncomplete", "onFadeOutDone"));
	}
	
	private void onFadeOutDone()
	{
		// The renderer is hidden only after the fade-out finishes, so it costs nothing while idle.
		GetComponent<Renderer>().enabled = false;
	}
}
