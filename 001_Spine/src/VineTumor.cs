/// <summary>
/// A skeleton-animated enemy that idles until killed. On death it makes every vine in
/// _connectedVines disappear and fires _triggerOnBlowUp when one is set. It then plays its
/// non-looping Die animation. Its center needs the main collider to be a CircleCollider2D.
/// isVisible reports false.
/// </summary>
public class VineTumor : EnemySkeleton {
	public Vine[] _connectedVines;
	public ScriptTrigger _triggerOnBlowUp;

	protected override void Start() {
		base.Start();

		setAnimation( (int)AnimationType.Idle );
	}

	protected enum AnimationType {
		Idle,
		Die,
	}

	protected override bool isLoopableAnimation( int animation ) {
		switch ( (AnimationType)animation ) {
			case AnimationType.Idle:
				return true;
		}
		return false;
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

		setAnimation( (int)AnimationType.Die );
	}

	protected override void updateDying() {
	}

	protected override void updateDead() {
	}

	public override UnityEngine.Vector3 getCenter() {
		return transform.TransformPoint( ((UnityEngine.CircleCollider2D)mMainCollider).offset );
	}

	public override bool isVisible() {
		return false;
	}
}
