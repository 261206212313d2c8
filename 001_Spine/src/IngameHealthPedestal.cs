/*
 * An enemy that stays in place and only takes bullet damage. Its life fraction chooses which
 * status object is shown, and crossing a threshold swaps the object and plays a crack sound. On
 * death it releases its token. When the token's catch is reported, it saves a key for this
 * pedestal and level, so later loads start it dead with the token removed.
 */
using UnityEngine;

public class IngameHealthPedestal : Enemy
{
    //Destroying pedestal
    public AudioClip _crackSound;
    public string _pedestalId;
    public GameObject[] _statusObjects;
    public float[] _minHealthPercentages;
    public float _startHealthPercentage = 1.0f;
    public IngameHealthToken _token;
    public GameObject _hitParticlesPrefab;

    protected string getSaveKey()
    {
        // For id "a" in a level named "level1", the key is "pedestaldestroyed_a_level1".
        return "pedestaldestroyed_" + _pedestalId + '_' + LevelManager.getInstance().getCurrentLevelName();
    }

    protected override void Awake()
    {
        base.Awake();
        _token._owner = this;
        // Reduces the starting life, rounding down: 10 at 0.55 gives 5.
        mLife = Mathf.FloorToInt(mLife * _startHealthPercentage);
        setHealthStatusObjects(getHealthStatusIndex());
    }

    protected override void Start()
    {
        base.Start();
        // A nonzero saved value means the token was already caught in this level.
        if (SaveManager.getInstance().getInt(getSaveKey(), 0) != 0)
        {
            //Already destroyed
            mLife = 0;
            setHealthStatusObjects(0);
            mLifeState = LifeState.Dead;
            Destroy(_token.gameObject);
            UpdateManager.getInstance().changeLayer(this, LayerMask.NameToLayer("Dead Body"));
        }
    }

    protected override void updateLiving()
    {
        //Do nothing but float in the background
    }

    public override void dealDamage(int damage)
    {
        int lOldStatus = getHealthStatusIndex();
        base.dealDamage(damage);
        int lNewStatus = getHealthStatusIndex();
        if (lOldStatus != lNewStatus)
        {
            setHealthStatusObjects(lNewStatus);
            AudioManager.playOneShot(_crackSound);
        }
    }

    public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider)
    {
        // Hits are ignored unless the pedestal is living, initialized and not marked for
        // destruction.
        if (mLifeState != LifeState.Living || mShouldDestroy || !mInitialized) return;

        //Everything happens in here
        dealDamage(damage);


        if (mLifeState == LifeState.Living)
        {
            Vector2 lToBullet = bulletPosition - getCenter();
            // Atan2 with y 0 yields 0 degrees for a bullet on the right and 180 for one on the
            // left, so particles only flip horizontally.
            float lAngle = Mathf.Atan2(0, lToBullet.x) * Mathf.Rad2Deg;
            Vector3 lParticlesPosition = bulletPosition;
            lParticlesPosition.z = lParticlesPosition.z - 0.3f;
            GameObject.Instantiate(_hitParticlesPrefab, lParticlesPosition, Quaternion.Euler(0, 0, lAngle));
        }

    }

    protected override void playDeadAnimation()
    {
        base.playDeadAnimation();
        _token.releaseToken();
    }

    int getHealthStatusIndex()
    {
        // Returns the first threshold index whose percentage is at or above the life fraction,
        // clamped to the last index. With thresholds 0.2, 0.5 and 1.0, a life of 40% gives index
        // 1. An empty array gives -1, which hides every status object.
        float lPercentage = (float)mLife / (float)Life;
        int lStatusI = 0;
        int lCount = _minHealthPercentages.Length;
        for (; lStatusI < lCount; ++lStatusI)
        {
            if (lPercentage <= _minHealthPercentages[lStatusI])
            {
                break;
            }
        }
        return Mathf.Min(lStatusI, lCount - 1);
    }

    void setHealthStatusObjects(int index)
    {
        for (int i = _statusObjects.Length - 1; i >= 0; --i)
        {
            _statusObjects[i].SetActive(index == i);
        }
    }

    public override bool shouldDestroy()
    {
        // Never destroyed, so it remains in the scene as a dead body.
        return false;
    }

    public void onHealthTokenCaught()
    {
        SaveManager lSaver = SaveManager.getInstance();
        lSaver.setInt(getSaveKey(), 1);
        lSaver.save();
    }

    protected override void updateOverrideRatio(float value)
    {
        foreach (GameObject lStatusObject in _statusObjects)
        {
            lStatusObject.GetComponent<Renderer>().material.SetFloat("_OverrideRatio", value);
        }
    }

}
