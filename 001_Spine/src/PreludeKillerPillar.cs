/*
 * A pillar that stays hidden until startMoving. It then sweeps to a center point, fires a trigger
 * and spawns hit particles there, keeps going to _leaveX at the same speed, and destroys itself.
 * iTween "oncomplete" callbacks chain the two legs.
 */
using UnityEngine;

public class PreludeKillerPillar : MonoBehaviour
{
    public float            _moveSpeed;
    public Transform        _centerTransform;
    public ScriptTrigger    _onReachedCenterTrigger;
    public float            _leaveX;
    public GameObject       _hitParticlesPrefab;
    public Transform        _hitParticlesPosition;

    #region Monobehaviour

    void Start ()
    {
        // All children are hidden until startMoving shows them again, so the pillar is invisible
        // while it waits.
        for (int i = transform.childCount - 1; i >= 0; --i)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }
    }

    #endregion

    public void startMoving()
    {
        for (int i = transform.childCount - 1; i >= 0; --i)
        {
            transform.GetChild(i).gameObject.SetActive(true);
        }

        Vector3 targetPos   = transform.position;
        targetPos.x         = _centerTransform.position.x;
        iTween.MoveTo(gameObject, iTween.Hash("position", targetPos, "speed", _moveSpeed, "easetype", iTween.EaseType.linear, "oncomplete", "onReachedCenter"));
    }

	private void onReachedCenter()
	{
        // The trigger fires first, then the second leg begins and the particles spawn, all in the
        // same callback.
        if (_onReachedCenterTrigger != null)
        {
            _onReachedCenterTrigger.trigger();
        }

        Vector3 targetPos   = transform.position;
        targetPos.x         = _leaveX;
        // Only x changes, so both legs keep the pillar's starting height and depth.
        iTween.MoveTo(gameObject, iTween.Hash("position", targetPos, "speed", _moveSpeed, "easetype", iTween.EaseType.linear, "oncomplete", "onFinished"));

        GameObject.Instantiate(_hitParticlesPrefab, _hitParticlesPosition.position, Quaternion.identity);
	}

    private void onFinished()
    {
        Destroy(gameObject);
    }
}
