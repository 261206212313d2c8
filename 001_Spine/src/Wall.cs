/*
 * A destructible stationary enemy. Each non-lethal hit shakes it around its starting position and
 * spawns a dirt effect chosen by the hit's angle from center. On death, each component piece is
 * made non-kinematic and blown outward with random angle, force and torque. Each piece then
 * shrinks once its rigidbody sleeps, and the wall is marked Dead when every piece reaches zero
 * scale. Subclasses can skip spawning through shouldInstantiate and change the destruction side
 * effect through onWallDestroyed, which by default destroys the _physicalObjects.
 */
using UnityEngine;
using System;

public class Wall : Enemy {

	public float MinBlowAngle = 10;
	public float MaxBlowAngle = 45;
	public float MinBlowForce = 100f;
	public float MaxBlowForce = 300f;
	public float MinBlowTorque = 10;
	public float MaxBlowTorque = 50;

	public float ScaleSpeed = 0.5f;

	public float ShakeTime = 0.25f;
	public float ShakeAmount = 0.5f;

	public AudioClip _breakSound;

	public GameObject[] _wallComponents;
	public GameObject[] _physicalObjects;
	public GameObject _blowupParticlesPrefab;

	public bool _permanentDestruction;

	/// <summary>
	/// Per-piece arrays indexed like _wallComponents: whether shrinking has started, and shrink
	/// progress from 0 to 1.
	/// </summary>
	private bool[] mScaling;
	private float[] mRatio;
	private float mShakeTimeLeft;
	/// <summary>
	/// Rest position captured in Start; shake offsets apply to it and it is restored when shaking
	/// ends.
	/// </summary>
	private Vector3 mPosition;

	protected override void Start() {
		// Returns before base.Start, so a suppressed wall never initializes.
		if (!shouldInstantiate()) {
			Destroy(gameObject);
			return;
		}

		base.Start();
		int len = _wallComponents.Length;
		mScaling = new bool[len];
		mRatio = new float[len];
		mPosition = transform.position;
		mShakeTimeLeft = 0;

		for (int i = 0; i < len; ++i) {
			mScaling[i] = false;
			mRatio[i] = 0;
		}
	}

	protected override void updateOverrideRatio(float value) {
		foreach (GameObject g in _wallComponents) {
			Renderer renderer = g.GetComponent<Renderer>();
			renderer.material.SetFloat("_OverrideRatio", value);
		}
	}

	/// <summary>
	/// Always reports not visible, whatever its state.
	/// </summary>
	public override bool isVisible() {
		return false;
	}
	
	public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider) {
		if (mLifeState != LifeState.Living || mShouldDestroy || !mInitialized) {
			return;
		}

		dealDamage(damage);
		bool alive = mLifeState == LifeState.Living;
		if (alive) {
			EffectsPrefabsManager manager = EffectsPrefabsManager.getInstance();
			// Angle from center to the impact in degrees; an impact straight above gives 90.
			Vector2 off = bulletPosition - getCenter();
			float angle = Mathf.Atan2(off.y, off.x) * Mathf.Rad2Deg;
			GameObject dirtPrefab = manager.getTilePrefabForAngle(angle);
			GameObject instance = (GameObject)Instantiate(dirtPrefab);
			instance.transform.position = bulletPosition;

			UpdateManager.getInstance().add(instance);
		}
	}

	public override void dealDamage(int damage) {
		base.dealDamage(damage);

		if (mLifeState == LifeState.Living) {
			// Only a hit that leaves the wall alive restarts the shake.
			mShakeTimeLeft = ShakeTime;
		}
	}

	protected override void playHitSound() {
		AudioManager.playOneShot(EffectsPrefabsManager.getInstance().getDirtSound(), transform.position);
	}

	protected override void playDeadAnimation() {
		foreach (GameObject g in _wallComponents) {
			Rigidbody2D rigidbody = g.GetComponent<Rigidbody2D>();
			rigidbody.isKinematic = false;

			float angle = UnityEngine.Random.Range(MinBlowAngle, MaxBlowAngle);
			// Pieces left of center get +90. With the defaults, right pieces fly at 10 to 45
			// degrees (up and right) and left pieces at 100 to 135 degrees (up and left).
			if (g.transform.localPosition.x < 0) {
				angle += 90;
			}

			angle *= Mathf.Deg2Rad;
			float force = UnityEngine.Random.Range(MinBlowForce, MaxBlowForce);
			rigidbody.AddForce(new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * force);
			rigidbody.AddTorque(UnityEngine.Random.Range(MinBlowTorque, MaxBlowTorque));
		}

		
		GameObject particles = (GameObject)Instantiate(_blowupParticlesPrefab);
		particles.transform.position = getCenter() + new Vector3(0, 0, -0.5f);
		
		AudioManager.playOneShot(_breakSound, getCenter());
		onWallDestroyed();
	}

	protected override void updateLiving() {
		base.updateLiving();

		// Past ShakeTime the wall snaps back to mPosition.
		mShakeTimeLeft -= Time.deltaTime;
		if (mShakeTimeLeft > 0) {
			Vector3 offset = Vector3.zero;
			offset.x = UnityEngine.Random.Range(-ShakeAmount, ShakeAmount);
			offset.y = UnityEngine.Random.Range(-ShakeAmount, ShakeAmount);
			transform.position = mPosition + offset;
		}
		else {
			transform.position = mPosition;
		}
	}

	protected override void updateDying() {
		bool done = true;
		int len = _wallComponents.Length;
		for (int i = 0; i < len; ++i) {
			if (mScaling[i]) {
				// Progress rises ScaleSpeed per second, so 0.5 gives a 2 s eased shrink from 1 to
				// 0.
				mRatio[i] = Mathf.Min(1, mRatio[i] + Time.deltaTime * ScaleSpeed);
				float scale = EaseUtils.easeInOutSine(1, 0, mRatio[i]);
				_wallComponents[i].transform.localScale = new Vector3(scale, scale, 1);
			}
			else if (_wallComponents[i].GetComponent<Rigidbody2D>().IsSleeping()) {
				mScaling[i] = true;
			}

			// A piece still above zero scale, including one whose rigidbody never sleeps, keeps
			// the wall in Dying.
			if (_wallComponents[i].transform.localScale.x > 0) {
				done = false;
			}
		}

		if (done) {
			mLifeState = LifeState.Dead;
		}
	}

	protected virtual bool shouldInstantiate() {
		return true;
	}

	protected virtual void onWallDestroyed() {
		foreach (GameObject obj in _physicalObjects) {
			Destroy(obj);
		}
		// The array is dropped after its objects are destroyed.
		_physicalObjects = null;
	}
}
