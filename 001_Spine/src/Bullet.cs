/*
 * Base projectile: it holds a fixed target velocity while gravity is off, bounces off or detonates
 * on collisions, and retires itself after a lifetime or after staying off-screen too long. It
 * registers with BulletManager in Start. Its lowercase update and fixedUpdate are not Unity
 * messages, so other code must call them each frame. Detonation hides the object, marks it
 * destroyed, and plays hit, ground or destroyed particles and sounds depending on what was hit.
 * Detachable particle systems are unparented in Awake so their trails can outlive the bullet; they
 * follow it each update and stop emitting once it is destroyed.
 */
using UnityEngine;

public class Bullet : MonoBehaviour {

	public System.Action<Bullet> OnBulletDestroyed;

	public BulletHitInfo _bulletHitInfo;
	public AudioClip[] _explodeSound;
	public AudioClip[] _bounceSound;
	public AudioClip _flightSound;
	public float DelayBeforeFlightSound;

	/// <summary>
	/// A non-positive LifeTime turns the lifetime limit off; only values above zero end the bullet
	/// in update.
	/// </summary>
	public float LifeTime = -1;
	/// <summary>
	/// Seconds the bullet may stay outside the viewport margins before it is retired; the timer
	/// resets whenever it comes back inside.
	/// </summary>
	public float OutsideBoundariesMaxTime = 1.0f;
	public ParticleSystem[] _detachableParticlesOnDestroy;
	public GameObject _renderObject;

	public int Damage = 0;

	protected float mTime = 0.0f;
	protected float mOutsideTime = 0.0f;

	/// <summary>
	/// A negative value allows unlimited bounces, zero detonates on the first contact, and a
	/// positive value allows that many bounces.
	/// </summary>
	public int BounceCount = 0;
	/// <summary>
	/// When set, every collision counts as bounceable, including vulnerable targets.
	/// </summary>
	public bool BounceOnEnemies = false;

	/// <summary>
	/// Both shake values must be positive for a collision detonation to shake the camera.
	/// </summary>
	public float CameraShakeTimeOnHit = -1f;
	public float CameraShakeAmountOnHit = -1f;
	public float BigBulletMinScale = 1.5f;

	/// <summary>
	/// update and the subclasses skip all their work unless the bullet is active and not destroyed.
	/// </summary>
	protected bool mActive = true;
	protected bool mDestroyed = false;

	protected int mBouncedCount = 0;

	public GameObject Owner {
		set {
			mOwner = value;
		}
		get {
			return mOwner;
		}
	}
	
	protected GameObject mOwner;

	/// <summary>
	/// mInitialVelocity keeps the launch velocity; mTargetVelocity is re-applied every update for
	/// gravity-free bullets and gives the direction used for bounces.
	/// </summary>
	protected Vector2 mInitialVelocity;
	protected Vector2 mTargetVelocity;
	protected Rigidbody2D mRigidbody;

	/// <summary>
	/// Local offsets of the detachable particles, captured before they are unparented, used to
	/// place them back relative to the bullet.
	/// </summary>
	protected Vector3[] mDetachableParticlesOffset;

	protected AudioSource mFlightSound;
	/// <summary>
	/// Countdown until the looped flight sound starts.
	/// </summary>
	protected float mTimeLeftForFlightSound;

	protected virtual void Awake()
	{
		mRigidbody = GetComponent<Rigidbody2D> ();

		// Without detachable particles Awake returns here, so the flight sound is not set up
		// either.
		if(_detachableParticlesOnDestroy == null) return;

		int count = _detachableParticlesOnDestroy.Length;
		mDetachableParticlesOffset = new Vector3[count];
		for(int i = 0; i < count; i++)
		{
			mDetachableParticlesOffset[i] = _detachableParticlesOnDestroy[i].transform.localPosition;
			// Unparenting lets the particles keep running when this object is disabled; the stored
			// offset restores their placement relative to the bullet.
			_detachableParticlesOnDestroy[i].transform.parent = null;
		}

		if(_flightSound != null)
		{
			mFlightSound = AudioManager.createLoopedSource(_flightSound);
			// The looped source is created stopped, and update starts it once
			// DelayBeforeFlightSound has elapsed.
			mFlightSound.Stop();
			mTimeLeftForFlightSound = DelayBeforeFlightSound;
		}
	}

	protected virtual void Start()
	{
		// Registration happens in Start, after every Awake, so a subclass's Awake setup is
		// finished by then.
		BulletManager.getInstance ().addBullet (this);
	}

	protected virtual void OnDestroy()
	{
		if(mFlightSound != null)
		{
			// The looped source lives outside this object and must be released explicitly.
			AudioManager.destroyLoopedSource(mFlightSound);
		}

		if (OnBulletDestroyed != null) {
			OnBulletDestroyed (this);
		}
	}

	public Rigidbody2D getRigidbody()
	{
		return mRigidbody;
	}

	public virtual void setVelocity(Vector2 velocity)
	{
		// All three velocities take the same value, and the bullet is rotated so its local x axis
		// points along the velocity; for example (0, 5) gives 90 degrees.
		mInitialVelocity = mTargetVelocity = mRigidbody.velocity = velocity;

		float angle = Mathf.Atan2 (velocity.y, velocity.x) * Mathf.Rad2Deg;
		transform.eulerAngles = new Vector3 (0, 0, angle);
	}

	protected Vector2 getCollisionContactsNormal(Collision2D collision)
	{
		Vector2 normal = Vector2.zero;
		
		// Sums the normals of all contact points and normalizes the sum into an averaged surface
		// normal; with no contacts the result is the zero vector.
		for(int i = collision.contacts.Length - 1; i >= 0; i--)
		{
			normal += collision.contacts[i].normal;
		}
		
		return normal.normalized;
	}

	protected virtual void bounceBullet(Collision2D collision)
	{
		// Reflects the unit direction of the target velocity about the averaged normal and
		// rescales it, so speed is kept; setVelocity also realigns the rotation.
		float currentSpeed = mTargetVelocity.magnitude;
		setVelocity(Utils.reflect((Vector2)(mTargetVelocity / currentSpeed), getCollisionContactsNormal (collision)) * currentSpeed);

		onBulletBounce (collision);
	}

	protected virtual bool shouldBounce(Collision2D collision)
	{
		// Ground always bounces; other colliders bounce only when they have no DamageReceiver or
		// theirs is currently invulnerable, so vulnerable targets take the hit.
		if (BounceOnEnemies || 
			collision.collider.gameObject.layer == Utils.GroundLayer) {
			return true;
		}
		DamageReceiver receiver = collision.collider.gameObject.GetComponent<DamageReceiver> ();
		return receiver == null || !receiver.isVulnerable ();
	}

	protected virtual void OnCollisionEnter2D(Collision2D collision)
	{
	
		// The counter advances only when BounceCount is positive, even on contacts that then
		// detonate; with BounceCount 2 the first two contacts can bounce and the third detonates.
		if (BounceCount < 0 || (BounceCount > 0 && mBouncedCount++ < BounceCount)) {
			if (shouldBounce (collision)) {
				bounceBullet (collision);
				return;
			}
		}
		detonate (collision);
	}

	protected virtual void OnCollisionStay2D(Collision2D collision)
	{
		bool detonate = false;
		// Sustained contact is rechecked only for bouncing bullets against bounceable colliders;
		// any other contact is ignored here.
		if (BounceCount != 0 && shouldBounce (collision)) {

			Vector2 normal = getCollisionContactsNormal (collision);
			// A positive dot product means the bullet already moves away from the surface, so it
			// is left alone; otherwise it still presses in and is bounced or detonated by the same
			// count rule as on entry.
			if (Vector2.Dot (normal, mRigidbody.velocity.normalized) > 0.00001f) {
				detonate = false;
			} else {
				if (BounceCount < 0 || (BounceCount > 0 && mBouncedCount++ < BounceCount)) {
					if (shouldBounce (collision)) {
						bounceBullet (collision);
						return;
					}
				}
				detonate = true;
			}
		}
		if (detonate) {
			this.detonate (collision);
		}
	}

	protected virtual bool isOutsideBoundaries()
	{
		// Converts the world position to viewport coordinates through the camera that renders the
		// render object's layer, with a 10% margin on each side.
		Camera camera = tk2dCamera.CameraForLayer (_renderObject.layer).GetComponent<Camera> ();

		Vector3 viewportPos = camera.ScreenToViewportPoint (camera.WorldToScreenPoint (
			transform.position));
		
		// Bullets under gravity may leave through the top and fall back, so only the left, right
		// and bottom edges count for them.
		if(mRigidbody != null && mRigidbody.gravityScale > 0)
		{
			return viewportPos.x < -0.1f || viewportPos.x > 1.1f || viewportPos.y < -0.1f;
		}
		else
		{
			return viewportPos.x < -0.1f || viewportPos.x > 1.1f || viewportPos.y < -0.1f || viewportPos.y > 1.1f;	
		}
	}

	public virtual void update()
	{
		if(!mActive || mDestroyed) return;
		
		// Keeps the unparented particles at their original offsets from the moving bullet.
		for(int i = _detachableParticlesOnDestroy.Length - 1; i >= 0; i--)
		{
			_detachableParticlesOnDestroy[i].transform.position = transform.TransformPoint(mDetachableParticlesOffset[i]);
		}
		
		// Gravity-free bullets are held at the target velocity each frame, overriding drag or
		// collision changes; subclasses steer by changing mTargetVelocity.
		if(Utils.approximately(mRigidbody.gravityScale, 0))
		{
			mRigidbody.velocity = mTargetVelocity;
		}

		if(isOutsideBoundaries ())
		{
			mOutsideTime += Time.deltaTime;
		}
		else
		{
			mOutsideTime = 0;
		}
		
		mTime += Time.deltaTime;
		// Lifetime and off-screen expiry hide the bullet without any impact effects.
		if (( LifeTime > 0  &&  mTime > LifeTime) || mOutsideTime >= OutsideBoundariesMaxTime)
		{
			gameObject.SetActive(false);
			setDestroyed();
		}

		// flight sound
		mTimeLeftForFlightSound -= Time.deltaTime;
		// The countdown keeps running, and the sound starts once it reaches zero while the bullet
		// is alive.
		if(!mDestroyed && mTimeLeftForFlightSound <= 0 && mFlightSound != null && !mFlightSound.isPlaying)
		{
			mFlightSound.Play();
		}
	}

	public virtual void fixedUpdate()
	{
	}

	public virtual bool willDestroyWithScream()
	{
		return true;
	}

	public virtual bool isDestroyed()
	{
		return mDestroyed;
	}

	public virtual void detonate(Collision2D collision)
	{
		// Hiding and marking the bullet destroyed come first, so subclasses calling base can check
		// mDestroyed afterwards.
		gameObject.SetActive(false);

		setDestroyed ();

		EffectsPrefabsManager effectsPrefabs = EffectsPrefabsManager.getInstance ();
		// A null collision means a detonation not caused by contact.
		DamageReceiver hitReceiver = collision == null ? null : collision.collider.gameObject.GetComponent<DamageReceiver> ();

		Vector3 hitPos;
		if (collision != null) {
			// Effects sit at the first contact point, with a z 1.5 less than the hit object's.
			hitPos = collision.contacts [0].point;
			hitPos.z = collision.collider.gameObject.transform.position.z - 1.5f;
		} else {
			hitPos = transform.position;
		}

		// Damageable targets are told of the hit and get hit or invulnerable particles; ground
		// gets tile effects by angle and walls get invulnerable particles; a null collision gets
		// destroyed particles; any other collider gets none.
		if (hitReceiver != null) {
			hitReceiver.onBulletHit (this, collision.collider);
			if (hitReceiver.isVulnerable ()) {
				playParticles (_bulletHitInfo.HitParticles, 0, hitPos);
			} else {
				playParticles (_bulletHitInfo.InvulnerableHitParticles, 0, hitPos);
			}
		}
		// check if we hit the ground
		else if(collision != null && collision.gameObject.layer == LayerMask.NameToLayer ("Ground")) {

			if (!collision.gameObject.CompareTag ("wall")) {
				// The contact normal's angle in degrees, e.g. 90 for a floor normal (0, 1),
				// selects the tile effect and sound and rotates the ground particles.
				float angle = Mathf.Atan2 (collision.contacts [0].normal.y, collision.contacts [0].normal.x) * Mathf.Rad2Deg;
				playParticles (effectsPrefabs.getTilePrefabForAngle (angle), 0, hitPos);
		
				playParticles (_bulletHitInfo.GroundParticles, angle, hitPos);
		
				// play the corresponding tile sound
				AudioManager.playOneShot (effectsPrefabs.getSoundForAngle (angle), hitPos);

			} else {
				playParticles (_bulletHitInfo.InvulnerableHitParticles, 0, hitPos);
			}
			// Subclasses react to every ground-layer hit, wall or not.
			onGroundHit ();
		}
		else if(collision == null) {

			playParticles(_bulletHitInfo.BulletDestroyedParticles, 0, hitPos);
			
		}
		
		if(_explodeSound != null && _explodeSound.Length > 0)
		{
			AudioManager.playOneShot(_explodeSound[Random.Range(0, _explodeSound.Length)], hitPos);
		}

		if(collision != null && CameraShakeTimeOnHit > 0 && CameraShakeAmountOnHit > 0)
		{
			CameraFollow follow = GameController.getInstance()._gameCameraFollow;
			follow.addCameraShake(CameraShakeTimeOnHit, Vector2.one * CameraShakeAmountOnHit);
		}
	}

	protected void playParticles(GameObject particlesPrefab, float angle, Vector3 pos)
	{
		// Empty prefab slots are skipped, so BulletHitInfo entries may be left unset; spawned
		// effects are handed to UpdateManager.
		if(particlesPrefab == null) return;
		GameObject wallParticles = Instantiate(particlesPrefab);
		wallParticles.transform.position = pos;
		wallParticles.transform.eulerAngles = new Vector3(0, 0, angle);
		UpdateManager.getInstance().add(wallParticles);
	}

	public virtual void destroyBullet()
	{
		// Unlike detonate, this leaves the object active and plays only the destroyed particles at
		// the bullet's own position.
		GameObject prefab = _bulletHitInfo.BulletDestroyedParticles;
		GameObject particles = (GameObject) Instantiate(prefab);
		particles.transform.position = transform.position;
		UpdateManager.getInstance().add(particles);
		setDestroyed ();
	}
	
	public virtual void onBulletBounce(Collision2D collision)
	{		
		
		// Only non-wall ground surfaces get tile particles and sound, while the bounce sound plays
		// on every bounce.
		if(collision.gameObject.layer == LayerMask.NameToLayer ("Ground") && !collision.gameObject.CompareTag("wall")) {
			
			EffectsPrefabsManager effectsPrefabs = EffectsPrefabsManager.getInstance();
			UpdateManager updateManager = UpdateManager.getInstance ();

			Vector3 contactPoint = collision.contacts[0].point;
			contactPoint.z = collision.collider.gameObject.transform.position.z - 1.5f;

			float angle = Mathf.Atan2(collision.contacts[0].normal.y, collision.contacts[0].normal.x) * Mathf.Rad2Deg;
			GameObject wallPrefab = effectsPrefabs.getTilePrefabForAngle(angle);
			GameObject wallParticles = (GameObject) Instantiate(wallPrefab);
			wallParticles.transform.position = contactPoint;
			updateManager.add(wallParticles);
			
			// play the corresponding tile sound
			AudioManager.playOneShot(effectsPrefabs.getSoundForAngle(angle), contactPoint);
		}
		
		if(_bounceSound != null && _bounceSound.Length > 0)
		{
			AudioManager.playOneShot(_bounceSound[Random.Range(0, _bounceSound.Length)]);
		}
	}

	protected virtual void onGroundHit()
	{

	}

	protected virtual void setDestroyed()
	{
		// Only the first call does anything: it moves the detachable particles into place and
		// stops their looping and emission, so particles already emitted can fade out.
		if (mDestroyed)
			return;
		mDestroyed = true;
		for(int i = _detachableParticlesOnDestroy.Length - 1; i >= 0; i--)
		{
			_detachableParticlesOnDestroy[i].transform.position = transform.TransformPoint(mDetachableParticlesOffset[i]);
			_detachableParticlesOnDestroy[i].loop = false;
			_detachableParticlesOnDestroy[i].enableEmission = false;
		}
	}
}
