/*
 * Subscribes the email typed into a text input to a MailChimp list through its 3.0 REST API. Start
 * derives the data-center host from the API key. subscribe checks the address with a regex and
 * then either shows a warning dialog or posts a JSON body. The postMailChimp coroutine reads the
 * response text and shows a success, warning or error dialog. The selection controller's input is
 * blocked while the text input has focus or a dialog is open, and dismissing a dialog resets the
 * block to match the input's focus.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

public class MailChimpManager : MonoBehaviour 
{
    public tk2dUITextInput _textInput;
    public SelectionController _selectionController;

    public string _APIKey;
    public string _listId;

    private string mDataCenterServer;

	private void Start () 
	{
        // Takes the text after the last '-', e.g. "abc-us5" gives "us5"; a key with no '-' gives
        // the whole key, because LastIndexOf returns -1.
        mDataCenterServer = _APIKey.Substring(_APIKey.LastIndexOf('-') + 1);

        _textInput.OnSelected += onTextInputSelected;
        _textInput.OnDeselected += onTextInputDeselected;
	}

    private void onTextInputDeselected(tk2dUITextInput textInput)
    {
        _selectionController.setInputBlocked(false);
    }

    private void onTextInputSelected(tk2dUITextInput textInput)
    {
        _selectionController.setInputBlocked(true);
    }

    private void subscribe()
    {
        string email = _textInput.Text;

        if (isValidEmail(email))
        {
            subscribeToNewsletter(_listId, email);
        }
        else
        {
            GenericDialog dialog = GenericDialog.createGenericDialog("warning", "invalid_email");
            dialog.onDialogDismissed += onDialogDismissed;
            dialog.setGreenButton("ok");
            dialog.show();

            _selectionController.setInputBlocked(true);
        }
    }

    private void onDialogDismissed(GenericDialog dialog)
    {
        // The block stays on only if the text input still has focus.
        _selectionController.setInputBlocked(_textInput.IsFocus);
    }

    private bool isValidEmail(string email)
    {
        // Null or empty text is rejected before the regex runs.
        if (email == null || email.Length <= 0)
            return false;

        // The local part is alphanumeric runs joined by +, -, _ or '.'. The domain is one or more
        // labels, each ending in a dot, then a final part of 2 to 17 alphanumeric characters.
        return Regex.IsMatch(email, @"^([0-9a-zA-Z]([\+\-_\.][0-9a-zA-Z]+)*)+" +
                             "@(([0-9a-zA-Z][-\\w]*[0-9a-zA-Z]*\\.)+[a-zA-Z0-9]{2,17})$");
    }
    
    private void subscribeToNewsletter(string listId, string email)
    {
        string body = "{ \"email_address\": \"" + email + "\", \"status\": \"subscribed\" }";
        UTF8Encoding encoding = new UTF8Encoding();

        byte[] data = encoding.GetBytes(body);

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers["Content-Type"] = "text/json";
        // HTTP Basic auth: base64 of "username:password", where the username is arbitrary and the
        // password is the API key.
        headers["Authorization"] = "Basic " + System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("anyuser" + ":" + _APIKey));

        string url = "https://" + mDataCenterServer + ".api.mailchimp.com/3.0/lists/" + listId + "/members/";
        // Passing a body makes WWW send a POST to the list's members endpoint.
        WWW www = new WWW(url, data, headers);

        StartCoroutine(postMailChimp(www));
    }

    private IEnumerator postMailChimp(WWW www)
    {
        yield return www;

        string title = string.Empty, text = string.Empty;

        // The result is found by substring search on the raw response text, so the pattern must
        // match its exact spacing.
        if (www.text.IndexOf("\"status\":\"subscribed\"") >= 0)
        {
            // email address subscribed
            title = "success";
            text = "mailchimp_success";
        }
        else if (www.text.IndexOf("is already a list member") >= 0)
        {
            // email address already subscribed to this list
            title = "warning";
            text = "mailchimp_already_subscribed";
        }
        else
        {
            // something else went wrong
            title = "error";
            text = "mailchimp_error";
        }

        GenericDialog dialog = GenericDialog.createGenericDialog(title, text);
        dialog.onDialogDismissed += onDialogDismissed;
        dialog.setGreenButton("ok");
        dialog.show();

        // Stays blocked until the result dialog is dismissed.
        _selectionController.setInputBlocked(true);
    }
}
