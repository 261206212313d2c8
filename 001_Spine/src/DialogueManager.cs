using UnityEngine;
using System;

/// <summary>
/// Shows rows of ConfigManager's dialogues sheet in a DialogueBox, one at a time: when a box is
/// closed, onDialogueClosed(id, hasNext) is raised and the row named by its next column follows.
/// </summary>
public class DialogueManager {

	private const string DialogueBoxPrefab = "dialogue_box";

	public Action<string, bool> onDialogueClosed;

	private DialogueBox mCurrentBox;

	private static DialogueManager mInstance = null;

	public static DialogueManager getInstance() {
		if(mInstance == null) {
			mInstance = new DialogueManager();
		}

		return mInstance;
	}

	private DialogueManager() {
	}

	/// <summary>
	/// A new dialogue replaces the one on screen, which then reports no close.
	/// </summary>
	public void createDialogue(string dialogueId) {
		SpreadsheetDialoguesData data = getDialogueData(dialogueId);
		if(data == null) {
			Debug.LogError("Dialogue not found: " + dialogueId);
			return;
		}

		if(mCurrentBox != null) {
			mCurrentBox.onClosed -= onBoxClosed;
			mCurrentBox.hide();
		}

		GameObject boxObj = (GameObject)GameObject.Instantiate(Resources.Load(DialogueBoxPrefab));
		mCurrentBox = boxObj.GetComponent<DialogueBox>();
		mCurrentBox.onClosed += onBoxClosed;
		mCurrentBox.show(data);
	}

	/// <summary>
	/// Follows the next ids from the given row to the last one of its chain.
	/// </summary>
	public string getLastDialogueFrom(string dialogueId) {
		SpreadsheetDialoguesData data = getDialogueData(dialogueId);
		// Bounded by the row count, so a loop of next ids ends.
		for(int i = getDialogues().Length; data != null && i > 0; --i) {
			SpreadsheetDialoguesData next = getDialogueData(data.Next);
			if(next == null) {
				return data.Dialogueid;
			}
			data = next;
		}

		return data != null ? data.Dialogueid : dialogueId;
	}

	private void onBoxClosed(DialogueBox box) {
		mCurrentBox = null;

		string dialogueId = box.getDialogueId();
		SpreadsheetDialoguesData next = getDialogueData(getDialogueData(dialogueId).Next);

		if(onDialogueClosed != null) {
			onDialogueClosed(dialogueId, next != null);
		}

		if(next != null) {
			createDialogue(next.Dialogueid);
		}
	}

	private SpreadsheetDialoguesData[] getDialogues() {
		return ConfigManager.getInstance().DialoguesSpreadSheet.dataArray;
	}

	private SpreadsheetDialoguesData getDialogueData(string dialogueId) {
		if(string.IsNullOrEmpty(dialogueId)) {
			return null;
		}

		return Array.Find(getDialogues(), element => dialogueId.Equals(element.Dialogueid));
	}
}
