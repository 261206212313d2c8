/*
 * Shows a message that pops in, shakes, jitters while shown, then shrinks away. fixedUpdate runs a
 * state machine through ScaleIn, Shaking, Showing, ScalingOut and Done, advancing on
 * Time.deltaTime. mRatio is the 0 to 1 progress of the two scale phases, and mTimeLeft counts down
 * the two timed phases. mMessagePos is the rest position that both shake phases offset from.
 * Starting a new message calls disappear on every other live OverheatMessage, and shouldDestroy
 * reports true once Done is reached.
 */
using UnityEngine;

public class OverheatMessage : UpdatableObject {
    // -------------------------------------------------
    // members
    // -------------------------------------------------
    private MessageState mMessageState;

    /// <summary>
    /// States normally advance in declared order; disappear can jump straight from any earlier
    /// state to ScalingOut.
    /// </summary>
    private enum MessageState {
        ScaleIn,
        Shaking,
        Showing,
        ScalingOut,
        Done
    };

    public float ScaleInSpeed = 4.0f;
    

    public float ShakeTime = 0.25f;
    public float ShakeAmount = 0.1f;
    

    public float ShowTime = 1.0f;
    public float ShowShakeAmount = 0.05f;
    

    public float ScaleOutSpeed = 8.0f;

    private Vector3 mMessagePos;
    private float mRatio;
    private float mTimeLeft;
		
    // -------------------------------------------------
    // public methods
    // -------------------------------------------------
    protected override void Start() {
        base.Start();
        mMessageState = MessageState.ScaleIn;
        mRatio = 0.0f;
        // Starts invisible by scaling x and y to zero while z stays 1.
        transform.localScale = new Vector3( 0.0f, 0.0f, 1.0f );
        // Other messages are pushed into ScalingOut so the newest one replaces them; ones already
        // scaling out or done are left alone.
        OverheatMessage[] overheatMessages = FindObjectsOfType<OverheatMessage>();
        foreach( OverheatMessage other in overheatMessages ) {
            if( other != this ) {
                other.disappear();
            }
        }
    }

    public override void fixedUpdate()
    {
        switch( mMessageState ) {
            case MessageState.ScaleIn: {
                    // With ScaleInSpeed 4 the ratio reaches 1 after 0.25 seconds, and Min clamps
                    // it so the final eased scale is exactly 1.
                    mRatio = Mathf.Min( 1.0f, mRatio + Time.deltaTime * ScaleInSpeed );
                    float value = EaseUtils.easeInSine( 0.0f, 1.0f, mRatio );
                    transform.localScale = new Vector3( value, value, 1.0f );
                    if( mRatio >= 1.0f ) {
                        mMessageState = MessageState.Shaking;
                        mTimeLeft = ShakeTime;
                        // The rest position is captured only once scaling ends, and the Shaking
                        // phase restores it when it finishes.
                        mMessagePos = transform.localPosition;
                    }
                    break;
                }
            case MessageState.Shaking: {
                    mTimeLeft -= Time.deltaTime;
                    if( mTimeLeft <= 0.0f ) {
                        mMessageState = MessageState.Showing;
                        mTimeLeft = ShowTime;
                        transform.localPosition = mMessagePos;
                    } else {
                        Vector3 messagePos = mMessagePos;
                        // Each step picks fresh independent x and y offsets within plus or minus
                        // ShakeAmount, so by default the message jumps up to 0.1 units from rest.
                        messagePos.x += Random.Range( -ShakeAmount, ShakeAmount );
                        messagePos.y += Random.Range( -ShakeAmount, ShakeAmount );
                        transform.localPosition = messagePos;
                    }
                    break;
                }
            case MessageState.Showing: {
                    mTimeLeft -= Time.deltaTime;
                    if( mTimeLeft <= 0.0f ) {
                        mMessageState = MessageState.ScalingOut;
                        // Resetting the ratio makes ScalingOut start from full size.
                        mRatio = 0.0f;
                    } else {
                        Vector3 messagePos = mMessagePos;
                        messagePos.x += Random.Range( -ShowShakeAmount, ShowShakeAmount );
                        messagePos.y += Random.Range( -ShowShakeAmount, ShowShakeAmount );
                        transform.localPosition = messagePos;
                    }
                    break;
                }
            case MessageState.ScalingOut: {
                    mRatio = Mathf.Min( 1.0f, mRatio + Time.deltaTime * ScaleOutSpeed );
                    // Linear shrink: with ScaleOutSpeed 8 the scale goes from 1 to 0 in 0.125
                    // seconds.
                    float value = 1.0f - mRatio;
                    transform.localScale = new Vector3( value, value, 1.0f );
                    if( mRatio >= 1.0f ) {
                        mMessageState = MessageState.Done;
                    }
                    break;
                }
            case MessageState.Done: {
                    break;
                }
        }
    }

    public override bool shouldDestroy() {
        // Done is terminal because fixedUpdate never leaves it.
        return mMessageState == MessageState.Done;
    }

    public void disappear() {
        switch( mMessageState ) {
            case MessageState.ScaleIn:
            case MessageState.Shaking:
            case MessageState.Showing:
                // The ratio is seeded from the current x scale, and ScalingOut then draws 1 minus
                // the ratio. A message at full scale has ratio 1, so its next step sets scale 0
                // and reaches Done.
                mRatio = transform.localScale.x;
                mMessageState = MessageState.ScalingOut;
                break;
            case MessageState.ScalingOut:
            case MessageState.Done:
                break;
        }
    }
}
