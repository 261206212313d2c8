/*
 * Runs a scripted floater through a chain of paths. It runs to the arena, idles, runs to a tube
 * when goToTube is called, and panics when startPanicking is called. Reaching the end of the arena
 * or tube path advances the state and fires that path's trigger. Damage counts only while
 * Vulnerable; other hits just flash and play the hit sound. Death releases the ship core by
 * unparenting and activating it.
 */
using UnityEngine;

public class FloaterShipCoreRobber: SpitterFloaterEnemy{
	private enum BugState{
		RunningToArena,
		Idle,
		RunningToTube,
		Invulnerable,
		Vulnerable,
	}

	public GameObject _shipCore;

	public Pathway _pathRunningToArena;
	public Pathway _pathRunningToTube;
	public Pathway _pathIdle;
	public Pathway _pathPanicking;

	public ScriptTrigger _runningToArenaFinishedTrigger;
	public ScriptTrigger _runningToTubeFinishedTrigger;

	private BugState mBugState;
	
	protected override void Awake(){
		base.Awake();

		_path = _pathRunningToArena;
		mBugState = BugState.RunningToArena;
	}

	public void goToTube(){
		mBugState = BugState.RunningToTube;
		_path = _pathRunningToTube;
		refreshPath();
		onReachedTarget();
	}

	public void startPanicking(){
		mBugState = BugState.Vulnerable;
		_path = _pathPanicking;
		refreshPath();
		onReachedTarget();
	}

	private void refreshPath(){
		// Resetting the index to -1 makes the next onReachedTarget pass its end-of-path check. For
		// example, -1 < 2 for three nodes, so the base class moves along the new path.
		mNextPathNodesIndex = -1;
		int count = _path.getPointsCount();
		mPathNodes = new Vector3[count];
		for( int i=0; i<count; i++ ){
			mPathNodes[i] = _path.getWorldPoint(i);
		}
		mLastPosition = transform.position;
	}

	protected override void onReachedTarget(){
		if( mPath == null || mNextPathNodesIndex < mPathNodes.Length-1 ){
			base.onReachedTarget();
			return;
		}

		switch( mBugState ){
			case BugState.RunningToArena:
				mBugState = BugState.Idle;

				_path = _pathIdle;
				refreshPath();

				_runningToArenaFinishedTrigger.trigger();
			break;

			case BugState.RunningToTube:
				mBugState = BugState.Invulnerable;
				stopMoving();
				_runningToTubeFinishedTrigger.trigger();
			break;

			// While Invulnerable it stops again and skips the base class, so it stays parked at
			// the tube.
			case BugState.Invulnerable:
				stopMoving();
				return;
		}

		base.onReachedTarget();
	}

	public override void dealDamage(int damage){
		if( mBugState == BugState.Vulnerable ){
			base.dealDamage(damage);
		}
		else{
			flashBody();
			playHitSound();
		}
	}

	protected override void playDeadAnimation(){
		base.playDeadAnimation();

		dropShipCore();
	}

	private void dropShipCore(){
		_shipCore.transform.parent = null;
		_shipCore.SetActive(true);
	}
}
