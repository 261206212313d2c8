/*
 * Drives a scripted scene in which a Spine thief cuts open a pedestal and grabs a floating triad.
 * Start hides the thief, pedestal particles and triad and disables the players; startAnimation
 * enables an Animator. Spine animation events drive the effects: "attack" opens the pedestal,
 * plays the cut sound and tweens the triad to its unlocked position, and "grab" snaps it to the
 * grabbed position. After either event, the triad hovers up and down without end through chained
 * iTween moves, and the completion handler moves the thief into idle loops after one-shot clips.
 */
using UnityEngine;
using Rewired;
using Spine;

public class ThiefAnimation : MonoBehaviour
{
	public AudioClip _soundCut;
	public AudioClip _soundGrab;

	public Animator _animator;
	public DemoSprite _demoSprite;
	public GameObject _thief;
	public SkeletonAnimation _thiefAnimation;
	public ParticleSystem _pedestalParticles;
	public GameObject _pedestalHidden;
	public GameObject _pedestalShowing;
	public GameObject _triad;
	public Transform _unlockedPosition;
	public Transform _grabbedPosition;

	public float UnlockMoveSpeed = 0.75f;
	public float MoveDistance = 0.2f;
	public float HoverSpeed = 0.5f;

	public float GrabbedMoveDistance = 0.2f;
	public float GrabbedHoverSpeed = 0.5f;

	public PermanentNode _permanentNode;
	public ExitArea _finishExitArea;

	private Vector3 mHoverUp;
	private Vector3 mHoverDown;
	private float mHoverSpeed;

	void Start()
	{
		_thiefAnimation.state.Complete += onAnimationComplete;
		_thiefAnimation.state.Event += onAnimationEvent; 

		_pedestalParticles.gameObject.SetActive (false);
		// The thief starts fully transparent.
		_thiefAnimation.setOverrideAlpha (0.0f);
		_triad.SetActive (false);

		PlayerManager player = PlayerManager.getInstance ();
		// Players are disabled when the scene starts.
		player.setPlayersEnabled (false, true);
	}

	public void startAnimation()
	{
		_animator.enabled = true;
	}

	void onAnimationEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
	{
		switch (e.Data.name) {
		case "attack":
			_pedestalParticles.gameObject.SetActive (true);
			_pedestalParticles.enableEmission = true;
			_pedestalParticles.Play ();
			_pedestalHidden.SetActive (false);
			_pedestalShowing.SetActive (true);
			unlockTriad ();
			AudioManager.playOneShot (_soundCut, true);
			break;
		case "grab":
			// Stops any running tween on the triad, including the hover loop, before snapping it
			// to the grabbed position and hovering again with the grabbed distance and speed.
			iTween.Stop (_triad);
			_triad.transform.position = _grabbedPosition.position;
			startHoveringTriad (GrabbedMoveDistance, GrabbedHoverSpeed);
			AudioManager.playOneShot (_soundGrab, true);
			break;
		}
	}

	void onAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount) {
		// After the one-shot attack the thief loops idle, and after grab it loops idle_grab; other
		// completions change nothing.
		switch (state.GetCurrent(trackIndex).animation.name) {
		case "attack":
			setThiefIdle ();
			break;
		case "idle":
			break;
		case "idle_grab":
			break;
		case "grab":
			state.SetAnimation (0, "idle_grab", true);
			break;
		case "walk":
			break;
		}
	}

	void showThief()
	{
		_thiefAnimation.state.SetAnimation(0, "walk", true);
	}

	void setThiefIdle()
	{
		_thiefAnimation.state.SetAnimation(0, "idle", true);
	}

	void attackThief()
	{
		_thiefAnimation.state.SetAnimation (0, "attack", false);
	}

	void grabThief()
	{
		_thiefAnimation.state.SetAnimation (0, "grab", false);
	}

	void unlockTriad()
	{
		_triad.SetActive (true);
		// iTween calls startHovering on this object by name when the move ends, so renaming that
		// method breaks the chain.
		iTween.MoveTo(_triad, iTween.Hash(
			"position", _unlockedPosition.position,
			"speed", UnlockMoveSpeed,
			"easetype", iTween.EaseType.easeInOutQuad,
			"oncompletetarget", gameObject,
			"oncomplete", "startHovering"));
	}

	public void startHovering()
	{
		startHoveringTriad (MoveDistance, HoverSpeed);
	}

	void startHoveringTriad(float moveDistance, float hoverSpeed)
	{
		// The hover bounds are set around the current position, e.g. y 2 with distance 0.2 gives
		// 1.8 to 2.2, and the loop starts downward.
		mHoverDown = mHoverUp = _triad.transform.position;
		mHoverUp.y += moveDistance;
		mHoverDown.y -= moveDistance;
		mHoverSpeed = hoverSpeed;
		moveDown ();
	}

	void moveUp()
	{
		// moveUp and moveDown name each other as oncomplete callbacks, forming a loop that only
		// iTween.Stop ends.
		iTween.MoveTo(_triad, iTween.Hash(
			"position", mHoverUp,
			"speed", mHoverSpeed,
			"easetype", iTween.EaseType.easeInOutQuad,
			"oncompletetarget", gameObject,
			"oncomplete", "moveDown"));
	}

	void moveDown()
	{
		iTween.MoveTo(_triad, iTween.Hash(
			"position", mHoverDown,
			"speed", mHoverSpeed,
			"easetype", iTween.EaseType.easeInOutQuad,
			"oncompletetarget", gameObject,
			"oncomplete", "moveUp"));
	}

	void finishAnimation()
	{
		_permanentNode.setCompleted ();
		_demoSprite.appear ();
	}
}
