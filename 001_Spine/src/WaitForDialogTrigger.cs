/*
 * Opens a dialogue and waits for the dialogue id returned by getLastDialogueFrom to close, then
 * fires _triggerOnDialogClosed and destroys itself.
 */
using UnityEngine;

public class WaitForDialogTrigger : ScriptTrigger {

	public string _dialogueId;
	public ScriptTrigger _triggerOnDialogClosed;
	
	private string mLastDialogueId;
	
	void OnDestroy()
	{
		// Unsubscribing when destroyed stops the DialogueManager event from calling into this
		// removed object.
		DialogueManager.getInstance().onDialogueClosed -= onDialogueClosed;
	}
	
	public override void trigger()
	{
		DialogueManager dialogueManager = DialogueManager.getInstance();
		mLastDialogueId = dialogueManager.getLastDialogueFrom(_dialogueId);
		// Subscribing before createDialogue puts the handler in place before any close event from
		// this dialogue.
		dialogueManager.onDialogueClosed += onDialogueClosed;
		dialogueManager.createDialogue(_dialogueId);
	}

	private void onDialogueClosed(string dialogueId, bool hasNext)
	{
		// Closes of any other dialogue are ignored; only mLastDialogueId ends the wait.
		if(!dialogueId.Equals(mLastDialogueId))
		{
			return;
		}
		
		if(_triggerOnDialogClosed != null)
		{
			_triggerOnDialogClosed.trigger();
		}
		Destroy(gameObject);
	}
}
