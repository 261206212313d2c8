/*
 * A physics pillar that moves left and, when it touches the Ground layer, breaks into flying
 * pieces. startMoving gives it leftward velocity. The first Ground contact while Moving starts the
 * breakup and a timer, and fixedUpdate later removes the pieces and fires _onFinishedTrigger.
 * shouldDestroy tells the update system to remove the object once the pillar reaches Destroyed.
 */
using UnityEngine;
using System;

public class PreludePillar : UpdatableObject
{
    public AudioClip        _blowupSound;

    public GameObject       _destructionParticlesPrefab;
    public GameObject[]     _pillarComponents;
    public GameObject       _pillarRailComponent;
    public float            _speed;
    public float            DestructionMinXVelocity;
    public float            DestructionMaxXVelocity;
    public ScriptTrigger    _onFinishedTrigger;

    public float            TimeAfterDestruction        = 3f;
    public float            DestructionMinYVelocity     = 3f;
    public float            DestructionMaxYVelocity     = 4f;
    public float            DestructionMinAngularVelocity  = 40f;
    public float            DestructionMaxAngularVelocity  = 80f;
    public float            DestructionCameraShakeTime  = 0.25f;
    public float            DestructionCameraShakeAmount= 0.05f;

    enum PillarState
    {
        Waiting,
        Moving,
        Destroying,
        Destroyed
    }
    PillarState         mPillarState;

    Rigidbody2D         mRigidbody;
    float               mTimeLeft;

    protected override void Start()
    {
        base.Start();

        mRigidbody               = GetComponent<Rigidbody2D>();
        // Cleared so the pillar stays still in Waiting until startMoving.
        mRigidbody.velocity      = Vector2.zero;

        mPillarState             = PillarState.Waiting;
    }

    public override void fixedUpdate()
    {
        switch (mPillarState)
        {
            case PillarState.Waiting:
            {

            }
            break;

            case PillarState.Moving:
            {

            }
            break;

            // Waits for TimeAfterDestruction after the breakup, so the pieces stay visible before
            // being removed.
            case PillarState.Destroying:
            {
                mTimeLeft -= Time.deltaTime;
                if (mTimeLeft <= 0)
                {
                    foreach (GameObject go in _pillarComponents)
                    {
                        Destroy(go);
                    }

                    mPillarState = PillarState.Destroyed;

                    _onFinishedTrigger.trigger();
                }
            }
            break;

            case PillarState.Destroyed:
            {

            }
            break;
        }
    }

    public void startMoving()
    {
        mRigidbody.velocity      = new Vector2(-_speed, 0);
        mPillarState             = PillarState.Moving;
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        onCollision(collider);
    }

    /// <summary>
    /// Stay is handled as well as Enter, so a collider already touching Ground when movement starts
    /// still triggers the breakup.
    /// </summary>
    void OnTriggerStay2D(Collider2D collider)
    {
        onCollision(collider);
    }

    private void onCollision(Collider2D collider)
    {
        // The state check limits the breakup to one run: it leaves Moving at once, and its own
        // rigidbody and colliders are then removed.
        if (mPillarState != PillarState.Moving ||
            collider.gameObject.layer != LayerMask.NameToLayer("Ground"))
        {
            return;
        }

        mPillarState        = PillarState.Destroying;

        Destroy(mRigidbody);
        mRigidbody          = null;

        Collider2D[] colliders = GetComponents<Collider2D>();
        foreach (Collider2D collider2 in colliders)
        {
            Destroy(collider2);
        }

        GameObject instance = (GameObject)GameObject.Instantiate(_destructionParticlesPrefab);
        // The dust is placed 0.5 units toward the camera from the rail piece, which is then
        // hidden.
        instance.transform.position = _pillarRailComponent.transform.position - new Vector3(0, 0, 0.5f);
        _pillarRailComponent.SetActive(false);

        for (int i = 0; i < _pillarComponents.Length; ++i)
        {
            GameObject go = _pillarComponents[i];
            // Each piece is detached so it no longer follows the pillar's transform and moves only
            // by its own new rigidbody.
            go.transform.parent = null;

            float velY = UnityEngine.Random.Range(DestructionMinYVelocity, DestructionMaxYVelocity);
            // Pieces below the rail piece fly down, and the rest fly up.
            if (go.transform.position.y < _pillarRailComponent.transform.position.y)
            {
                velY = -velY;
            }

            Rigidbody2D rigidbody   = go.AddComponent<Rigidbody2D>();
            // The x velocity is always negated, so the pieces keep flying left like the pillar, as
            // long as the min and max values are positive.
            rigidbody.velocity      = new Vector2(-UnityEngine.Random.Range(DestructionMinXVelocity, DestructionMaxXVelocity), velY);
            rigidbody.angularVelocity           = UnityEngine.Random.Range(DestructionMinAngularVelocity, DestructionMaxAngularVelocity);
        }

        CameraFollow cameraFollow = GameController.getInstance()._gameCameraFollow;
        cameraFollow.addCameraShake(DestructionCameraShakeTime, Vector2.one * DestructionCameraShakeAmount);

        AudioManager.playOneShot(_blowupSound, true);

        mTimeLeft           = TimeAfterDestruction;
    }

    public override bool shouldDestroy()
    {
        return mPillarState == PillarState.Destroyed;
    }
}
