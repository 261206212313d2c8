/*
 * Passes the first trigger contact, from either enter or stay, to the parent spike's onGroundHit,
 * and ignores every later contact through a one-shot flag; any collider counts.
 */
using UnityEngine;

public class SpikeEnemyTrigger : MonoBehaviour {
    public SpikeEnemy _parent;

    private bool mTriggered;

    private void Start() {
        mTriggered = false;
    }

    private void OnTriggerEnter2D(Collider2D collider) {
        onTrigger();
    }

    private void OnTriggerStay2D(Collider2D collider) {
        onTrigger();
    }

    private void onTrigger() {
        if(mTriggered) {
            return;
        }
        
        _parent.onGroundHit();
        mTriggered = true;
    }
}
