/*
 * Fills the empty-input placeholder with the localized text for emptyDisplayTextID, then sizes and
 * commits its label before the base input's Awake runs.
 */
using UnityEngine;

[AddComponentMenu("2D Toolkit/UI/tk2dUITextInputEx")]
public class UITextInputEx : tk2dUITextInput 
{
	
	//-----------
	// PUBLIC
	//-----------
	public string emptyDisplayTextID;
	
	protected override void Awake()
	{
		emptyDisplayText = LanguageManager.getInstance().getText(emptyDisplayTextID);
		emptyDisplayLabel.maxChars = emptyDisplayText.Length;
		emptyDisplayLabel.text = emptyDisplayText;
		emptyDisplayLabel.Commit();
		
		base.Awake();
	}
}
