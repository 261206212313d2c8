/*
 * Applies one radial explosion. On Start it shakes the camera, adds vibration and clones its
 * particle child. On the first fixedUpdate it casts a fan of lines out to _radius and builds a
 * visible mesh from where each line stops. It then damages every DamageReceiver it reached,
 * blending from _innerDamage at the center to _outterDamage at the edge. After that single tick,
 * shouldDestroy returns true.
 */
using UnityEngine;
using System.Collections.Generic;

public class Explosion : UpdatableObject {
    public float _radius;
    public float _innerDamage;
    public float _outterDamage;

    public GameObject _particles;
    public ExplosionMesh _explosionMesh;

    public float _cameraShakeTime;
    public float _cameraShakeAmount;
    public float _vibrationAmount = 0.4f;

    protected GameObject mOwner;
    private bool mDone;
    private GameObject mParticles;

    public GameObject Owner {
        get { return mOwner; }
        set { mOwner = value; }
    }

    protected override void Start() {
        base.Start();

        CameraFollow cf = GameController.getInstance()._gameCameraFollow;
        cf.addCameraShake(_cameraShakeTime, Vector2.one * _cameraShakeAmount);

        VibrationManager.getInstance().addVibration(VibrationManager.VibrationType.CameraShake, _vibrationAmount, _cameraShakeTime);

        // The clone takes the original's position, rotation and parent, and the original child is
        // then destroyed.
        mParticles = (GameObject) Instantiate(_particles, _particles.transform.position, _particles.transform.rotation);
        mParticles.transform.parent = _particles.transform.parent;

        Destroy(_particles);
    }

    public override void fixedUpdate() {
        if(mDone) {
            return;
        }

        // Particles and mesh are detached from this object so they are not destroyed with it.
        mParticles.transform.parent = null;
        _explosionMesh.gameObject.SetActive(true);
        _explosionMesh.transform.parent = null;

        mDone = true;

        int groundLayer = LayerMask.NameToLayer("Ground");
        // One bit per named layer; the lines report only colliders on these layers.
        int layerMask =    (1 << groundLayer) 
                        | (1 << LayerMask.NameToLayer("Player Collider")) 
                        | (1 << LayerMask.NameToLayer("Bullet Area Player")) 
                        | (1 << LayerMask.NameToLayer("Bullet Area Enemies")) 
                        | (1 << LayerMask.NameToLayer("Bullet Area All"))
                        | (1 << LayerMask.NameToLayer("Platform Enemies"))
        				| (1 << LayerMask.NameToLayer("Nowall Enemies"));

        Dictionary<DamageReceiver, Collider2D> hits = new Dictionary<DamageReceiver, Collider2D>();

        _explosionMesh.setCenter(transform.position, _radius);
        // 0.1308997 radians is 7.5 degrees, giving about 48 lines around the circle.
        const float ANGLE_INCREMENT = 0.1308997f;
        for(float angle = 0f; angle < Mathf.PI * 2f; angle += ANGLE_INCREMENT) {
            Vector2 pos = transform.position;
            pos += new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * _radius;

            Vector2 farthestPoint = pos;

            // Physics2D returns these hits nearest first, so a break stops the line at that hit.
            RaycastHit2D[] aHits = Physics2D.LinecastAll(transform.position, pos, layerMask);
            foreach(RaycastHit2D hit in aHits) {
                if(hit.collider.gameObject.layer == groundLayer) {
                    PlatformEffector2D pe = hit.collider.gameObject.GetComponent<PlatformEffector2D>();
                    // One-way platforms neither stop the line nor mark the mesh edge.
                    if(pe != null && pe.useOneWay) {
                        continue;
                    }
                    farthestPoint = hit.point;
                    break;
                } else {
                    DamageReceiver bulletReceiver = hit.collider.gameObject.GetComponent<DamageReceiver>();
                    if(bulletReceiver == null) {
                        continue;
                    }

                    // The dictionary keeps each receiver once across all lines, with the collider
                    // from the last line that hit it.
                    hits[bulletReceiver] = hit.collider;

                    // A receiver that blocks view is still damaged but shields whatever lies
                    // behind it on this line.
                    if(bulletReceiver.blocksView()) {
                        farthestPoint = hit.point;
                        break;
                    }
                }
            }
            // With no stopping hit, the point lies at the full radius.
            _explosionMesh.addPoint(farthestPoint);
        }
        _explosionMesh.buildMesh();

        foreach(var pair in hits) {
            // Distance is measured to the receiver's transform, not to the hit point. Example:
            // inner 100 and outer 20 at half the radius give 100·0.5 + 20·0.5 = 60.
            float distance = (pair.Key.transform.position - transform.position).magnitude;
            float factor = Mathf.Clamp01(distance / _radius);
            int damage = Mathf.RoundToInt(_innerDamage * (1f - factor) + _outterDamage * factor);

            // Damage is credited to Owner, or to this explosion object when no owner is set.
            pair.Key.onBulletHit(mOwner == null ? gameObject : mOwner, transform.position, damage, pair.Value);
        }
    }

    public override bool shouldDestroy() {
        return mDone;
    }
}
