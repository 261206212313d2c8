/*
 * Script hooks for a guardian scene: they open dialogues, tween the guardian and a bug object with
 * iTween, and reopen the area by widening detection colliders and hiding blocking objects.
 * showDialogue subscribes onDialogueClosed to the dialogue manager, and OnDestroy removes that
 * handler. When the main dialogue closes, its trigger fires; when the hand dialogue opened by
 * onEnemiesDied closes, the in-game menu opens. The guardian's move ends through iTween's
 * completion callback, which calls onGuardianMoveFinished.
 */
using System;
using UnityEngine;

public class ShipGuardian : MonoBehaviour
{
    public string _dialogueId;
    public string _handDialogueId;
    public float _collidersSize;
    public GameObject _guardian;
    public GameObject _bugUp;
    public float _guardianMoveDistance;
    public float _guardianMoveTime;
    public float _bugUpMoveTime;

    public CircleCollider2D[] _circleDetectColliders;
    public GameObject[] _offObjects;

    public ScriptTrigger _onDialogueClosedTrigger;
    public ScriptTrigger _onGuardianDoneTrigger;

    void OnDestroy()
    {
        DialogueManager.getInstance().onDialogueClosed -= onDialogueClosed;
    }

    public void showDialogue()
    {
        DialogueManager manager = DialogueManager.getInstance();
        manager.createDialogue(_dialogueId);
        manager.onDialogueClosed += onDialogueClosed;
    }

    public void moveBugUp()
    {
        Vector3 position = _bugUp.transform.position;
        // Only the height changes: the bug moves to the guardian's current y and keeps its own x
        // and z.
        position.y = _guardian.transform.position.y;
        iTween.MoveTo(_bugUp, iTween.Hash(
            "position", position,
            "time", _bugUpMoveTime,
            "easetype", iTween.EaseType.easeInOutSine));
    }

    public void moveGuardian()
    {
        Vector3 scale = _guardian.transform.localScale;
        // Negating the x scale mirrors the guardian, so it faces the way it is about to move.
        scale.x = -scale.x;
        _guardian.transform.localScale = scale;

        Vector3 newPosition = new Vector3(-_guardianMoveDistance, 0, 0);
        // The bug and the guardian get the same offset, time and easing, so they travel together.
        // Only the guardian's tween carries the completion callback.
        iTween.MoveBy(_bugUp,
            iTween.Hash("amount", newPosition, "time", _guardianMoveTime, "easetype", iTween.EaseType.easeInSine));
        iTween.MoveBy(_guardian,
            iTween.Hash("amount", new Vector3(-_guardianMoveDistance, 0, 0), "time", _guardianMoveTime, "easetype",
                        iTween.EaseType.easeInSine,
                        "oncompletetarget", gameObject,
                        "oncomplete", "onGuardianMoveFinished"));
    }

    public void unlockScene()
    {
        foreach (CircleCollider2D collider in _circleDetectColliders)
        {
            collider.radius = _collidersSize;
        }
        foreach (GameObject offObject in _offObjects)
        {
            offObject.SetActive(false);
        }
        // Re-enables player movement once the colliders are resized and the blocking objects are
        // hidden.
        PlayerManager.getInstance().setPlayersMovement(true, true);
    }

    public void onEnemiesDied()
    {
        DialogueManager.getInstance().createDialogue(_handDialogueId);
    }

    void onDialogueClosed(string dialogueId, bool hasNext)
    {
        // Closes that lead on to a further dialogue line are ignored, so the reactions below
        // happen only when a sequence ends.
        if (hasNext)
        {
            return;
        }
        // The part before the last underscore names the dialogue. For example, "guard_3" gives
        // "guard", which is then matched by prefix against the configured ids.
        string test = dialogueId.Substring(0, dialogueId.LastIndexOf("_"));
        if (_dialogueId.StartsWith(test) && _onDialogueClosedTrigger != null)
        {
            _onDialogueClosedTrigger.trigger();
        }
        else if (_handDialogueId.StartsWith(test))
        {
            GameController.getInstance().openIngameMenu();
        }
    }

    private void onGuardianMoveFinished()
    {
        if (_onGuardianDoneTrigger != null)
        {
            _onGuardianDoneTrigger.trigger();
        }
    }
}
