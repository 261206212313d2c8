/*
 * Stays hidden until appear() is called. It then scales up linearly, shakes, holds, and finally
 * shrinks to zero while moving to the main player's face frame, destroying itself when the move
 * ends.
 */
using UnityEngine;

public class HealthUpText : MonoBehaviour
{
    public float TextAppearTime;
    public float TextShakeTime;
    public float TextShowTime;
    public float TextInitialScale;
    public float TextShowScale;
    public float TextMaxShakeDistance;
    public float DisappearDuration;

    void Start()
    {
        this.gameObject.SetActive(false);
    }

    public void appear()
    {
        transform.localScale = new Vector3(TextInitialScale, TextInitialScale, 1);
        this.gameObject.SetActive(true);

        PlayerController lPlayer = PlayerManager.getInstance().getMainPlayer();
        Vector3 lShowSetPosition = PlayerHud.getFaceFramePosition(lPlayer.getPlayerIndex());
        lShowSetPosition.z -= 1; //try to get in front of hud

        iTween.ScaleTo(gameObject, iTween.Hash("time", TextAppearTime,
            "easetype", iTween.EaseType.linear,
            "scale", new Vector3(TextShowScale, TextShowScale, 1)));

        // The shake begins at 90% of the scale-up, overlapping its end.
        iTween.ShakePosition(gameObject, iTween.Hash("delay", TextAppearTime * 0.9f,
            "time", TextShakeTime,
            "amount", new Vector3(TextMaxShakeDistance, TextMaxShakeDistance, 0)));


        // The exit starts after the appear, hold and shake times: 0.5, 1 and 0.3 give 1.8 seconds.
        float lFinishPosCaution = TextAppearTime + TextShowTime + TextShakeTime;

        // The shrink takes 90% of the move time, so the text reaches zero scale before the move's
        // completion destroys it.
        iTween.ScaleTo(gameObject, iTween.Hash("delay", lFinishPosCaution,
            "time", DisappearDuration * 0.9f,
            "easetype", iTween.EaseType.easeInSine,
            "scale", new Vector3(0, 0, 1)));

        iTween.MoveTo(gameObject, iTween.Hash("delay", lFinishPosCaution,
            "time", DisappearDuration,
            "position", lShowSetPosition,
            "easetype", iTween.EaseType.easeInOutSine,
            "oncomplete", "leave"));
    }

    void leave()
    {
        Destroy(gameObject);
    }
}
