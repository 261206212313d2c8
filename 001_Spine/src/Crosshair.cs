/*
 * Cursor object that follows one player's mouse in world space. It flags itself for removal when
 * that player's input changes to a joystick or to another player. A shared static flag hides or
 * shows it.
 */
using UnityEngine;

public class Crosshair : UpdatableObject
{
	public GameObject _renderObject;
	public Camera _camera;
	[HideInInspector] public int _playerIndex;
	
	private static bool mHideCursor = false;
	public static void switchVisiblity()
	{
		mHideCursor = !mHideCursor;
		// Finds the object by the name Awake gives every crosshair, so only one found instance is
		// refreshed.
		GameObject crosshair_go = GameObject.Find("crosshair");
		if (crosshair_go != null) {
			Crosshair crosshair = crosshair_go.GetComponent<Crosshair>();
			if (crosshair != null) {
				crosshair.updateVisibility();
			}
		}
	}

	private bool mShouldDestroy;
	
	protected override void Awake()
	{
		base.Awake();
		gameObject.name = "crosshair";
	}
	
	protected override void Start ()
	{
		base.Start();
		
		PlayerController player = PlayerManager.getInstance().getPlayerAtIndex(_playerIndex);
		player.OnInputChanged += onPlayerInputChanged;
		updateVisibility();
	}
	
	protected override void OnDestroy()
	{
		if (PlayerManager.hasInstance()) {
			PlayerController player = PlayerManager.getInstance().getPlayerAtIndex(_playerIndex);
			if (player != null) {
				player.OnInputChanged -= onPlayerInputChanged;
			}
		}
		
		base.OnDestroy();
	}
	
	private void onPlayerInputChanged(PlayerController player)
	{
		// Recomputed on each input change event from the player subscribed in Start; shouldDestroy
		// reports this value.
		mShouldDestroy = player == null ||
						 player.getPlayerIndex() != _playerIndex ||
						 player.getPlayerInputManager().hasJoystick(_playerIndex);
	}
	
	// Update is called once per frame
	public override void fixedUpdate ()
	{
		Vector3 mousePos = _camera.ScreenToWorldPoint(InputManager.getInstance().getMousePos(_playerIndex));
		// Keeps the current depth, so only x and y follow the mouse.
		mousePos.z = transform.position.z;
		transform.position = mousePos;
	}
	
	public override bool shouldDestroy()
	{
		return mShouldDestroy;
	}
	
	private void updateVisibility()
	{
		_renderObject.SetActive(!mHideCursor);
	}
}
