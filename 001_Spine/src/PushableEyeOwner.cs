using UnityEngine;

/// <summary>
/// Owner of a PushableEye: told when its eye is destroyed, and gives the spot the eye floats back to.
/// </summary>
public interface PushableEyeOwner
{
	void onEyeDestroyed(PushableEye eye);
	Vector3 getEyePosition();
}
