/*
 * A collectible token moving through the states Locked, Moving, Hovering and Caught. releaseToken,
 * called by the pedestal or at Start when _startUnlocked is set, detaches the token and tweens it
 * to _unlockedPosition. It then bobs between two heights through alternating moveUp and moveDown
 * callbacks. A trigger contact while Moving or Hovering catches it: the token shrinks, cinematic
 * bars appear and players freeze. When the player's animation-end event fires, it notifies its
 * owner and trigger, starts HealthTokenDisplay with the bars, and destroys itself. OnDestroy
 * unsubscribes and stops tweens.
 */
using UnityEngine;

public class IngameHealthToken : MonoBehaviour
{

    public AudioClip _caughtSound;
    public float MoveDistance = 0.2f;
    public float HoverSpeed = 0.5f;
    public float UnlockMoveSpeed = 0.75f;
    public float ScaleOutTime = 0.25f;
    public bool _hoverDownFirst = true;
    public bool _startUnlocked;
    public ParticleSystem _glintParticles;
    public Transform _unlockedPosition;
     public GameObject _catchingParticlesPrefab;
    public ScriptTrigger _triggerOnCaught;

    enum TokenState
    {
        Locked,
        Moving,
        Hovering,
        Caught
    }

    TokenState mTokenState;
    Vector3 mHoverUp;
    Vector3 mHoverDown;
    PlayerController mPlayer;
    CinematicBars mCinematicBars;

    [HideInInspector]
    public IngameHealthPedestal _owner;

    void Awake()
    {
        // The state is set in Awake, so a releaseToken call arriving before Start still finds the
        // token Locked.
        mTokenState = TokenState.Locked;
    }

	// Use this for initialization
	void Start () {
        if (_startUnlocked)
        {
            releaseToken();
        }
	}

    void OnDestroy()
    {
        if (mPlayer != null)
        {
            mPlayer.OnHealthTokenGetAnimationEnd -= onPlayerFinishedAnimation;
        }
        iTween.Stop(gameObject);
    }

    public void releaseToken()
    {
        TokenState lOldState = mTokenState;
        // Only a Locked token proceeds, so repeated releases do nothing.
        switch (lOldState)
        {
            case TokenState.Locked:
                break;
            case TokenState.Moving:
            case TokenState.Hovering:
            case TokenState.Caught:
                return;
        }

        gameObject.SetActive(true);
        mTokenState = TokenState.Moving;
        // Detached from its parent so it moves in world space independently of the pedestal.
        transform.parent = null;
        iTween.Stop(gameObject);
        iTween.MoveTo(gameObject, iTween.Hash("position", _unlockedPosition.position,
            "speed", UnlockMoveSpeed,
            "easetype", iTween.EaseType.easeInOutSine,
            "oncompletetarget", gameObject,
            "oncomplete", "startHovering"));
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        switch (mTokenState)
        {
            case TokenState.Locked:
            case TokenState.Caught:
                break;
            case TokenState.Moving:
            case TokenState.Hovering:
                if (_caughtSound != null)
                {
                    AudioManager.playOneShot(_caughtSound);
                }

                _glintParticles.enableEmission = false;
                // Any collider that enters is expected to carry a PlayerController.
                mPlayer = collider.gameObject.GetComponent<PlayerController>();
                mPlayer.OnHealthTokenGetAnimationEnd += onPlayerFinishedAnimation;
                mPlayer.onCaughtHealthToken(this);

                iTween.Stop(gameObject);
                iTween.ScaleTo(gameObject, iTween.Hash("scale", new Vector3(0, 0, 1),
                    "time", ScaleOutTime,
                    "easetype", iTween.EaseType.easeInSine));
                
                mTokenState = TokenState.Caught;

                if (_catchingParticlesPrefab != null)
                {
                    // Subtracting -0.2 on z places the particles at z + 0.2.
                    GameObject.Instantiate(_catchingParticlesPrefab, transform.position - new Vector3(0, 0, -0.2f), Quaternion.identity);
                }

                if (mCinematicBars != null)
                {
                    // Only the previous CinematicBars component is destroyed, not its GameObject.
                    Destroy(mCinematicBars);
                }

                // The new bars live on a fresh GameObject and are handed to HealthTokenDisplay,
                // which hides them.
                mCinematicBars = new GameObject().AddComponent<CinematicBars>();
                mCinematicBars.AppearTime = ScaleOutTime;
                mCinematicBars.appear();

                PlayerManager.getInstance().setPlayersMovement(false, false);
                break;
        }
    }

    void onPlayerFinishedAnimation(PlayerController player)
    {
        if (_owner != null)
        {
            _owner.onHealthTokenCaught();
        }
        if (_triggerOnCaught != null)
        {
            _triggerOnCaught.trigger();
        }
        HealthTokenDisplay.displayAddToken(mCinematicBars);
        Destroy(gameObject);
    }

    public void startHovering()
    {
        mTokenState = TokenState.Hovering;
        // The token bobs plus or minus MoveDistance around where it arrived: from y 3 with 0.2,
        // between 2.8 and 3.2. The first leg starts from the middle.
        mHoverDown = mHoverUp = transform.position;
        mHoverUp.y += MoveDistance;
        mHoverDown.y -= MoveDistance;

        if (_hoverDownFirst)
        {
            moveDown();
        }
        else
        {
            moveUp();
        }
    }

    void moveUp()
    {
        iTween.MoveTo(gameObject, iTween.Hash("position", mHoverUp,
            "speed", HoverSpeed,
            "easetype", iTween.EaseType.easeInOutSine,
            "oncompletetarget", gameObject,
            "oncomplete", "moveDown"));
    }

    void moveDown()
    {
        iTween.MoveTo(gameObject, iTween.Hash("position", mHoverDown,
            "speed", HoverSpeed,
            "easetype", iTween.EaseType.easeInOutSine,
            "oncompletetarget", gameObject,
            "oncomplete", "moveUp"));
    }
}
