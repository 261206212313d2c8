/*
 * Adds a positional shake, a zoom shake, or both to the game camera when triggered, each only if
 * both its amount and its time are positive.
 */
using UnityEngine;

public class CameraShakeTrigger : ScriptTrigger
{
    public float ShakeAmount;
    public float ShakeTime;

    public float ZoomShakeAmount;
    public float ZoomShakeTime;

    public override void trigger()
    {
        CameraFollow gameCameraFollow = GameController.getInstance()._gameCameraFollow;
        if (ShakeAmount > 0.0f && ShakeTime > 0.0f)
        {
            // The same amount is used on both axes.
            gameCameraFollow.addCameraShake(ShakeTime, new Vector2(ShakeAmount, ShakeAmount));
        }
        if (ZoomShakeAmount > 0.0f && ZoomShakeTime > 0.0f)
        {
            gameCameraFollow.addCameraZoomShake(ZoomShakeTime, ZoomShakeAmount);
        }
    }
}
