/*
 * Runs a beam turret that cannot be damaged and whose state is one of Firing, Opening, Closing or
 * Closed. That state is advanced partly by timers in updateLiving and partly by Spine completion
 * callbacks. The animation names are generated from AnimationType, so each enum value must match a
 * lowercase clip name. While firing, the beam line's Y scale grows up to 1. The beam's hit points
 * feed the polygon hit collider and periodic end particles, and updateAttack damages any player
 * touching that collider.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Spine;

public class EnemyTurretBeam : EnemySkeleton
{
	public float ClosedTimeAfterScream;
	public float ScaleSpeed;

	public ParticlesController _startParticles;
	public GameObject _endParticlesPrefab;
	public float _particlesEmitInterval;

	public Beam _beam;
	public PolygonCollider2D _hitCollider;

	private TurretState mTurretState;
	private float mOpenTime;
	private float mTimeLeft;
	private float mTimeLeftForParticles;

	protected override void Start()
	{
		// Needs to be here to initialize the skeleton animations before calling the overrinden method.
		_animationNames = Enum.GetNames(typeof(AnimationType));
		for (int i = _animationNames.Length - 1; i >= 0; i--)
		{
			// For example, Opens becomes "opens"; the order stays that of the enum, so indices
			// match AnimationType.
			_animationNames[i] = _animationNames[i].ToLower();
		}

		base.Start();

		mSkeletonAnimation.state.Event += onEvent;

		// mOpenTime is the length of the Opens clip, and the Closed state uses it as the Opening
		// countdown.
		mOpenTime = mAnimations[(int)AnimationType.Opens].duration;

		// Particles.
		mTimeLeftForParticles = 0f;
		// The particle system keeps playing; only its emission is paused or resumed, based on the
		// beam's scale.
		_startParticles.setDontDestroy(true);
		_startParticles.play();
		_startParticles.pauseEmission();

		// Immediate start.
		startFiring();
	}

	protected override void updateLiving()
	{
		Vector3 scale = _beam._beamLine.transform.localScale;

		switch (mTurretState)
		{
		case TurretState.Firing:
			_beam.updateBeam();
			// Scale grows at ScaleSpeed per second and is clamped to 0..1. For example, a
			// ScaleSpeed of 2 takes half a second to go from 0 to full.
			scale.y = Mathf.Clamp01(scale.y + (ScaleSpeed * Time.deltaTime)); // Force scale.
			break;

		case TurretState.Opening:
			_beam.updateBeam();
			mTimeLeft -= Time.deltaTime;
			break;

		case TurretState.Closing:
			_beam.updateBeam();
			mTimeLeft -= Time.deltaTime;
			scale.y = Mathf.Clamp01(scale.y - (ScaleSpeed * Time.deltaTime)); // Shrink scale.
			break;
		
		case TurretState.Closed:
			scale.y = 0f;
			mTimeLeft -= Time.deltaTime;
			if (mTimeLeft <= 0f)
			{
				// After the closed countdown, the Opens animation plays, and onAnimationComplete
				// starts firing when it finishes.
				mTimeLeft = mOpenTime;
				mTurretState = TurretState.Opening;
				setAnimation((int)AnimationType.Opens);
			}
			break;
		}

		// Set scale.
		_beam._beamLine.transform.localScale = scale;
		// The beam object is disabled once its scale is effectively zero.
		_beam.gameObject.SetActive(Mathf.Abs(scale.y) > 0.001f);

		// Particles.
		bool enableParticles = scale.y >= 0.1f;
		if (enableParticles) _startParticles.resumeEmission();
		else _startParticles.pauseEmission();

		mTimeLeftForParticles -= Time.deltaTime;

		if (enableParticles)
		{
			Vector2[] hpoints = _beam.getHitPoints();

			for (int i = 0, iend = hpoints.Length; i < iend; i++)
			{
				// End particle.
				if (i >= 2 && mTimeLeftForParticles <= 0f)
				{
					Vector3 pos = (Vector3)hpoints[i];
					pos.z = transform.position.z - 5f;

					// Check if on screen.
					float offset = 0.01f; // Slightly outside the screen.
					Vector2 viewportPos = (Vector2)tk2dCamera.CameraForLayer(gameObject.layer).ScreenCamera.WorldToViewportPoint(pos);
					if (viewportPos.x >= -offset && viewportPos.x < 1f - offset &&
					    viewportPos.y >= -offset && viewportPos.y <= 1f - offset)
					{
						Instantiate(_endParticlesPrefab, pos, Quaternion.identity); // No viewport bug => up to 30 on screen @ 60 fps.
					}
				}

				// Local collider point.
				hpoints[i] = _hitCollider.transform.InverseTransformPoint(hpoints[i]);
			}
			
			_hitCollider.points = hpoints;

			// Update timer.
			if (mTimeLeftForParticles <= 0f)
			{
				mTimeLeftForParticles = _particlesEmitInterval;
			}
		}
	}

	protected override void updateAttack()
	{
		// Damage applies only while firing and only when MeleeDamage is non-zero.
		if (MeleeDamage == 0 || mTurretState != TurretState.Firing)
		{
			return;
		}

		// The cooldown runs faster as the speed multiplier rises.
		mLastMeleeAttackTimeLeft -= Time.deltaTime * mModifiersAttributes.speedMultiplier;
		if (mLastMeleeAttackTimeLeft > 0f)
		{
			return;
		}

		bool dealt = false;
		List<PlayerController> playerList = PlayerManager.getInstance().getPlayerList();
		foreach (PlayerController player in playerList)
		{
			// A player counts as hit when the beam collider touches either its main box or its hit
			// box.
			if (_hitCollider.IsTouching(player._mainCollider.GetComponent<BoxCollider2D>()) || _hitCollider.IsTouching(player._hitCollider.GetComponent<BoxCollider2D>()))
			{
				dealt = true;
				player.dealDamage(Mathf.FloorToInt(MeleeDamage * mModifiersAttributes.damageDoneMultiplier), getCenter());
			}
		}

		// After a hit, the full MeleeAttackDelay must pass; with no hit, the timer is held at zero
		// so contact is checked again next frame.
		if (dealt)
		{
			mLastMeleeAttackTimeLeft = MeleeAttackDelay;
		}
		else
		{
			mLastMeleeAttackTimeLeft = 0f;
		}
	}

	private void onEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
	{
	}

	protected override void onAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
	{
		// When Opens finishes, firing starts; when Closes finishes, the turret enters Closed with
		// ClosedTimeAfterScream on the countdown.
		switch (mTurretState)
		{
		case TurretState.Firing:
			// Do nothing.
			break;
		case TurretState.Opening:
			startFiring();
			break;
		case TurretState.Closing:
			mTurretState = TurretState.Closed;
			mTimeLeft = ClosedTimeAfterScream;
			break;
		case TurretState.Closed:
			// Do nothing.
			break;
		}
	}

	protected override bool isLoopableAnimation(int animation)
	{
		// Only the firing clip loops; the others play once so that their completion can advance
		// the state.
		return animation == (int)AnimationType.Firing;
	}

	// Override methods.
	public override bool isVulnerable()
	{
		return false;
	}

	public override void dealDamage(int damage)
	{
		// Ignore.
	}

	private void startFiring()
	{
		mTurretState = TurretState.Firing;
		setAnimation((int)AnimationType.Firing);
	}

	private enum AnimationType
	{
		Firing = 0,
		Opens,
		Closes,
		Closed
	}

	private enum TurretState
	{
		Firing = 0,
		Opening,
		Closing,
		Closed
	}

	// Overrides.
	public override void onScreamReached(PlayerController sender)
	{
		if (IgnorePlayerScream)
		{
			return;
		}
	}
}
