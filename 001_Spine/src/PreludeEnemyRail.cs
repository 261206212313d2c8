/*
 * Moves a rail on screen with iTween, scrolls its texture while it is in place, and later moves it
 * off and destroys it. State changes come only from appear, disappear and the iTween callbacks,
 * and the texture scrolls only in OnScene.
 */
using UnityEngine;

public class PreludeEnemyRail : MonoBehaviour
{
    public float            _targetX;
    public float            _leaveX;
    public float            _speed;
    public float            _meshSpeed;
    public ScriptTrigger    _onRailReachedTrigger;

    TexturedPolyLine        mMesh;

    enum RailState
    {
        Waiting,
        Moving,
        OnScene,
        Done
    }
    RailState           mRailState;

    #region Monobehaviour

    void Start()
    {
        mMesh            = GetComponent<TexturedPolyLine>();

        mRailState      = RailState.Waiting;
    }

    void Update()
    {
        switch (mRailState)
        {
            case RailState.Waiting:
            {
            }
            break;

            case RailState.Moving:
            {
            }
            break;

            case RailState.OnScene:
            {
                updateMesh(mMesh, _meshSpeed);
            }
            break;

            case RailState.Done:
            {
            }
            break;
        }
    }

    /// <summary>
    /// The texture offset grows by velocity × deltaTime × camera scale × 15 and wraps at 1. With
    /// velocity 0.5, a 0.02 s frame and scale 1, it moves 0.15 per frame.
    /// </summary>
    private void updateMesh(TexturedPolyLine mesh, float velocity)
    {
        float cameraScale       = Utils.getCameraScale(mesh.gameObject);
        float delta             = velocity * Time.deltaTime * cameraScale * 15;
        mesh._xTextureOffset    = (mesh._xTextureOffset + delta) % 1f;

        mesh.updateMesh();
    }

    #endregion

    public void appear()
    {
        Vector3 targetPos   = transform.position;
        targetPos.x         = _targetX;

        iTween.MoveTo(gameObject, iTween.Hash("position", targetPos, "speed", _speed, "easetype", iTween.EaseType.linear, "oncomplete", "onRailReached"));

        // While in Moving the texture stays still; onRailReached switches to OnScene.
        mRailState          = RailState.Moving;
    }

	private void onRailReached()
	{
        mRailState = RailState.OnScene;

      if (_onRailReachedTrigger != null)
        {
            _onRailReachedTrigger.trigger();
        }
	}
	
	public void disappear()
	{
        Vector3 targetPos   = transform.position;
        targetPos.x         = _leaveX;
        iTween.MoveTo(gameObject, iTween.Hash("position", targetPos, "speed", _speed, "easetype", iTween.EaseType.linear, "oncomplete", "onRailLeft"));

        // Going back to Moving stops the texture scrolling while the rail leaves.
        mRailState          = RailState.Moving;
	}

    private void onRailLeft()
    {
        Destroy(gameObject);
    }
}
