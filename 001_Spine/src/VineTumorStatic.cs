/*
 * Sprite-based counterpart of the vine tumor: on death it sinks every connected vine and fires the
 * optional trigger. It swaps its live object for its dead one instead of playing an animation.
 */
using UnityEngine;

public class VineTumorStatic : EnemySprite {
	public GameObject _liveObject;
	public GameObject _deadObject;
	public Vine[] _connectedVines;
	public ScriptTrigger _triggerOnBlowUp;

	protected override void Start() {
		base.Start();

		// Forces live art on and dead art off regardless of the scene's saved state.
		_liveObject.SetActive( true );
		_deadObject.SetActive( false );
	}

	protected override void die() {
		base.die();

		foreach ( Vine vine in _connectedVines ) {
			vine.disappear();
		}

		if ( _triggerOnBlowUp != null ) {
			_triggerOnBlowUp.trigger();
		}
	}

	protected override void playDeadAnimation() {
		base.playDeadAnimation();

		_liveObject.SetActive( false );
		_deadObject.SetActive( true );
	}

	protected override void updateDying() {
	}

	protected override void updateDead() {
	}

	public override Vector3 getCenter() {
		return transform.position;
	}

	public override bool isVisible() {
		return false;
	}
}
