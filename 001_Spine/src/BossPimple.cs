/*
 * Provides a breakable weak spot bound to a named boss bone through a BoneReplace component that
 * re-places the sprite after each skeleton update. It cycles through Closed, Open and Destroyed
 * states, and only an Open pimple takes damage. Each non-fatal hit briefly flashes the sprite
 * through a shader value. At zero life it switches to the "Dead Body" layer, spawns a death
 * effect, gibs and sound, and finally reports itself to the boss.
 */
using UnityEngine;
using Spine;

public class BossPimple : DamageReceiver 
{
    public enum PimpleState
    {
        Closed,
        Open,
        Destroyed,
    }
    public Boss001 _boss;
    public string _boneName;
    public int Life;
    

    /// <summary>
    /// Starts as Closed, but Start replaces it with _initialState.
    /// </summary>
    private PimpleState mPimpleState = PimpleState.Closed;
    public PimpleState _initialState = PimpleState.Open;
    private int mLife;

    public tk2dSprite _sprite;
    public GameObject _gibLauncher;
    public AudioClip[] _hitSound;
    public AudioClip _deathSound;

    private BoneReplace mBoneReplace;

    /// <summary>
    /// Life is copied into mLife on each Start. A BoneReplace component on this same object is
    /// required, and it is given the bone and sprite before the first state is applied.
    /// </summary>
    protected override void Start () 
    {
        base.Start();
        mLife = Life;
        SkeletonAnimation animation = _boss._renderObject.GetComponent<SkeletonAnimation>();
        Bone bone = animation.skeleton.FindBone(_boneName);
        animation.UpdateComplete += onUpdatedSkeleton;
        mBoneReplace = gameObject.GetComponent<BoneReplace>();
        mBoneReplace.init(animation.skeleton, bone, _sprite);
        setPimpleState(_initialState);
    }

    public int getLife()
    {
        return mLife;
    }

    /// <summary>
    /// Only sprite visibility changes here, and a Destroyed pimple keeps its sprite shown. Layer
    /// changes happen in open() and die().
    /// </summary>
    private void setPimpleState(PimpleState state)
    {
        mPimpleState = state;
        switch(state)
        {
            case PimpleState.Open:
            _sprite.gameObject.SetActive(true);
            break;
            case PimpleState.Closed:
            _sprite.gameObject.SetActive(false);
            break;
            case PimpleState.Destroyed:
            _sprite.gameObject.SetActive(true);
            break;
        }
    }
    public override void fixedUpdate()
    {
        switch (mPimpleState)
        {
            case PimpleState.Closed:
                    break;
            case PimpleState.Open:
                    break;
            case PimpleState.Destroyed:
                    break;
        }
    }

    void onUpdatedSkeleton(SkeletonRenderer skeletonRenderer)
    {
        mBoneReplace.updateTransform();
    }

    public override bool shouldDestroy()
    {
        return false;
    }

    public override bool canAttachModifier()
    {
        return false;
    }

    public override void onModifierAttached(Modifier modifier)
    {
    }

    public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider)
    {
        if (mPimpleState != PimpleState.Open)  return;
        onHealthTaken(damage);
        Vector2 vector = bulletPosition - getCenter();
        // Subtracting 90 makes an upward vector read as 0 degrees. For example, a bullet directly
        // above gives atan2(1,0)=90, which becomes 0, and a bullet to the right gives -90. The hit
        // effect is then turned to face the bullet.
        float Angle = Mathf.Atan2(vector.y, vector.x) * Mathf.Rad2Deg - 90.0f;
        GameObject effect = (GameObject)Instantiate(EffectsPrefabsManager.getInstance().getEnemyHitPrefab());
        effect.transform.position = bulletPosition + new Vector3(0, 0, -.5f);
        effect.transform.Rotate(new Vector3(0, 0, Angle), Space.World);
    }

    public override void onBulletHit(Bullet bullet, Collider2D collider)
    {
        onBulletHit(bullet.Owner, bullet.transform.position, bullet.Damage, collider);

    }

    public override void onScreamReached(PlayerController sender)
    {

    }

    public override void onPlayerCallReached(PlayerController sender, bool shake)
    {

    }

    public override void onHealthGiven(int amount)
    {

    }

    public override void onHealthTaken(int amount)
    {
        // Outside Open, damage is ignored, and this also covers hits after death. For example,
        // with Life 3, a 1-damage hit leaves 2 and flashes. A following 2-damage hit reaches 0,
        // stops the flash, resets the shader value and dies.
        if (mPimpleState != PimpleState.Open)  return;
        mLife -= amount;
        if (mLife <= 0)
        {
            iTween.Stop(gameObject);
            updateOverrideRatio(0);
            die();
        }
        else
        {
            flashBody();
        }

        // The hit sound also plays on the killing hit, after die() has run.
        if (_hitSound != null && _hitSound.Length > 0)
        {
            AudioManager.playOneShot(_hitSound[Random.Range(0, _hitSound.Length)], getCenter(), true);
        }
    }

    public override void kill(KillReason reason)
    {
        // The maximum int brings any positive life to zero or below, but like normal damage it
        // only applies while Open.
        onHealthTaken(int.MaxValue);
    }
    /// <summary>
    /// Stopping running tweens first keeps overlapping flashes from fighting. The ratio climbs 0 to
    /// 1 in 0.01s, then onFlashFadeIn brings it back to 0 after a 0.025s delay.
    /// </summary>
    private void flashBody()
    {
        iTween.Stop(gameObject);
        iTween.ValueTo(gameObject, iTween.Hash("time", .01f, "from", 0.0f, "to", 1.0f,
                                                         "onupdate", "updateOverrideRatio",
                                                         "oncomplete", "onFlashFadeIn"));
    }

    public void updateOverrideRatio(float value)
    {
        // Renderer.material returns this renderer's own material instance, so only this sprite
        // flashes.
        _sprite.GetComponent<Renderer>().material.SetFloat("_OverrideRatio", value);
    }

    private void onFlashFadeIn()
    {
        iTween.ValueTo(gameObject, iTween.Hash("delay", .025f, "time", .01f, "from", 1.0f, "to", 0.0f,
                                                         "onupdate", "updateOverrideRatio"));
    }

    private void die()
    {
        UpdateManager.getInstance().changeLayer(this, LayerMask.NameToLayer("Dead Body"));
        setPimpleState(PimpleState.Destroyed);
        EffectsPrefabsManager prefabs = EffectsPrefabsManager.getInstance();

        GameObject deadEffect = (GameObject)Instantiate(prefabs.getSmallEnemyDeathPrefab());
        deadEffect.transform.position = getCenter() + new Vector3(0, 0, -.5f);
        launchGibs();

        if (_deathSound != null)
        {
            AudioManager.playOneShot(_deathSound, getCenter(), true);
        }
        // The boss is told last, after the state is Destroyed and all effects have spawned.
        _boss.onPimpleDestroyed(this);
    }
    protected virtual void launchGibs()
    {
        GameObject GibObject = (GameObject)Instantiate(_gibLauncher);
        GibsLauncher Gibs = GibObject.GetComponent<GibsLauncher>();
        GibObject.transform.position = getCenter();
        Gibs.launchGibs();
    }

    public void open()
    {
        // Puts the pimple on the "Platform Enemies" layer before opening it, so it becomes
        // hittable.
        gameObject.layer = LayerMask.NameToLayer("Platform Enemies");
        setPimpleState(PimpleState.Open);
    }

    private Vector3 getCenter()
    {
        return _sprite.transform.position;
    }

    public bool isDestroyed()
    {
        return mPimpleState == PimpleState.Destroyed;
    }
}
