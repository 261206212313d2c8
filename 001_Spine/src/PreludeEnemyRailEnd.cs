/*
 * Fires a ScriptTrigger the first time any listed target object enters this trigger area, and
 * turns off particle emission on each target that enters.
 */
using UnityEngine;

public class PreludeEnemyRailEnd : MonoBehaviour
{
    public GameObject[]     _targetObjects;
    public ScriptTrigger    _onPassedPlatformTrigger;

    int mHitCount;
    bool mDone;

    void OnTriggerEnter2D(Collider2D collider)
    {
        // A target listed more than once in the array adds to mHitCount once for each entry.
        for (int i = _targetObjects.Length - 1; i >= 0; --i)
        {
            if (_targetObjects[i] == collider.gameObject)
            {
                ++mHitCount;

                ParticleSystem particle = _targetObjects[i].GetComponent<ParticleSystem>();
                particle.enableEmission = false;
            }
        }

        // mDone makes the trigger fire only once, even though later entries keep raising
        // mHitCount.
        if (!mDone && mHitCount >=1)
        {
            mDone = true;
            if (_onPassedPlatformTrigger != null)
                {
                    _onPassedPlatformTrigger.trigger();
                }
        }
    }
}
