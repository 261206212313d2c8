/*
 * Runs one player's corner HUD. createHud anchors the "hud" prefab at one of four UI camera
 * corners by index, mirrors it horizontally on the right side, and copies weapon show and hide
 * poses from the prefab's first two weapon displays. Until a player exists for its index, the HUD
 * shows a join prompt and Update polls Fire to insert one. Once initialize finds the player, it
 * subscribes to the player's events and switches to the weapon, scream, health, arrow and
 * ownership display that Update refreshes each frame. Weapon changes rerun initialize, and removal
 * reverts to the join prompt.
 */
using UnityEngine;

public class PlayerHud : MonoBehaviour {
    public float OwnershipBadgeMaxScale = 0.5f;
    public float HudScale = 1.0f;
    public GameObject _playerHud = null;
    public GameObject _startMessage = null;
    public PlayerArrow _playerArrow = null;
    public WeaponDisplay[] _weapons = null;
    public tk2dSlicedSprite _healthBarBack = null;
    public tk2dSlicedSprite _healthBarEmpty = null;
    public ProgressBar _healthBar = null;
    public tk2dClippedSprite _screamFull = null;
    public tk2dSprite _screamEmpty = null;
    public ParticleSystem _screamParticlesFull = null;
    public GameObject _hpParticlesNode = null;
    public ParticleSystem _hpParticlesRegen = null;
    public tk2dSprite _faceSprite = null;
    public tk2dSprite _ownershipBadge = null;
    public tk2dSprite _startMessageIcon = null;
    public string _startMessageIconMouseSprite = null;
    public string _startMessageIconGamepadSprite = null;
    
    /// <summary>
    /// Player slot, 0 to 3, which also picks the screen corner.
    /// </summary>
    private int mIndex;
    private PlayerController mPlayer = null;
    private bool mInitialized = false;
    private Vector3 mVisiblePosition;
    private float mVisibleScale;
    private Vector3 mHiddenPosition;
    private float mHiddenScale;
    private Vector3 mOwnershipBadgeInitialPos = Vector3.zero;
    private PlayerOwnership mPlayerOwnershipObject = null;
    private Vector2 mOriginalHealthBarBackDimensions;
    private Vector2 mOriginalHealthBarEmptyDimensions;
    /// <summary>
    /// Extra health bar width added per health token, fixed in Start.
    /// </summary>
    private float mSizeIncreasePerHealthToken;
    /// <summary>
    /// Set to -1 for right-side HUDs and used to flip x scales.
    /// </summary>
    private float mTotalHudScale = 1.0f;
    private Vector3 mHudScale = Vector3.one;

    /// <summary>
    /// Bottom-corner indices 2 and 3 are raised 300 pixels; every other index gets no offset.
    /// </summary>
    private static Vector2 getPlayerHudOffsetPixels( int index ) {
        Vector2 offsetPixels = Vector2.zero;
        switch( index ) {
            case 0: {
                    break;
                }
            case 1: {
                    break;
                }
            case 2: {
                    offsetPixels.y = 300.0f;
                    break;
                }
            case 3: {
                    offsetPixels.y = 300.0f;
                    break;
                }
        }
        return offsetPixels;
    }

    /// <summary>
    /// Indices 1 and 3, the right-hand corners, return -1 so their HUD is mirrored in x; any other
    /// index returns 1.
    /// </summary>
    private static float getPlayerHudScale( int index ) {
        float size = 1.0f;
        switch( index ) {
            case 0: {
                    break;
                }
            case 1: {
                    size = -1.0f;
                    break;
                }
            case 2: {
                    break;
                }
            case 3: {
                    size = -1.0f;
                    break;
                }
        }
        return size;
    }

    /// <summary>
    /// Gives the corner in pixels relative to the UI camera's centre. At a 1920 by 1080 native
    /// resolution, index 3 gives (960, -540); an unknown index gives zero.
    /// </summary>
    private static Vector2 getAnchorOffsetPixels( int index ) {
        Vector2 anchor = Vector2.zero;
        tk2dCamera uiCamera = GameController.getInstance()._UICamera.GetComponent<tk2dCamera>();
        float halfWidth = uiCamera.nativeResolutionWidth * 0.5f;
        float halfHeight = uiCamera.nativeResolutionHeight * 0.5f;
        switch( index ) {
            case 0: {
                    anchor.x = -halfWidth;
                    anchor.y = halfHeight;
                    break;
                }
            case 1: {
                    anchor.x = halfWidth;
                    anchor.y = halfHeight;
                    break;
                }
            case 2: {
                    anchor.x = -halfWidth;
                    anchor.y = -halfHeight;
                    break;
                }
            case 3: {
                    anchor.x = halfWidth;
                    anchor.y = -halfHeight;
                    break;
                }
        }
        return anchor;
    }

    /// <summary>
    /// Any index outside 0 to 3 falls back to MiddleCenter.
    /// </summary>
    private static tk2dBaseSprite.Anchor getPlayerHudAnchorType( int index ) {
        switch( index ) {
            case 0: return tk2dBaseSprite.Anchor.UpperLeft;
            case 1: return tk2dBaseSprite.Anchor.UpperRight;
            case 2: return tk2dBaseSprite.Anchor.LowerLeft;
            case 3: return tk2dBaseSprite.Anchor.LowerRight;
        }
        return tk2dBaseSprite.Anchor.MiddleCenter;
    }

    public static void createHud( tk2dCamera uiCamera, int index ) {
        GameObject anchorObject = new GameObject();
        anchorObject.transform.parent = uiCamera.transform;
        anchorObject.transform.localPosition = new Vector3( 0.0f, 0.0f, -uiCamera.transform.position.z );
        tk2dCameraAnchor anchor = anchorObject.AddComponent<tk2dCameraAnchor>();
        anchor.AnchorPoint = getPlayerHudAnchorType( index );
        anchor.AnchorOffsetPixels = getPlayerHudOffsetPixels( index );
        anchor.AnchorCamera = uiCamera.GetComponent<Camera>();
        anchor.ForceUpdateTransform();
        GameObject playerHud = (GameObject)Instantiate(Resources.Load("hud"));
        PlayerHud hud = playerHud.GetComponent<PlayerHud>();
        // These fields are written before Unity calls Start on the new instance, which reads
        // mIndex in initialize and mTotalHudScale in updateHudScale.
        hud.mIndex = index;
        // Weapon 0's authored pose defines the visible layout and weapon 1's the hidden one;
        // initialize applies both to every weapon display.
        hud.mVisiblePosition = hud._weapons[0].transform.localPosition;
        hud.mVisibleScale = hud._weapons[0].transform.localScale.x;
        hud.mHiddenPosition = hud._weapons[1].transform.localPosition;
        hud.mHiddenScale = hud._weapons[1].transform.localScale.x;
        hud.mHudScale = new Vector3( hud.HudScale, hud.HudScale, 1.0f );
        hud.mTotalHudScale = getPlayerHudScale( index );
        playerHud.transform.parent = anchorObject.transform;
        playerHud.transform.localPosition = Vector3.zero;
        Vector3 scale = playerHud.transform.localScale;
        // Only x is scaled, so right-side HUDs are mirrored; updateHudScale flips the start
        // message children and arrow again so their net x scale is positive.
        scale.x *= hud.mTotalHudScale;
        playerHud.transform.localScale = scale;
    }

    /// <summary>
    /// Computes where a slot's face sprite would sit without creating a HUD. It adds the prefab's
    /// face offset to the corner and slot offset pixels, which are converted by
    /// Utils.getCameraScale, relative to the UI camera.
    /// </summary>
    public static Vector3 getFaceFramePosition( int index ) {
        Camera uiCamera = GameController.getInstance()._UICamera;
        GameObject staticHud = (GameObject)Resources.Load("hud");
        PlayerHud hud = staticHud.GetComponent<PlayerHud>();
        Vector3 hudChildPos = hud._faceSprite.transform.position - hud.transform.position;
        Vector3 anchorPos = uiCamera.transform.position;
        Vector3 hudPixelsPos = (Vector3)getPlayerHudOffsetPixels( index ) + (Vector3)getAnchorOffsetPixels( index );
        hudPixelsPos *= Utils.getCameraScale( uiCamera.GetComponent<tk2dCamera>() );
        hudPixelsPos.z = -uiCamera.transform.position.z;
        return anchorPos + hudChildPos + hudPixelsPos;
    }

    void Start()
    {
        // Authored sizes are kept so updateHealthBar can stretch these sprites in proportion to
        // the bar.
        mOriginalHealthBarBackDimensions = _healthBarBack.dimensions;
        mOriginalHealthBarEmptyDimensions = _healthBarEmpty.dimensions;
        {
            SpawnManager spawnManager = SpawnManager.getInstance();
            // Width per token equals the bar's original width times the life per full token,
            // divided by base life. For example, width 2, 25 life per token and 100 base life
            // gives 0.5.
            mSizeIncreasePerHealthToken = (_healthBar.getOriginalSize().x * spawnManager.getLifePerFullToken()) / spawnManager.getBasePlayerLife();
        }
        _screamParticlesFull.enableEmission = false;
        _hpParticlesRegen.enableEmission = false;
        _healthBar.setValue( 1.0f );
        setScreamRecharge( 0.0f );
        updateHudScale();
        // initialize runs before the visibility choice, so an already present player gets the HUD
        // at once and an empty slot gets the join prompt.
        initialize();
        if( mPlayer == null ) {
            hideHUD( true );
            showStartUI( true );
        } else {
            hideStartUI( true );
            showHUD( true );
        }
        // The badge's home position is saved for the fly-back tween in onOwnershipObjectCaught.
        mOwnershipBadgeInitialPos = _ownershipBadge.transform.localPosition;
    }
    
    void OnDestroy() {
        if( mPlayer != null ) {
            // Removes the same four handlers that initialize adds.
            mPlayer.OnWeaponsChanged -= new System.Action<PlayerController>( onPlayerWeaponsChanged );
            mPlayer.OnRemoved -= new System.Action<PlayerController>( onPlayerRemoved );
            mPlayer.onPlayerOwnershipObjectCaught -= new System.Action<PlayerController,PlayerOwnership>( onOwnershipObjectCaught );
            mPlayer.OnPlayerChangedCharacterType -= updatePlayerSprite;
        }
    }

    private void initialize() {
        if( mPlayer == null ) {
            // The lookup and subscriptions run only while no player is tracked, so rerunning
            // initialize for a weapon change doesn't subscribe twice.
            mPlayer = PlayerManager.getInstance().getPlayerAtIndex( mIndex );
            if( mPlayer != null ) {
                if( mPlayer.isMainPlayer() ) {
                    // Only the main player starts with the ownership badge shown at full size.
                    _ownershipBadge.transform.localScale = new Vector3( OwnershipBadgeMaxScale, OwnershipBadgeMaxScale, 1.0f );
                } else {
                    _ownershipBadge.transform.localScale = new Vector3( 0.0f, 0.0f, 1.0f );
                }
                mPlayer.OnWeaponsChanged += new System.Action<PlayerController>( onPlayerWeaponsChanged );
                mPlayer.OnRemoved += new System.Action<PlayerController>( onPlayerRemoved );
                mPlayer.onPlayerOwnershipObjectCaught += onOwnershipObjectCaught;
                mPlayer.OnPlayerChangedCharacterType += updatePlayerSprite;
                updatePlayerSprite( mPlayer );
                hideStartUI( false );
                showHUD( false );
            }
        }
        if( mPlayer == null ) {
            return;
        }
        for( int i = _weapons.Length - 1; i >= 0; --i ) {
            // Display i is bound to weapon slot i, and only slot 0 starts fully shown.
            _weapons[i].setWeapon( mPlayer, i );
            _weapons[i].setRatio( i == 0 ? 1.0f : 0.0f );
            _weapons[i].VisiblePosition = mVisiblePosition;
            _weapons[i].VisibleScale = mVisibleScale;
            _weapons[i].HiddenPosition = mHiddenPosition;
            _weapons[i].HiddenScale = mHiddenScale;
        }
        // This flag is set only when a player is present; without one, Update keeps retrying and
        // polling for a join.
        mInitialized = true;
    }

    private void updateHudScale() {
        Vector3 scale;
        // Each child of the start message is flipped by the HUD scale, cancelling the parent's
        // mirror.
        for( int i = _startMessage.transform.childCount - 1; i >= 0; --i ) {
            GameObject child = _startMessage.transform.GetChild( i ).gameObject;
            scale = child.transform.localScale;
            scale.x *= mTotalHudScale;
            child.transform.localScale = scale;
        }
        scale = _playerArrow.transform.localScale;
        scale.x *= mTotalHudScale;
        _playerArrow.transform.localScale = scale;
        foreach( WeaponDisplay weapon in _weapons ) {
            weapon.setHudScaleMultiplier( mTotalHudScale );
        }
    }

    void updatePlayerSprite( PlayerController player ) {
        if( player == null ) {
            return;
        }
        string faceSprite = _faceSprite.GetCurrentSpriteDef().name;
        // Keeps the current sprite name up to and including its last underscore and appends the
        // lower-cased player name, so "frame_old" with name "Red" becomes "frame_red".
        _faceSprite.SetSprite( faceSprite.Substring( 0, faceSprite.LastIndexOf( "_" ) + 1 ) + player.getPlayerName().ToLower() );
    }
    
    void setScreamRecharge( float alpha ) {
        // The y value of clipTopRight sets how much of the full scream sprite is visible, from 0
        // to 1.
        _screamFull.clipTopRight = new Vector2( 1.0f, alpha );
    }
    
    void Update()
    {
        if( !mInitialized ) {
            initialize();
        }

        // With no player yet, the prompt icon follows the slot's input device and Fire tries to
        // join.
        if( !mInitialized ) {
            InputManager inputManager = InputManager.getInstance();
            if( inputManager.hasJoystick( mIndex ) ) {
                _startMessageIcon.SetSprite( _startMessageIconGamepadSprite );
            } else {
                _startMessageIcon.SetSprite( _startMessageIconMouseSprite );
            }
            // Joining works only while time runs, and is logged only if SpawnManager accepts the
            // player. Otherwise the prompt is shown again once a main player exists.
            if( Time.timeScale > 0.0f && inputManager.getButton( mIndex, ButtonType.Fire ) &&
                SpawnManager.getInstance().insertNewPlayer( mIndex ) ) {
                    LogManager.getInstance().onPlayerJoined();
            } else if( PlayerManager.getInstance().getMainPlayer() != null ) {
                showStartUI( false );
            }
            return;
        }

        foreach( WeaponDisplay weapon in _weapons ) {
            weapon.update();
            // Only the display for the slot currently in use is shown.
            if( mPlayer.getUsedWeaponSlot() == weapon.getWeaponSlot() ) {
                weapon.show();
            } else {
                weapon.hide();
            }
        }

        // Clamp01 keeps the clip fraction within 0 to 1 even if energy exceeds the total.
        setScreamRecharge( Mathf.Clamp01( mPlayer.getScreamEnergy() / mPlayer.ScreamTotalEnergy ) );
        //set scream particles
        _screamParticlesFull.enableEmission = mPlayer.canScream();

        updateHealthBar();
        
        // The arrow appears after more than one second out of bounds, and only while players are
        // active.
        if( PlayerManager.getInstance().hasActivePlayers() && mPlayer.getOutOfBoundsTime() > 1.0f ) {
            _playerArrow.pointTo( mPlayer );
        } else {
            _playerArrow.hide();
        }

        //lets only show our own ownership badges
        PlayerOwnership newPlayerOwnershipObject = mPlayer.getOwnershipObject();
        // The badge shrinks once when the main player gains an ownership object; remembering that
        // object blocks repeats until onOwnershipObjectCaught clears it.
        if( mPlayer.isMainPlayer() && mPlayerOwnershipObject == null && newPlayerOwnershipObject != null ) {
            mPlayerOwnershipObject = newPlayerOwnershipObject;
            iTween.Stop( _ownershipBadge.gameObject );
            iTween.ScaleTo( _ownershipBadge.gameObject, iTween.Hash(
                "scale", new Vector3( 0.0f, 0.0f, 1.0f ),
                "time", 0.25f,
                "easetype", iTween.EaseType.easeInSine
            ) );
        }
    }

    void updateHealthBar() {
        // Negative life is counted as zero. For example, 30 of 120 gives 0.25. Regen particles
        // emit only while the new target is above the previous one.
        float value = (float)Mathf.Max( 0, mPlayer.getLife() ) / (float)mPlayer.getTotalLife();
        _hpParticlesRegen.enableEmission = value > _healthBar.getValue();
        _healthBar.setValue( value );
        // The bar's target width grows by a fixed amount per collected health token.
        _healthBar.setSize( _healthBar.getOriginalSize() + new Vector2( mSizeIncreasePerHealthToken * SpawnManager.getInstance().getHealthTokensCount(), 0.0f ) );
        _healthBar.update();
        Vector2 size = mOriginalHealthBarBackDimensions;
        // Back and empty sprites scale by the bar's animated width over its original. A shown
        // width of 2.5 against an original of 2 stretches them 1.25 times.
        size.x = mOriginalHealthBarBackDimensions.x * _healthBar.getShownSize().x / _healthBar.getOriginalSize().x;
        _healthBarBack.dimensions = size;
        size = mOriginalHealthBarEmptyDimensions;
        size.x = mOriginalHealthBarEmptyDimensions.x * _healthBar.getShownSize().x / _healthBar.getOriginalSize().x;
        _healthBarEmpty.dimensions = size;
    }

    void onOwnershipObjectCaught( PlayerController player, PlayerOwnership obj ) {
        GameController gameController = GameController.getInstance();
        // Converting from game world to screen to UI world places the badge over the caught object
        // before it grows and flies home.
        Vector3 screenPos = gameController._gameCamera.WorldToScreenPoint( obj.transform.position );
        Vector3 pos = gameController._UICamera.ScreenToWorldPoint( screenPos );
        pos.z = _ownershipBadge.transform.position.z;
        _ownershipBadge.transform.position = pos;
        mPlayerOwnershipObject = null;
        iTween.Stop( _ownershipBadge.gameObject );
        iTween.ScaleTo( _ownershipBadge.gameObject, iTween.Hash(
            "scale", new Vector3( OwnershipBadgeMaxScale, OwnershipBadgeMaxScale, 1.0f ),
            "time", 0.5f,
            "easetype", iTween.EaseType.easeOutElastic
        ) );
        iTween.MoveTo( _ownershipBadge.gameObject, iTween.Hash(
            "position", mOwnershipBadgeInitialPos,
            "speed", 10.0f,
            "islocal", true,
            "easetype", iTween.EaseType.easeInOutExpo
        ) );
    }

    void onPlayerWeaponsChanged( PlayerController player ) {
        // Clearing the flag makes initialize rebind every weapon display; mPlayer stays set, so no
        // handlers are added again.
        mInitialized = false;
        initialize();
    }

    void onPlayerRemoved( PlayerController player ) {
        // Clearing the player sends Update back to polling for a join on this slot.
        mPlayer = null;
        mInitialized = false;
        _screamParticlesFull.enableEmission = false;
        _hpParticlesRegen.enableEmission = false;
        hideHUD( false );
        PlayerController mainPlayer = PlayerManager.getInstance().getMainPlayer();
        // The join prompt returns unless the removed player was the main player.
        if( mainPlayer != player ) {
            showStartUI( false );
        }
        _playerArrow.hide();
    }
    
    private void showStartUI( bool immediate = false ) {
        // Named tweens let repeated calls continue the same animation instead of restarting it; a
        // prompt already at full scale is simply snapped.
        if( iTween.IsRunningByName( _startMessage, "showStartUI" ) ) {
            return;
        }
        iTween.Stop( _startMessage );
        if( immediate || Utils.approximately( _startMessage.transform.localScale.x, 1.0f ) ) {
            _startMessage.transform.localScale = Vector3.one;
        } else {
            iTween.ScaleTo( _startMessage, iTween.Hash(
                "name", "showStartUI",
                "scale", Vector3.one,
                "time", 0.5f,
                "easetype", iTween.EaseType.easeOutExpo
            ) );
        }
    }

    private void hideStartUI( bool immediate = false ) {
        if( iTween.IsRunningByName( _startMessage, "hideStartUI" ) ) {
            return;
        }
        iTween.Stop( _startMessage );
        Vector3 vector = new Vector3( 0.0f, 0.0f, 1.0f );
        if( immediate || Utils.approximately( _startMessage.transform.localScale.x, 0.0f ) ) {
            _startMessage.transform.localScale = vector;
        } else {
            iTween.ScaleTo( _startMessage, iTween.Hash(
                "name", "hideStartUI",
                "scale", vector,
                "time", 0.25f
            ) );
        }
    }

    /// <summary>
    /// Grows to mHudScale, which carries HudScale in x and y.
    /// </summary>
    private void showHUD( bool immediate = false ) {
        iTween.Stop( _playerHud );
        if( immediate ) {
            _playerHud.transform.localScale = mHudScale;
        } else {
            iTween.ScaleTo( _playerHud, iTween.Hash(
                "scale", mHudScale,
                "time", 0.5f,
                "easetype", iTween.EaseType.easeOutExpo
            ) );
        }
    }

    private void hideHUD( bool immediate = false ) {
        iTween.Stop( _playerHud );
        Vector3 vector = new Vector3( 0.0f, 0.0f, 1.0f );
        if( immediate ) {
            _playerHud.transform.localScale = vector;
        } else {
            iTween.ScaleTo( _playerHud, vector, 0.25f );
        }
    }
}
