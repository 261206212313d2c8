/*
 * Draws an indicator on the screen edge that points toward a tracked player, with a badge showing
 * that player's seconds left out of bounds. pointTo sets the tracked player and pops both parts in
 * with iTween. hide clears the player and shrinks them out. fixedUpdate repositions only while a
 * player is tracked. updatePosition projects the player's viewport direction onto the screen
 * border. shouldDestroy always returns false, so the object persists.
 */
using UnityEngine;

public class PlayerArrow : UpdatableObject {
    public GameObject _arrow = null;
    public GameObject _badge = null;
    public tk2dTextMesh _timeLabel = null;
    private PlayerController mPlayer = null;
    private float mBadgeDistance = 0.0f;

    protected override void Start()
    {
        base.Start();
        mPlayer = null;
        //calculate badge distance
        mBadgeDistance = (_badge.transform.localPosition - _arrow.transform.localPosition).magnitude * 0.5f;
        //initially hidden
        _arrow.transform.localScale = new Vector3( 0.0f, 0.0f, 1.0f );
        // Arrow and badge start at zero size until pointTo grows them.
        _badge.transform.localScale = new Vector3( 0.0f, 0.0f, 1.0f );
    }

    public override bool shouldDestroy() {
        return false;
    }

    public override void fixedUpdate()
    {
        if( mPlayer == null ) {
            return;
        }
        updatePosition();
    }

    private void updatePosition() {
        GameController controller = GameController.getInstance();
        //get player screen position
        Vector3 normalizedPos = controller._gameCamera.WorldToViewportPoint( mPlayer.getCenterPos() );
        //calculate angle 
        float angle = Mathf.Atan2( normalizedPos.y - 0.5f, normalizedPos.x - 0.5f );
        //determine the position in the border of the screen to represent the player
        Vector3 direction = new Vector3( Mathf.Cos( angle ), Mathf.Sin( angle ), 0.0f );
        // Dividing by the larger absolute component pushes the direction onto the edge of a
        // square. At 45 degrees both components become 1, giving viewport (0.995, 0.995). At 0
        // degrees the result is (0.995, 0.5). The 0.495 factor keeps the arrow just inside the
        // border.
        float maxAxis = Mathf.Max( Mathf.Abs( direction.x ), Mathf.Abs( direction.y ) );
        direction.x = Mathf.Abs( direction.x / maxAxis ) * Mathf.Sign( direction.x ) * 0.495f + 0.5f;
        direction.y = Mathf.Abs( direction.y / maxAxis ) * Mathf.Sign( direction.y ) * 0.495f + 0.5f;
        //calculate arrow and badge positions
        Vector3 arrowPos = controller._UICamera.ViewportToWorldPoint( direction );
        // The arrow keeps its own depth so only x and y follow the player.
        arrowPos.z = _arrow.transform.position.z;
        _arrow.transform.eulerAngles = new Vector3( 0.0f, 0.0f, angle * Mathf.Rad2Deg );
        _arrow.transform.position = arrowPos;
        // Turning the angle by pi places the badge on the side of the arrow facing the screen
        // center, half the authored arrow-to-badge spacing away.
        angle -= Mathf.PI;
        _badge.transform.position = arrowPos + new Vector3( Mathf.Cos( angle ), Mathf.Sin( angle ), 0.0f ) * mBadgeDistance;
        // Remaining seconds are rounded up and floored at zero. For example, a limit of 5 with 3.2
        // elapsed gives 1.8, shown as "2".
        _timeLabel.text = Mathf.CeilToInt( Mathf.Max( 0.0f, mPlayer.MaxOutOfBoundsTime - mPlayer.getOutOfBoundsTime() ) ).ToString(); 
    }

    public void pointTo( PlayerController player ) {
        // PlayerHud.Update calls pointTo every frame while its player is out of bounds, so this
        // check keeps the pop-in from restarting each frame.
        if( mPlayer == player ) {
            return;
        }
        mPlayer = player;
        //stop tweens
        iTween.Stop( _arrow );
        iTween.Stop( _badge );
        //animate in
        iTween.ScaleTo( _arrow, iTween.Hash(
            "scale", Vector3.one,
            "time", 0.5f,
            "easetype", iTween.EaseType.easeOutElastic
        ) );
        iTween.ScaleTo( _badge, iTween.Hash(
            "scale", Vector3.one,
            "time", 0.5f,
            "easetype", iTween.EaseType.easeOutElastic
        ) );
        //update position
        updatePosition();
    }

    public void hide() {
        // hide is also called every frame by PlayerHud, so it only animates on the change from
        // tracking to not tracking.
        if( mPlayer == null ) {
            return;
        }
        mPlayer = null;
        //stop tween
        iTween.Stop( _arrow );
        iTween.Stop( _badge );
        //animate out
        iTween.ScaleTo( _arrow, new Vector3( 0.0f, 0.0f, 1.0f ), 0.25f );
        iTween.ScaleTo( _badge, new Vector3( 0.0f, 0.0f, 1.0f ), 0.25f );
    }
}
