/*
 * Connects to Twitch chat over IRC and collects chat message text for the main thread.
 * openConnection sends the token and nickname, then starts a thread that joins the channel once
 * login finishes. That thread answers server pings and buffers each message under a mutex. Update
 * moves the buffered lines into mLines, which callers read with getLines and empty with
 * clearLines.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

public class TwitchChat : MonoBehaviour {
  /// <summary>
  /// Filled by the chat thread and only touched while holding mMutex.
  /// </summary>
  private List<string> mBufferedLines;
  /// <summary>
  /// Main-thread list that getLines returns directly.
  /// </summary>
  private List<string> mLines;
  private string mUsername;
  private string mChannel;

  private TcpClient mClient;
  private Thread mThread;
  private NetworkStream mStream;
  private Mutex mMutex;

  void OnDestroy() {
    if (this.mThread != null) {
      this.mThread.Abort();
    }

    if (this.mStream != null) {
      this.mStream.Close();
    }

    if (this.mClient != null) {
      this.mClient.Close();
    }

    if (this.mMutex != null) {
      this.mMutex.Close();
    }
  }

  public void openConnection(string oauthToken, string userName, string channel) {
    this.mUsername = userName;
    this.mChannel = channel;
    this.mBufferedLines = new List<string>();
    this.mLines = new List<string>();

    this.mClient = new TcpClient("irc.chat.twitch.tv", 6667);
    this.mStream = this.mClient.GetStream();

    // IRC commands end with CRLF, and Twitch expects the token with an oauth: prefix.
    string command = "PASS oauth:" + oauthToken + "\r\n";
    command += "NICK " + userName + "\r\n";

    this.writeToStream(command);

    // Created before the thread starts, because addLine takes it.
    this.mMutex = new Mutex();
    this.mThread = new Thread(chatLoop);
    this.mThread.Start();
  }

  private void chatLoop() {
    StreamReader reader = new StreamReader(this.mStream);
    StreamWriter writer = new StreamWriter(this.mStream);
    writer.AutoFlush = true;

    while (true) {
      string str = reader.ReadLine();

      // Numeric reply 376 ends the login message of the day. Lines before it are skipped, and the
      // channel is joined only after it arrives.
      if (str.StartsWith(":tmi.twitch.tv 376 " + this.mUsername + " :>")) {
        writer.WriteLine("JOIN #" + this.mChannel);
        break;
      }
    }

    while (!reader.EndOfStream) {
      string text = reader.ReadLine();

      // Replying to PING keeps the server from closing the connection.
      if (text.StartsWith("PING :tmi.twitch.tv")) {
        writer.WriteLine("PONG :tmi.twitch.tv");
      } else {
        // The text after the first colon following PRIVMSG is the message, so ":u!u@u PRIVMSG #c
        // :jump" yields "jump".
        int index = text.IndexOf("PRIVMSG");

        if (index > 0) {
          string message = text.Substring(index);
          index = message.IndexOf(":");

          if (index > 0) {
            this.addLine(message.Substring(index + 1));
          }
        }
      }
    }
  }

  void Update() {
    // Waits at most 10 ms so a frame never stalls on the chat thread; on a timeout the lines move
    // next frame.
    if (!this.mMutex.WaitOne(10)) {
      return;
    }

    this.mLines.AddRange(this.mBufferedLines);
    this.mBufferedLines.Clear();

    this.mMutex.ReleaseMutex();
  }

  private void writeToStream(string str) {
    byte[] bytes = Encoding.ASCII.GetBytes(str);
    this.mStream.Write(bytes, 0, bytes.Length);
    this.mStream.Flush();
  }

  private void addLine(string line) {
    if (!this.mMutex.WaitOne()) {
      return;
    }

    this.mBufferedLines.Add(line);
    this.mMutex.ReleaseMutex();
  }

  public List<string> getLines() {
    return this.mLines;
  }

  public void clearLines() {
    this.mLines.Clear();
  }
}
