/*
 * Gets a Twitch access token and hands chat-driven input to the main player. Start reuses a saved
 * token or begins the authorization-code flow by starting a local callback listener and opening
 * the browser at the Twitch authorize page. Update polls the listener; when a code arrives, a
 * coroutine exchanges it for an access token, which is saved and used to open the chat. After
 * that, each frame passes the chat to the input manager.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class TwitchConnection : MonoBehaviour {
  private const string AccessTokenSave = "twitch_access_token";

  enum ConnectionState {
    Idle,
    WaitingForAuthCode,
    WaitingForAccessToken,
    ConnectedToChat
  }

  public string ClientID = "YOUR_TWITCH_CLIENT_ID";
  public string ClientSecret = "YOUR_TWITCH_CLIENT_SECRET";
  /// <summary>
  /// Must point to the port TwitchCallbackListener listens on, or the redirect is not caught.
  /// </summary>
  public string RedirectURI = "http://localhost:60123";
  public string Scope = "chat_login";
  public string User = "example_streamer";
  public string Channel = "example_streamer";

  private TwitchCallbackListener mTwitchCallbackListener;
  private TwitchChat mTwitchChat;
  private TwitchInputManager mInputManager;
  private ConnectionState mConnectionState;

  private string mAccessToken = string.Empty;

  void Start() {
    SaveManager sm = SaveManager.getInstance();

    // With a saved token the browser step is skipped entirely.
    if (sm.hasKey(AccessTokenSave)) {
      this.mAccessToken = sm.getString(AccessTokenSave, string.Empty);
      this.connectToChat();
    } else {
      this.getAuthCode();
    }
  }

  private void getAuthCode() {
    this.mConnectionState = ConnectionState.WaitingForAuthCode;

    GameObject go = new GameObject("Twitch Listener");
    go.transform.parent = this.transform;

    this.mTwitchCallbackListener = go.AddComponent<TwitchCallbackListener>();
    // The listener starts before the browser opens so it is already listening when the redirect
    // arrives.
    this.mTwitchCallbackListener.startListening();

    Application.OpenURL("https://api.twitch.tv/kraken/oauth2/authorize?response_type=code&client_id=" + ClientID + "&redirect_uri=" + RedirectURI + "&scope=" + Scope);
  }

  void Update() {
    // The Idle and WaitingForAccessToken states do nothing here; the coroutine moves the state on.
    switch (this.mConnectionState) {
      case ConnectionState.WaitingForAuthCode:
        this.checkForAuthCode();
        break;

      case ConnectionState.ConnectedToChat:
        this.mInputManager.update(this.mTwitchChat);
        break;
    }
  }

  private void checkForAuthCode() {
    if (this.mTwitchCallbackListener == null || !this.mTwitchCallbackListener.hasAuthCode()) {
      return;
    }

    string auth_response = this.mTwitchCallbackListener.getAuthCode();
    Dictionary<string, string> headers = new Dictionary<string, string>();
    headers.Add("Content-Type", "application/x-www-form-urlencoded");

    // Form body for the token request, which exchanges the code received on the redirect.
    string postData = "client_id=" + ClientID;
    postData += "&client_secret=" + ClientSecret;
    postData += "&grant_type=authorization_code";
    postData += "&redirect_uri=" + RedirectURI;
    postData += "&code=" + auth_response;

    byte[] data = System.Text.Encoding.ASCII.GetBytes(postData.ToCharArray());

    // Changed before the request starts so this method does not send the request again next frame.
    this.mConnectionState = ConnectionState.WaitingForAccessToken;

    StartCoroutine(waitForWWW(new WWW("https://api.twitch.tv/kraken/oauth2/token", data, headers)));

    // The code has been read, so the listener's object is destroyed, which stops its thread.
    Destroy(mTwitchCallbackListener.gameObject);
    this.mTwitchCallbackListener = null;
  }

  /// <summary>
  /// Resumes once the request finishes, takes access_token from the JSON reply and saves it so
  /// later runs go straight to the chat.
  /// </summary>
  private IEnumerator waitForWWW(WWW www) {
    yield return www;

    StringReader jsonString = new StringReader(www.text);
    Dictionary<string, object> dic = Spine.Json.Deserialize(jsonString) as Dictionary<string, object>;

    this.mAccessToken = dic["access_token"] as string;

    SaveManager sm = SaveManager.getInstance();
    sm.setString(AccessTokenSave, this.mAccessToken);
    sm.save();

    this.connectToChat();
  }

  private void connectToChat() {
    GameObject go = new GameObject("Twitch Chat");
    go.transform.parent = transform;

    this.mTwitchChat = go.AddComponent<TwitchChat>();
    this.mTwitchChat.openConnection(this.mAccessToken, this.User, this.Channel);

    // openConnection returns after sending login; joining the channel completes later on the chat
    // thread.
    this.onChatConnected();
  }

  private void onChatConnected() {
    this.mConnectionState = ConnectionState.ConnectedToChat;
    this.mInputManager = new TwitchInputManager();

    PlayerController player = PlayerManager.getInstance().getMainPlayer();
    // The new input manager replaces the main player's input source.
    player.setInputManager(this.mInputManager);
    player.refreshInputType(false);

    Debug.Log("chat connected");
  }
}
