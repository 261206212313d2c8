/*
 * Catches the OAuth redirect on local port 60123. startListening opens an HttpListener, and a
 * background thread answers each request with a thank-you page. The first request carrying a code
 * query parameter stores the code and sets the state to Received, which ends the loop. The main
 * thread polls hasAuthCode and getAuthCode.
 */
using UnityEngine;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

public class TwitchCallbackListener : MonoBehaviour {
  enum ListenerState {
    Idle,
    Listening,
    Received
  }

  private const string AuthResponse = "http://localhost:60123/?code=";

  private string mAuthCode;
  private HttpListener mListener;
  private Thread mThread;

  /// <summary>
  /// Static, so it is shared by every instance; the listener thread writes it and the main thread
  /// reads it.
  /// </summary>
  private static ListenerState mListenerState;

  void OnDestroy () {
    this.mAuthCode = null;
    
    if (this.mThread != null) {
      // The thread may be blocked inside GetContext, so it is aborted rather than waited for, and
      // the listener is closed afterwards.
      this.mThread.Abort();
    }

    if (this.mListener != null) {
      this.mListener.Close();
    }

    this.mListener = null;
  }

  public bool hasAuthCode() {
    return TwitchCallbackListener.mListenerState == ListenerState.Received;
  }

  /// <summary>
  /// Returns an empty string until a code has been received.
  /// </summary>
  public string getAuthCode() {
    if (this.hasAuthCode()) {
      return this.mAuthCode;
    }

    return string.Empty;
  }

  public void startListening() {
    // Reset first so that, if HttpListener is unsupported, hasAuthCode stays false.
    TwitchCallbackListener.mListenerState = ListenerState.Idle;
  
    if (!HttpListener.IsSupported) {
      Debug.LogError("HttpListener not supported");
      return;
    }

    TwitchCallbackListener.mListenerState = ListenerState.Listening;
    this.mListener = new HttpListener();

    this.mListener.Prefixes.Add("http://localhost:60123/");
    this.mListener.Start();

    // Start listening in a different thread
    this.mThread = new Thread(listen);
    this.mThread.Start();
  }

  private void listen() {
    // The state is checked only between requests. GetContext blocks until the next request, and a
    // request without a code keeps the loop going.
    while (TwitchCallbackListener.mListenerState == ListenerState.Listening) {
      HttpListenerContext context = this.mListener.GetContext();
      HttpListenerRequest request = context.Request;
      HttpListenerResponse response = context.Response;

      System.Collections.Specialized.NameValueCollection codes = request.QueryString;
      string code = codes.Get("code");

      if (code != null) {
        // The code is stored before the state changes to Received.
        this.mAuthCode = code.Clone() as string;
        TwitchCallbackListener.mListenerState = ListenerState.Received;
      }

      string responseString = "<!DOCTYPE html><html><body><h1>Thank you!</h1><p>Please go back to the game...</p></body></html>";
      byte[] buffer = System.Text.Encoding.UTF8.GetBytes(responseString);

      response.ContentLength64 = buffer.Length;
      Stream output = response.OutputStream;

      output.Write(buffer, 0, buffer.Length);
      output.Close();
    }
  }
}
