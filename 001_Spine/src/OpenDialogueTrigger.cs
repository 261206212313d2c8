/*
 * Starts a dialogue by id the first time any 2D collider enters or stays in this trigger, or when
 * forceTrigger is called. A unique trigger records "showed_" plus the id in the save data and
 * destroys itself, and Start destroys it on later loads.
 */
using UnityEngine;

public class OpenDialogueTrigger : MonoBehaviour {
    public string _dialogueId;
    public bool _isUnique;

    private bool mTriggered = false;
	
    private void Start() {
        if (_isUnique) {
            SaveManager saveManager = SaveManager.getInstance();
            int showed = saveManager.getInt("showed_" + _dialogueId, 0);

            if (showed != 0) {
                mTriggered = true;
                Destroy(gameObject);
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D collider) {
        onTrigger(collider);
    }

    /// <summary>
    /// Stay also fires, so a collider already overlapping at start still triggers the dialogue.
    /// </summary>
    private void OnTriggerStay2D(Collider2D collider) {        
        onTrigger(collider);
    }

    /// <summary>
    /// Clears the fired flag so the dialogue opens again without a collider; the collider argument
    /// is not used.
    /// </summary>
    public void forceTrigger() {
        mTriggered = false;
        onTrigger(null);
    }

    private void onTrigger(Collider2D collider) {
        // mTriggered makes each trigger fire once, even though Stay calls this every physics step.
        if (mTriggered) return;
        
        mTriggered = true;

        DialogueManager.getInstance().createDialogue(_dialogueId);

        if (_isUnique) {
            SaveManager saveManager = SaveManager.getInstance();
            saveManager.setInt("showed_" + _dialogueId, 1);
            saveManager.save();
            Destroy(gameObject);
        }
    }
}
