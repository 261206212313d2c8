/*
 * A shop in the level. While closed, a wide detection area plays its activate or close Spine
 * animation and a narrow interaction area shows a pulsing prompt; when a player in the narrow area
 * interacts, openStore freezes time, pauses the game and spawns the store menu under the UI
 * camera. The menu's exit events restore the mouse lock, refresh that player's weapons, resume the
 * game and clear mStoreOpen so the store can be used again. Spine events on the skeleton spawn
 * open and close particles.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class StoreObject : UpdatableObject
{
    public AudioClip _storeOpenSound;
    public SkeletonAnimation _skeletonAnimation;
	public PlayerDetect _playerDetect;
    public PlayerDetect _playerInteractDetect;
    public GameObject _storeMenu;
    public GameObject _interactMessage;
    public GameObject _openParticles;
    public GameObject _closeParticles;
    public ScriptTrigger _onStoreOpenTrigger;
    public ScriptTrigger _onStoreCloseTrigger;

    /// <summary>
    /// Alpha change per second of the prompt; at 2 a full fade from 1 to 0 takes half a second.
    /// </summary>
    public float MessageAlphaSpeed = 2.0f;

    private bool mStoreOpen;

    private bool mShowMessage;
    private float mMessageAlpha;
    /// <summary>
    /// +1 while the prompt brightens and -1 while it dims; it flips at each bound so the prompt
    /// pulses.
    /// </summary>
    private int mMessageAlphaDirection;

    private PlayerController mInteractingPlayer;

    private Spine.Animation[] mAnimations;

    /// <summary>
    /// setAnimation indexes mAnimations by these values, so their order must match the order of the
    /// names passed to fillAnimations in Start, e.g. Activate becomes "activate".
    /// </summary>
    private enum AnimationType
    {
        Activate = 0,
        Appears = 1,
        Close = 2,
        Descent = 3
    }

    private AnimationType mCurrentAnimation;

    protected override void Start()
	{
        base.Start();

        string[] animations = Enum.GetNames(typeof(AnimationType));
        for (int i = animations.Length - 1; i >= 0; --i)
        {
            animations[i] = animations[i].ToLower();
        }
        SpineUtils.fillAnimations(animations, ref mAnimations, this._skeletonAnimation.state.Data.SkeletonData);

        mStoreOpen = false;
        mShowMessage = false;
        mMessageAlphaDirection = 1;
        // Set to 1 first so the call with 0 differs and gets past the early return in
        // setMessageAlpha, actually hiding the sprites.
        mMessageAlpha = 1;
        //Hide 
        setMessageAlpha(0);

        //Start in the finished close pose
        mCurrentAnimation = AnimationType.Activate;
        // mCurrentAnimation was just set to something other than Close, so the equality check in
        // setAnimation lets this call through.
        setAnimation(AnimationType.Close, true);
       
        _skeletonAnimation.state.Event += new Spine.AnimationState.EventDelegate(onEvent);
    }

    public override void fixedUpdate()
    {
        if (!mStoreOpen)
        {
            List<PlayerController> players = _playerInteractDetect.getPlayerList();
            // The prompt shows whenever anyone is in the interaction area; the first interacting
            // player opens the store.
            mShowMessage = players.Count > 0;

            foreach (PlayerController player in players)
            {
                if (player.isInteracting())
                {
                    openStore(player);
                    break;
                }
            }

            // The outer area drives the animation only when nobody is close enough for the prompt;
            // Activate and its sound start once each time players arrive, since repeated calls are
            // skipped while it is current.
            if (!mShowMessage)
            {
                players = _playerDetect.getPlayerList();
                if (players.Count > 0)
                {
                    if (mCurrentAnimation != AnimationType.Activate)
                    {
                        setAnimation(AnimationType.Activate);

                        AudioManager.playOneShot(_storeOpenSound);
                    }
                }
                else
                {
                    setAnimation(AnimationType.Close);
                }
            }
        }

        // Runs even while the store is open; with Time.timeScale at 0 the delta time is 0, so the
        // alpha holds still.
        updateMessage();
    }

    void setAnimation(AnimationType animation, bool skipToFinish = false)
    {
        Spine.Animation anim = mAnimations[(int)animation];

        // A request for the animation already current is ignored, so it is not restarted every
        // fixed update.
        if (mCurrentAnimation != animation)
        {
            mCurrentAnimation = animation;
            SpineUtils.setAnimation(_skeletonAnimation, 0, anim, false, skipToFinish ? anim.Duration : 0);
        }
    }

    void updateMessage()
    {
        float alpha = mMessageAlpha;
        if (mShowMessage)
        {
            if (mMessageAlphaDirection > 0)
            {
                alpha = Mathf.Min(1, mMessageAlpha + Time.deltaTime * MessageAlphaSpeed);
                // E.g. speed 2 and a 0.02 s step add 0.04, reaching 1 after 25 steps before
                // turning down.
                if (alpha >= 1) { mMessageAlphaDirection = -mMessageAlphaDirection; }
            }
            else
            {
                alpha = Mathf.Max(0, mMessageAlpha - Time.deltaTime * MessageAlphaSpeed);
                if (alpha <= 0) { mMessageAlphaDirection = -mMessageAlphaDirection; }
            }
        }
        else
        {
            alpha = Mathf.Max(0.0f, mMessageAlpha - Time.deltaTime * MessageAlphaSpeed);
        }

        setMessageAlpha(alpha);
    }

    void setMessageAlpha(float alpha)
    {
        if (mMessageAlpha == alpha)
        {
            return;
        }

        mMessageAlpha = alpha;

        List<Transform> children = new List<Transform>();
        // Every tk2dSprite and tk2dTextMesh found among the message's children gets the new alpha;
        // other colour channels are kept.
        Utils.getAllChildren(_interactMessage.transform, ref children);

        foreach (Transform trans in children)
        {
            //Update alpha on tk2dSprites and tk2dTextMeshes
            tk2dSprite s = trans.gameObject.GetComponent<tk2dSprite>();
            if (s != null)
            {
                Color c = s.color;
                c.a = alpha;
                s.color = c;
            }

            tk2dTextMesh tm = trans.gameObject.GetComponent<tk2dTextMesh>();
            if (tm != null)
            {
                Color c = tm.color;
                c.a = alpha;
                tm.color = c;
            }
        }
    }

    void openStore(PlayerController player)
    {
        GameController gameController = GameController.getInstance();
        
        // Time stays frozen until onStoreExit sets the scale back to 1.
        Time.timeScale = 0;
        gameController.pause();

        // mStoreOpen stops fixedUpdate from opening the store again while the menu is up; the
        // stored player is the one whose weapons are refreshed on exit.
        mInteractingPlayer = player;
        mStoreOpen = true;

        Utils.setMouseLock(false);

        //Open the store window
        GameObject storeWindow = Instantiate(_storeMenu) as GameObject;
        storeWindow.transform.parent = gameController._UICamera.transform;
        storeWindow.transform.localPosition = new Vector3(0.0f, 0.0f, 10.0f);

        StoreMenu store = storeWindow.GetComponent<StoreMenu>();
        store._playerIndex = player.getPlayerIndex();

        //Add the listeners
        store.OnStoreWillExit += onStoreWillExit;
        store.OnStoreExit += onStoreExit;

        //Play open trigger
        if (_onStoreOpenTrigger != null) { _onStoreOpenTrigger.trigger(); }
    }

    void onStoreWillExit(StoreMenu store)
    {
        Utils.setMouseLock(true);

        //Inform the player his weapons updated
        ItemsManager items = ItemsManager.getInstance();
        // Reads the weapons now equipped for this player's index and hands them to the player.
        mInteractingPlayer.updateWeapons(items.getEquipedWeaponPrefabs(mInteractingPlayer.getPlayerIndex()));

        //Play close trigger
        if (_onStoreCloseTrigger != null) { _onStoreCloseTrigger.trigger(); }
    }

    void onStoreExit(StoreMenu store)
    {
        GameController.getInstance().resume();
        Time.timeScale = 1;

        mStoreOpen = false;
    }

	public override bool shouldDestroy()
	{
		return false;
	}

    private void onEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        GameObject particles = null;
        // Only the Spine events "close_puff" and "play_part" spawn particles; any other event is
        // ignored.
        switch (e.Data.Name)
        {
            case "close_puff": particles = _closeParticles; break;
            case "play_part": particles = _openParticles; break;
        }

        if (particles != null)
        {
            GameObject particlesInstance = GameObject.Instantiate(particles) as GameObject;
            Vector3 particlesPos = _skeletonAnimation.transform.position;
            particlesPos.z -= 0.1f;
            particlesInstance.transform.position = particlesPos;
        }
    }
}
