/*
 * Reconfigures the shared game camera when the main player, or any collider without a
 * PlayerController, enters this area, or when onTrigger is called directly. Each _use flag or
 * non-null reference pushes one setting to the CameraFollow held by GameController. Each _reset
 * flag then restores one camera setting from the camera's own stored values. Last, it can teleport
 * the other players and remove itself.
 */
using UnityEngine;

public class CameraTrigger : MonoBehaviour {
	
	public bool _destroyOnTrigger;
	public Transform _target;
	public Transform _followTarget;
	public bool _useZoom;
	public float _zoomFactor;
	public bool _useOffset;
	public Vector2 _offset;
	public bool _directMoveSpeed;
	public bool _useMoveSpeed;
	public float _moveSpeed;
	public bool _useZoomSpeed;
	public float _zoomSpeed;
	public bool _useViewRectSize;
	public Vector2 _viewRectSize;
	// Reset commands
	public bool _resetZoom;
	public bool _resetTarget;
	public bool _resetFollowTarget;
	public bool _resetOffset;
	public bool _resetMoveSpeed;
	public bool _resetZoomSpeed;
	public bool _resetViewRectSize;
	public bool _retargetOnPlayer;
	// If camera follows second player
	public bool TeleportSecondPlayer;
	public GameObject _secondPlayerAllowableArea;
	
	// Special editor icon
	private void OnDrawGizmos()
    {
		Gizmos.DrawIcon(transform.position, "editor_ui_camara.png", true);
	}

	
	void OnTriggerEnter2D(Collider2D collider) {
		
		PlayerController player = collider.GetComponent<PlayerController>();
		// A collider with no PlayerController falls through and still fires the trigger; only a
		// non-main player is filtered out.
		if(player)
		{
			// Only trigger with main player
			if(player.isMainPlayer() == false)
			{
				return;
			}
		}
		
		onTrigger();
	}
	
	public void onTrigger()
	{
		CameraFollow camera = GameController.getInstance()._gameCameraFollow;
		
		if(_useZoom)
		{
			camera.setTargetZoom(_zoomFactor);
		}
		if(_target != null)
		{
			camera.setFixedCenter(_target.position);
		}
		if(_followTarget != null)
		{
			camera.setFollowTarget(_followTarget);
		}
		if(_useOffset)
		{
			camera.setOffset(_offset);
		}
		if(_useMoveSpeed)
		{
			camera.setMoveSpeed(_moveSpeed, _directMoveSpeed);
		}
		if(_useZoomSpeed)
		{
			camera.setZoomSpeed(_zoomSpeed);
		}
		if(_useViewRectSize)
		{
			// Only the size is configured; the rect is always placed at 0,0.
			camera.setViewRect(new Rect(0, 0, _viewRectSize.x, _viewRectSize.y) );
		}
		
		// Reset
		
		if(_resetZoom)
		{
			// Resets run after all the setters, so when a setting and its reset are both ticked
			// the reset wins: _useZoom with _zoomFactor 2 plus _resetZoom ends at
			// originalZoomFactor.
			camera.setTargetZoom(camera.originalZoomFactor);
		}
		if(_resetTarget)
		{
			camera.unsetFixedCenter();
		}
		if(_resetFollowTarget)
		{
			camera.unsetFollowTarget();
		}
		if(_resetOffset)
		{
			camera.setOffset(camera.originalOffset);
		}
		if(_resetMoveSpeed)
		{
			// The restore value is read from the camera's own _moveSpeed field, while the direct
			// flag still comes from this trigger.
			camera.setMoveSpeed(camera._moveSpeed, _directMoveSpeed);
		}
		if(_resetZoomSpeed)
		{
			camera.setZoomSpeed(camera._zoomSpeed);
		}
		if(_resetViewRectSize)
		{
			camera.setViewRect(camera.originalViewRect);
		}
		if(_retargetOnPlayer)
		{
			camera.retargetOnPlayer();
		}

		if(TeleportSecondPlayer)
		{
			// When no allowable area is assigned, this trigger's own GameObject is passed as the
			// area.
			PlayerManager.getInstance().teleportAllToMainPlayer( _secondPlayerAllowableArea == null ? gameObject : _secondPlayerAllowableArea );
		}
		
		if(_destroyOnTrigger)
		{
			Destroy(gameObject);
		}
	}
}
