/*
 * Holds a hidden enemy and brings it out of the ground. After appear or showEnemy it waits a
 * random delay, shows a sprite and dirt with particles and sound, and grows the sprite vertically
 * with an elastic ease. It then releases and activates the enemy, destroys the sprite, waits
 * DelayBeforeFadeOut and fades the dirt. fixedUpdate steps through SpawnState using one countdown,
 * mTimeLeft. Setup is lazy and comes from Start, fixedUpdate or appear, whichever runs first.
 */
using UnityEngine;

public class GroundSpawn : EnemyContainer {
    enum SpawnState {
        Hidden,
        DelayBeforeAppear,
        Appearing,
        WaitingBeforeFadingOut,
        FadingOut,
        Done
    }

    public float MinDelayBeforeAppear = 0.1f;
    public float MaxDelayBeforeAppear = 0.5f;
    public float AppearTime = 1f;
    public float FadeOutTime = 0.25f;

    public AudioClip _spawnSound;
    public GameObject _dirtParticles;
    public tk2dSprite _dirtObject;
    public Enemy _enemy;
    public GameObject _sprite;
    float DelayBeforeAppear;
    public float DelayBeforeFadeOut;
    public bool _appearOnStart;

    private SpawnState mSpawnState;
    private float mTimeLeft;
    private float mOriginalScaleY;
    private bool mStarted;

    public GroundSpawn() {
    }
        
    private void initialize() {
        mSpawnState = SpawnState.Hidden;
        // The delay is drawn once per initialize, between 0.1 and 0.5 seconds by default, and
        // every later appear reuses it.
        DelayBeforeAppear = Random.Range(MinDelayBeforeAppear, MaxDelayBeforeAppear);
        _enemy.gameObject.SetActive(false);
        _sprite.SetActive(false);
        _dirtObject.gameObject.SetActive(false);
        mStarted = true;

        // The sprite's authored y scale; setScale multiplies progress by it.
        mOriginalScaleY = _sprite.transform.localScale.y;
    }

    protected override void Start() {
        base.Start();
        if(!mStarted) {
            initialize();
        }

        // Appear only if nothing has started the sequence yet, such as an earlier appear call.
        if(_appearOnStart && mSpawnState == SpawnState.Hidden) {
            appear();
        }
    }

    public override Enemy getEnemy() {
        return _enemy;
    }

    public override void fixedUpdate() {
        if(!mStarted) {
            initialize();
        }

        switch(mSpawnState) {
            case SpawnState.Hidden:
                break;
            case SpawnState.DelayBeforeAppear:
                mTimeLeft -= Time.deltaTime;
                if(mTimeLeft <= 0f) {
                    mTimeLeft = AppearTime;
                    mSpawnState = SpawnState.Appearing;
                    spawn();
                }
                break;
            case SpawnState.Appearing:
                mTimeLeft -= Time.deltaTime;
                // Progress runs from 0 to 1 across AppearTime: AppearTime 1 with 0.4 left gives
                // 0.6.
                setScale(EaseUtils.easeOutElastic(0f, 1f, 1f - Mathf.Clamp01(mTimeLeft / AppearTime)));
                if(mTimeLeft <= 0f) {
                    // Moving the enemy to this object's parent first means that destroying this
                    // container later does not take the enemy with it as a child.
                    _enemy.transform.parent = transform.parent;
                    _enemy.gameObject.SetActive(true);
                    Destroy(_sprite);
                    mTimeLeft = DelayBeforeFadeOut;
                    mSpawnState = SpawnState.WaitingBeforeFadingOut;
                }
                break;
            case SpawnState.WaitingBeforeFadingOut:
                mTimeLeft -= Time.deltaTime;
                if(mTimeLeft <= 0f) {
                    mTimeLeft = FadeOutTime;
                    mSpawnState = SpawnState.FadingOut;
                }
                break;
            case SpawnState.FadingOut:
                mTimeLeft -= Time.deltaTime;
                // Only the dirt fades; its alpha goes from 1 to 0 over FadeOutTime.
                setAlpha(EaseUtils.easeInOutSine(1f, 0f, 1f - Mathf.Clamp01(mTimeLeft / FadeOutTime)));
                if(mTimeLeft <= 0f) {
                    mSpawnState = SpawnState.Done;
                }
                break;
            case SpawnState.Done:
                break;
            default:
                break;
        }
    }

    public override bool shouldDestroy() {
        return mSpawnState == SpawnState.Done;
    }

    public override void showEnemy() {
        appear();
    }

    public void appear() {
        if(!mStarted) {
            initialize();
        }

        // Restarts the delay from whatever state the spawn is in.
        mSpawnState = SpawnState.DelayBeforeAppear;
        mTimeLeft = DelayBeforeAppear;
    }

    private void spawn() {
        // Scale 0 before showing keeps the sprite flat on its first visible frame.
        setScale(0f);
        _sprite.SetActive(true);
        _dirtObject.gameObject.SetActive(true);

        // The particles are a separate, unparented object at this position, offset by -1 on z.
        Instantiate(_dirtParticles, transform.position + new Vector3(0f, 0f, -1f), transform.rotation);

        if(_spawnSound != null) {
            AudioManager.playOneShot(_spawnSound, true);
        }
    }

    private void setScale(float scaleY) {
        Vector3 localScale = _sprite.transform.localScale;
        localScale.y = scaleY * mOriginalScaleY;
        _sprite.transform.localScale = localScale;
    }

    private void setAlpha(float alpha) {
        Color color = _dirtObject.color;
        color.a = alpha;
        _dirtObject.color = color;
    }
}
