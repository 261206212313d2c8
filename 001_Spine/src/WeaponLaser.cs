/*
 * Fires a continuous bouncing laser. fire only arms a short FireDetectTime window and stores the
 * aim, and update converts armed frames into whole shots at _shotsPerSecond. Each shot spends
 * energy, traces a reflecting beam from the fire point, and redraws the curve only when its points
 * moved. It then damages the last thing hit unless that is ground. Update also grows, shrinks and
 * scrolls the beam.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class WeaponLaser : Weapon {
	public TexturedPolyLine _beamLine;
	public GameObject _bounceParticlesPrefab;

	public float _shotsPerSecond = 10;
	public int _maxBounceCount = 3;

	public float FireDetectTime = 0.1f;
	public float TextureOffsetSpeed = -3;
	public float MaxHeightScale = 0.1f;
	public float ScaleSpeed = 10;
	public int CurveSlices = 15;
	public float CurveTension = 0.1f;

	private float mFireTimeLeft;
	private Vector2 mFireOrigin;
	private Vector3 mFireDirection;
	private ModifiersAttributes mFireModifier;
	private float mShotsRemainder;

	private Vector2[] mPrevHitPoints;

	/// <summary>
	/// Because the beam is unparented and placed at the world origin, the world-space hit points
	/// given as its local points are drawn where they were traced.
	/// </summary>
	protected override void Awake () {
		base.Awake();
		_beamLine.transform.parent = null;
		_beamLine.transform.position = Vector3.zero;
	}

	protected override void Start () {
		base.Start ();
	}

	protected override void OnDestroy () {
		if (_beamLine != null && _beamLine.gameObject != null) {
			Object.Destroy(_beamLine.gameObject);
		}
		base.OnDestroy ();
	}

	/// <summary>
	/// Each accepted call re-arms the firing window; a blocked call closes the window and drops the
	/// shot fraction, so update stops firing.
	/// </summary>
	public override void fire(Vector2 origin, Vector3 direction, ModifiersAttributes modifier) {
		if (!canFire() || mTimeForNextShot > 0) {
			mFireTimeLeft = 0;
			mShotsRemainder = 0;
			return;
		}

		mFireTimeLeft = FireDetectTime;
		mFireOrigin = origin;
		mFireDirection = direction;
		mFireModifier = modifier;
	}

	/// <summary>
	/// Returns the first hit in RaycastAll order that isn't a one-way ground platform, or else a
	/// default hit that tests false.
	/// </summary>
	private RaycastHit2D getRayHit(Vector2 pos, Vector2 dir, float distance, int layer) {
		RaycastHit2D hit = new RaycastHit2D();
		RaycastHit2D[] hits = Physics2D.RaycastAll(pos, dir, distance, layer);
		var n = hits == null ? 0 : hits.Length;
		for (int i = 0; i < n; ++i) {
			// check if it's a 1-way target.
			var obj = hits[i].collider.gameObject;
			if (obj.layer == Utils.GroundLayer) {
				var platformEffector = obj.GetComponent<PlatformEffector2D>();
				if (platformEffector != null && platformEffector.useOneWay)
					continue;
			}
			
			return hits[i];
		}
		return hit;
	}
	
	/// <summary>
	/// One shot: energy and the next-shot delay are charged first, and energy that runs out is
	/// clamped to zero and starts cooldown.
	/// </summary>
	private void updateFire(Vector2 origin, Vector3 direction, ModifiersAttributes modifier) {
		mEnergy -= _energyPerShot;
		mTimeForNextShot = Random.Range(_minDelayBetweenShots, _maxDelayBetweenShots);
		if (mEnergy <= 0) {
			mEnergy = 0;
			mCoolingDown = true;
		}

		int hitLayer = 1 << Utils.GroundLayer |
			(1 << LayerMask.NameToLayer("Platform Enemies")) |
			(1 << LayerMask.NameToLayer("Nowall Enemies")) |
			(1 << LayerMask.NameToLayer("All Objects")) |
			(1 << LayerMask.NameToLayer("Bullet Area All")) |
			(1 << LayerMask.NameToLayer("Bullet Area Player"));
		
		RaycastHit2D hit;
		
		int bounceCount = 0;	// for optimization, we don't calculate bounces after 3 (count starting from 0)

		Vector2 firePos = _firePoint.position;
		Vector2 fireDir = direction;

		float fireAngle = Mathf.Atan2(fireDir.y, fireDir.x) * Mathf.Rad2Deg;

		// Create an extra raycast along the direction or else the segments of weapon will be incorrectly distributed if 
		// an unfortunate collision occurs right in between those segments.
		hit = Physics2D.Linecast(origin, firePos, hitLayer);
		if (hit) {
			// With the origin at (0,0) and a block at (1,0), the beam starts at (0.9,0), short of
			// the obstacle.
			firePos = origin + (hit.point - origin) * 0.9f;
		}

		List<Vector2> hitPoints = new List<Vector2>();
		hitPoints.Add(firePos);

		float cfLaserLength = 1000.0f;
		// The post-increment test allows 1 + _maxBounceCount rays, so with 3 there are four
		// segments and five points, unless a miss or a false shouldBounce ends the loop sooner.
		do {
			hit = getRayHit(firePos, fireDir, cfLaserLength, hitLayer);
			if (hit) {	
				// Stopping at 99% of the way to the hit keeps the next ray's start short of the
				// surface.
				Vector2 newPos = firePos + hit.fraction * fireDir * cfLaserLength * 0.99f;

				firePos = newPos;

				fireDir = Utils.reflect(fireDir, hit.normal);

				// add a segment
				hitPoints.Add(firePos);
			} else {
				// add a segment infinitely
				firePos += fireDir * cfLaserLength;
				hitPoints.Add(firePos);
			}

			if (hit) {
				onLaserBounce(hit);
			}
			
			if (hit && !shouldBounce(hit)) {
				break;
			}
			
			if (!hit) {
				break;
			}
		} while (bounceCount++ < _maxBounceCount);


		// The curve mesh is rebuilt only if the point count or any point differs from the previous
		// shot.
		bool hitChanged = true;
		if (mPrevHitPoints != null && mPrevHitPoints.Length == hitPoints.Count) {
			bool allSame = true;
			for (int i = hitPoints.Count - 1; i >= 0; --i) {
				if (!Utils.approximately(mPrevHitPoints[i].x, hitPoints[i].x) ||
				    !Utils.approximately(mPrevHitPoints[i].y, hitPoints[i].y)) {
					allSame = false;
					break;
				}
			}

			hitChanged = !allSame;
		}

		mPrevHitPoints = hitPoints.ToArray();

		if (hitChanged) {
			_beamLine._localPoints = Utils.makeCatmullRomCurve(mPrevHitPoints, CurveSlices, false, CurveTension);
			_beamLine.updateMesh();
		}

		// Only the last ray's collider is damaged, and only if it is not ground. The int roll
		// excludes the maximum and the scaled value is floored, so a roll of 7 with a 1.5
		// multiplier gives 10.
		if (hit && hit.collider.gameObject.layer != Utils.GroundLayer) {
			int damage = Random.Range(_minBulletDamage, _maxBulletDamage);
			damage = Mathf.FloorToInt(damage * modifier.damageDoneMultiplier);
			
			DamageReceiver damageReceiver = hit.collider.gameObject.GetComponent<DamageReceiver>();
			if (damageReceiver != null) { 
				damageReceiver.onBulletHit(mOwner, hit.point, damage, hit.collider);
			}
		}

		playShootParticles(_firePoint.position, fireAngle);
		playFireSound();
	}

	/// <summary>
	/// Ground always reflects the beam, a vulnerable DamageReceiver stops it, and any other
	/// collider reflects it.
	/// </summary>
	protected virtual bool shouldBounce(RaycastHit2D hit) {
		if (hit.collider.gameObject.layer == Utils.GroundLayer) {
			return true;	
		}

		var receiver = hit.collider.gameObject.GetComponent<DamageReceiver>();
		if (receiver != null && receiver.isVulnerable()) {
			return false;
		}

		return true;
	}
	
	public override void update () {
		base.update ();

		mFireTimeLeft -= Time.deltaTime;

		Vector2 textureScale = _beamLine._textureScale;

		if (mFireTimeLeft <= 0) {
			textureScale.y = Mathf.Max(0, textureScale.y - ScaleSpeed * Time.deltaTime);
			mShotsRemainder = 0;
		} else {
			// At 10 shots per second and 0.016 s frames, 0.16 accrues each frame; the seventh
			// frame reaches 1.12, firing one shot and keeping 0.12.
			float shotCount = _shotsPerSecond * Time.deltaTime + mShotsRemainder;

			// Note that most often the shotCount will be less than 1.0f, and as a result would always truncate to 0.
			int realShotCount = Mathf.FloorToInt(shotCount);
			mShotsRemainder = shotCount - realShotCount;
			for (int i = 0; i < realShotCount; ++i) {
				if (canFire()) {
					updateFire(mFireOrigin, mFireDirection, mFireModifier);
				}
			}

			// Growth starts only on a frame that fired, then rises at ScaleSpeed per second up to
			// MaxHeightScale.
			if (!Utils.approximately(textureScale.y, 0f) || realShotCount > 0) {
				textureScale.y = Mathf.Min(MaxHeightScale, textureScale.y + ScaleSpeed * Time.deltaTime);
			}
		}

		// Refreshing on the frame the height changes lets the shrink to zero show; % 1 keeps the
		// scroll offset between -1 and 1.
		if (textureScale.y > 0.0001f || !Utils.approximately(_beamLine._textureScale.y, textureScale.y)) {
			_beamLine._textureScale = textureScale;
			_beamLine._xTextureOffset = (_beamLine._xTextureOffset + TextureOffsetSpeed * Time.deltaTime) % 1;
			_beamLine.updateMesh();
		}
	}

	private void onLaserBounce(RaycastHit2D hit) {
		Vector3 hitPoint = hit.point;
		hitPoint.z = _beamLine.transform.position.z - 0.1f;

		float angle = Mathf.Atan2(hit.normal.y, hit.normal.x) * Mathf.Rad2Deg;

		if (_bounceParticlesPrefab != null) {
			var obj = Instantiate(_bounceParticlesPrefab) as GameObject;
			obj.transform.position = hitPoint;
			obj.transform.eulerAngles = new Vector3(0, 0, angle);
		}

		// Ground hits not tagged wall also spawn a tile effect and a sound picked by the normal's
		// angle.
		if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Ground") && !hit.collider.CompareTag("wall")) {
			var effects = EffectsPrefabsManager.getInstance();
			var prefab = effects.getTilePrefabForAngle(angle);
			var obj = Instantiate(prefab) as GameObject;
			obj.transform.position = hitPoint;
			AudioManager.playOneShot(effects.getSoundForAngle(angle), hitPoint, true);
		}
	}

	public override float getDPS() {
		float avgDamage = (_maxBulletDamage + _minBulletDamage) * 0.5f;
		return _shotsPerSecond * avgDamage;
	}

	public override float getRateOfFire() {
		return _shotsPerSecond;
	}
}
