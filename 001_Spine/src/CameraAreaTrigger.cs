/*
 * Reframes the game camera onto a box area when the main player, or any collider without a
 * PlayerController, touches this trigger, or when code calls trigger directly. The area object is
 * used only for its BoxCollider2D size and centre, and it is hidden at start. Optional settings
 * change camera speeds, pull the other players to the main one, and destroy the trigger after one
 * use.
 */
using UnityEngine;
using System.Linq;

public class CameraAreaTrigger : MonoBehaviour
{
    public bool _destroyOnTrigger;
    public GameObject _area;
    public bool _directMoveSpeed;
    public bool _useMoveSpeed;
    public float _moveSpeed;
    public bool _useZoomSpeed;
    public float _zoomSpeed;

    public bool TeleportSecondPlayer;
    public GameObject _secondPlayerAllowableArea;

    private void OnDrawGizmos()
    {
        Gizmos.DrawIcon(transform.position, "editor_ui_camara.png");
    }

	// Use this for initialization
    void Start()
    {
        _area.SetActive(false);
	}

    public void forceTrigger()
    {
        trigger();
    }

    public void OnTriggerEnter2D(Collider2D collider)
    {
        onTrigger(collider);
    }

    /// <summary>
    /// Stay re-applies the framing every physics step while the collider remains inside.
    /// </summary>
    public void OnTriggerStay2D(Collider2D collider)
    {
        onTrigger(collider);
    }

    private void onTrigger(Collider2D collider)
    {
        PlayerController player = collider.GetComponent<PlayerController>();
        // Only non-main players are filtered out; colliders with no PlayerController still
        // trigger.
        if (player != null && !player.isMainPlayer())
        {
            return;
        }
        trigger();
    }

    public void trigger()
    {
        CameraFollow cameraFollow = GameController.getInstance()._gameCameraFollow;
        tk2dCamera camera = cameraFollow.GetComponent<tk2dCamera>();
        Rect cameraRect = camera.ScreenExtents;
        Vector2 cameraSize = new Vector2(cameraRect.width, cameraRect.height) * camera.ZoomFactor;

        // The area must carry a BoxCollider2D; any other collider type makes this cast throw.
        BoxCollider2D boxCollider = (BoxCollider2D)_area.GetComponent<Collider2D>();
        // The smaller ratio makes the whole box fit on both axes; a camera size of 20x10 and a box
        // of 40x10 give min(0.5, 1.0) = 0.5.
        float targetZoom = Mathf.Min(cameraSize.x / boxCollider.size.x, cameraSize.y / boxCollider.size.y);
        cameraFollow.setTargetZoom(targetZoom);
        // TransformPoint of the collider offset gives the box centre in world space.
        cameraFollow.setFixedCenter((Vector2)boxCollider.transform.TransformPoint(boxCollider.offset));
        if (_useMoveSpeed)
        {
            cameraFollow.setMoveSpeed(_moveSpeed, _directMoveSpeed);
        }
        if (_useZoomSpeed)
        {
            cameraFollow.setZoomSpeed(_zoomSpeed);
        }

        if (TeleportSecondPlayer)
        {
            PlayerManager.getInstance().teleportAllToMainPlayer(_secondPlayerAllowableArea == null ? gameObject : _secondPlayerAllowableArea);
        }

        if (_destroyOnTrigger)
        {
            Destroy(gameObject);
        }
    }
}
