using UnityEngine;

// Apply this script to any text item to have it translated to the selected language
public class LanguageTextTranslator : MonoBehaviour {

	/// <summary>
	/// Uses the mesh's current text as the lookup key, so it must run once while the text is still
	/// untranslated.
	/// </summary>
	private void Start() {
		tk2dTextMesh textMesh = GetComponent<tk2dTextMesh> ();
		if(textMesh == null) {
			return;
		}

		// Change max chars to the translated length because it might be different
		// from the original (english) string and this ensures we have enougn memory allocated
		string translatedText = LanguageManager.getInstance().getText (textMesh.text);
		// maxChars sets the mesh buffer size; it must be set before assigning text or longer
		// translations would be cut.
		textMesh.maxChars = translatedText.Length;
		textMesh.text = translatedText;
		textMesh.Commit ();
	}
}
