// Stand-in for the outside servers (Twitch, Mailchimp, Google Analytics): Twitch OAuth + IRC chat, the Mailchimp list members API and the analytics collect endpoint, on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;

static class Services {
  const int MaxHeader = 16 * 1024, MaxBody = 1024 * 1024, MaxLine = 4096, MaxConnections = 64, MaxEvents = 100000;
  static readonly object Gate = new object();
  static readonly Dictionary<string, (string client, string redirect, string scope, DateTime issued)> Codes = new();
  static readonly HashSet<string> Tokens = new();
  static readonly Dictionary<string, Dictionary<string, string>> Lists = new(); // list id -> member id -> email
  static readonly List<string> Events = new();
  static readonly List<IrcClient> Clients = new();
  static int connections;
  static Timer pinger;

  static int Main(string[] args) {
    int httpPort = 8089, ircPort = 6667, pingSeconds = 60;
    bool stopOnEof = false;
    for (int i = 0; i < args.Length; i++) {
      switch (args[i]) {
        case "--http-port": httpPort = int.Parse(args[++i]); break;
        case "--irc-port": ircPort = int.Parse(args[++i]); break;
        case "--ping-seconds": pingSeconds = int.Parse(args[++i]); break;
        case "--stdin": stopOnEof = true; break;
        default: Console.Error.WriteLine("usage: Services [--http-port 8089] [--irc-port 6667] [--ping-seconds 60] [--stdin]"); return 2;
      }
    }
    TcpListener http = new TcpListener(IPAddress.Loopback, httpPort), irc = new TcpListener(IPAddress.Loopback, ircPort);
    try { http.Start(); irc.Start(); } catch (SocketException e) { Console.Error.WriteLine("cannot listen: " + e.Message); return 1; }
    Accept(http, ServeHttp);
    Accept(irc, ServeIrc);
    pinger = new Timer(_ => { foreach (IrcClient c in Registered()) c.Send("PING :tmi.twitch.tv"); }, null, pingSeconds * 1000, pingSeconds * 1000);
    Log($"listening http 127.0.0.1:{httpPort} irc 127.0.0.1:{ircPort}");
    string line;
    while ((line = Console.In.ReadLine()) != null) {
      int sp = line.IndexOf(' ');
      if (sp <= 0) { Log("stdin: expected '<nick> <text>'"); continue; }
      Relay(line.Substring(0, sp), line.Substring(sp + 1), null);
    }
    if (stopOnEof) { Log("stdin closed, stopping"); return 0; }
    Thread.Sleep(Timeout.Infinite);
    return 0;
  }

  static void Log(string s) { lock (Console.Out) Console.WriteLine(s); }

  static void Accept(TcpListener listener, Action<TcpClient> serve) {
    new Thread(() => {
      while (true) {
        TcpClient c = listener.AcceptTcpClient();
        if (Interlocked.Increment(ref connections) > MaxConnections) { Interlocked.Decrement(ref connections); c.Close(); continue; }
        new Thread(() => {
          try { serve(c); } catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException) { }
          finally { c.Close(); Interlocked.Decrement(ref connections); }
        }) { IsBackground = true }.Start();
      }
    }) { IsBackground = true }.Start();
  }

  static string Fresh(int n) => RandomNumberGenerator.GetString("abcdefghijklmnopqrstuvwxyz0123456789", n);

  static Dictionary<string, string> Form(string s) {
    var d = new Dictionary<string, string>();
    foreach (string part in s.Split('&', StringSplitOptions.RemoveEmptyEntries)) {
      int eq = part.IndexOf('=');
      string k = WebUtility.UrlDecode(eq < 0 ? part : part.Substring(0, eq)), v = eq < 0 ? "" : WebUtility.UrlDecode(part.Substring(eq + 1));
      d[k] = v;
    }
    return d;
  }

  static string Get(this Dictionary<string, string> d, string k) => d.TryGetValue(k, out string v) ? v : null;

  // ---------------- HTTP/1.1: one request per connection ----------------
  class Request { public string Method, Path, Query, Body; public Dictionary<string, string> Headers = new(StringComparer.OrdinalIgnoreCase); }
  class Response { public int Status; public string Type = "application/json; charset=utf-8", Body = "", Location; }

  static void ServeHttp(TcpClient c) {
    c.ReceiveTimeout = c.SendTimeout = 10000;
    NetworkStream s = c.GetStream();
    Request r = ReadRequest(s);
    Response res = r == null ? new Response { Status = 400, Type = "text/plain", Body = "bad request\n" } : Route(r);
    byte[] body = Encoding.UTF8.GetBytes(res.Body);
    string head = $"HTTP/1.1 {res.Status} {Reason(res.Status)}\r\nContent-Type: {res.Type}\r\nContent-Length: {body.Length}\r\nConnection: close\r\n" +
                  (res.Location != null ? "Location: " + res.Location + "\r\n" : "") + "\r\n";
    byte[] h = Encoding.ASCII.GetBytes(head);
    s.Write(h, 0, h.Length);
    s.Write(body, 0, body.Length);
  }

  static string Reason(int status) => status switch { 200 => "OK", 302 => "Found", 400 => "Bad Request", 401 => "Unauthorized", _ => "Not Found" };

  static Request ReadRequest(Stream s) {
    var head = new MemoryStream();
    while (true) {
      int b = s.ReadByte();
      if (b < 0 || head.Length > MaxHeader) return null;
      head.WriteByte((byte)b);
      byte[] a = head.GetBuffer(); long n = head.Length;
      if (n >= 4 && a[n - 4] == '\r' && a[n - 3] == '\n' && a[n - 2] == '\r' && a[n - 1] == '\n') break;
    }
    string[] lines = Encoding.ASCII.GetString(head.ToArray()).Split("\r\n");
    string[] first = lines[0].Split(' ');
    if (first.Length != 3) return null;
    var r = new Request { Method = first[0] };
    int q = first[1].IndexOf('?');
    r.Path = q < 0 ? first[1] : first[1].Substring(0, q);
    r.Query = q < 0 ? "" : first[1].Substring(q + 1);
    foreach (string l in lines) { int colon = l.IndexOf(':'); if (colon > 0 && l != lines[0]) r.Headers[l.Substring(0, colon).Trim()] = l.Substring(colon + 1).Trim(); }
    var body = new MemoryStream();
    if (r.Headers.TryGetValue("Expect", out string expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase)) {
      byte[] cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
      s.Write(cont, 0, cont.Length);
    }
    if (r.Headers.TryGetValue("Transfer-Encoding", out string te) && te.Contains("chunked", StringComparison.OrdinalIgnoreCase)) {
      while (true) {
        string size = ReadAsciiLine(s);
        if (size == null) return null;
        int n = Convert.ToInt32(size.Split(';')[0].Trim(), 16);
        if (body.Length + n > MaxBody) return null;
        if (n == 0) { ReadAsciiLine(s); break; }
        Copy(s, body, n); ReadAsciiLine(s);
      }
    } else if (r.Headers.TryGetValue("Content-Length", out string cl)) {
      int n = int.Parse(cl);
      if (n < 0 || n > MaxBody) return null;
      Copy(s, body, n);
    }
    r.Body = Encoding.UTF8.GetString(body.ToArray());
    return r;
  }

  static void Copy(Stream s, Stream to, int n) {
    byte[] buf = new byte[8192];
    while (n > 0) { int k = s.Read(buf, 0, Math.Min(n, buf.Length)); if (k <= 0) throw new IOException("short body"); to.Write(buf, 0, k); n -= k; }
  }

  static string ReadAsciiLine(Stream s) {
    var sb = new StringBuilder();
    int b;
    while ((b = s.ReadByte()) >= 0 && b != '\n') { if (b != '\r') sb.Append((char)b); if (sb.Length > MaxLine) return null; }
    return b < 0 && sb.Length == 0 ? null : sb.ToString();
  }

  static readonly JsonSerializerOptions Plain = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
  static Response Json(int status, object o) => new Response { Status = status, Body = JsonSerializer.Serialize(o, Plain) };

  static Response Route(Request r) {
    string host = r.Headers.Get("X-Original-Host");
    host = host?.Split(':')[0].Trim().ToLowerInvariant();
    Log($"http {r.Method} {host ?? "local"}{r.Path}{(r.Query.Length > 0 ? "?" + r.Query : "")}{(r.Body.Length > 0 ? " body: " + r.Body : "")}");
    if (host == null && r.Method == "GET" && r.Path == "/events") {
      lock (Gate) return new Response { Status = 200, Type = "application/x-ndjson", Body = Events.Count == 0 ? "" : string.Join("\n", Events) + "\n" };
    }
    if (host == null && r.Method == "POST" && r.Path == "/chat") return Chat(r);
    if (host == "api.twitch.tv" && r.Method == "GET" && r.Path == "/kraken/oauth2/authorize") return Authorize(Form(r.Query));
    if (host == "api.twitch.tv" && r.Method == "POST" && r.Path == "/kraken/oauth2/token") return Token(Form(r.Body));
    if (host != null && host.EndsWith(".api.mailchimp.com") && r.Method == "POST") {
      string[] p = r.Path.Trim('/').Split('/');
      if (p.Length == 4 && p[0] == "3.0" && p[1] == "lists" && p[3] == "members")
        return Subscribe(host.Substring(0, host.IndexOf('.')), p[2], r);
    }
    if ((host == "www.google-analytics.com" || host == "google-analytics.com") && r.Method == "POST" && r.Path == "/collect") return Collect(Form(r.Body));
    return new Response { Status = 404, Type = "text/plain", Body = "not found\n" };
  }

  // ---------------- Twitch OAuth (authorization code flow) ----------------
  static Response Authorize(Dictionary<string, string> q) {
    string client = q.Get("client_id"), redirect = q.Get("redirect_uri"), scope = q.Get("scope") ?? "";
    if (q.Get("response_type") != "code" || string.IsNullOrEmpty(client) || string.IsNullOrEmpty(redirect) ||
        !Uri.TryCreate(redirect, UriKind.Absolute, out _))
      return Json(400, new { error = "Bad Request", status = 400, message = "missing or invalid client_id, redirect_uri or response_type" });
    // Twitch first shows the user a consent page; here any client_id gets a code at once and the
    // browser is redirected straight back.
    string code = Fresh(30);
    lock (Gate) Codes[code] = (client, redirect, scope, DateTime.UtcNow);
    string location = redirect + (redirect.Contains('?') ? "&" : "?") + "code=" + code + "&scope=" + Uri.EscapeDataString(scope);
    Log($"twitch authorize client_id={client} -> code {code}, redirect to {location}");
    return new Response { Status = 302, Type = "text/html", Body = "<html><body><a href=\"" + location + "\">continue</a></body></html>", Location = location };
  }

  static Response Token(Dictionary<string, string> f) {
    string code = f.Get("code") ?? "";
    (string client, string redirect, string scope, DateTime issued) entry = default;
    string message = null, access = null;
    lock (Gate) {
      // Any non-empty client_secret passes, unlike Twitch, which checks it against the registered
      // app; only the authorization_code grant exists, so Twitch's refresh_token grant is refused
      // as an invalid grant type.
      if (f.Get("grant_type") != "authorization_code") message = "Invalid grant type";
      else if (!Codes.Remove(code, out entry) || DateTime.UtcNow - entry.issued > TimeSpan.FromMinutes(10)) message = "Invalid authorization code";
      else if (entry.client != f.Get("client_id") || entry.redirect != f.Get("redirect_uri")) message = "Parameter redirect_uri or client_id does not match the authorization request";
      else if (string.IsNullOrEmpty(f.Get("client_secret"))) message = "Invalid client secret";
      else { access = Fresh(30); Tokens.Add(access); }
    }
    if (message != null) { Log("twitch token refused: " + message); return Json(400, new { error = "Bad Request", status = 400, message }); }
    Log($"twitch token issued {access} for client_id={entry.client}");
    // The refresh token is not stored, and the access token stays valid for the life of the
    // process, unlike Twitch, where it expires.
    return Json(200, new { access_token = access, refresh_token = Fresh(50), expires_in = 14400,
                           scope = entry.scope.Split(' ', StringSplitOptions.RemoveEmptyEntries), token_type = "bearer" });
  }

  // ---------------- Mailchimp v3 list members ----------------
  static Response Subscribe(string dc, string list, Request r) {
    string key = null, auth = r.Headers.Get("Authorization");
    if (auth != null && auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) {
      try { string up = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6).Trim())); int c = up.IndexOf(':'); key = c < 0 ? null : up.Substring(c + 1); }
      catch (FormatException) { }
    }
    int dash = key?.LastIndexOf('-') ?? -1;
    // Only the part of the key after its last dash is checked against the datacenter, whereas
    // Mailchimp also rejects keys it did not issue.
    if (dash <= 0 || !string.Equals(key.Substring(dash + 1), dc, StringComparison.OrdinalIgnoreCase))
      return MailError(401, "API Key Invalid", "Your API key may be invalid, or you've attempted to access the wrong datacenter.");
    string email, status;
    try {
      using JsonDocument doc = JsonDocument.Parse(r.Body);
      email = doc.RootElement.TryGetProperty("email_address", out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString().Trim() : null;
      status = doc.RootElement.TryGetProperty("status", out JsonElement st) && st.ValueKind == JsonValueKind.String ? st.GetString() : null;
    } catch (JsonException) { return MailError(400, "JSON Parse Error", "We encountered an unspecified JSON parsing error."); }
    int at = email?.IndexOf('@') ?? -1;
    if (at <= 0 || at != email.LastIndexOf('@') || email.IndexOf('.', at) < at + 2 || email.EndsWith(".") || email.Contains(' '))
      return MailError(400, "Invalid Resource", "Please provide a valid email address.");
    if (status != "subscribed" && status != "unsubscribed" && status != "cleaned" && status != "pending")
      return MailError(400, "Invalid Resource", "The resource submitted could not be validated.");
    string id = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(email.ToLowerInvariant()))).ToLowerInvariant();
    lock (Gate) {
      // An unknown list id is created on first use, where Mailchimp answers 404 for a list that
      // does not exist.
      if (!Lists.TryGetValue(list, out var members)) Lists[list] = members = new Dictionary<string, string>();
      if (members.ContainsKey(id)) {
        Log($"mailchimp list {list}: {email} already a member");
        return MailError(400, "Member Exists", email + " is already a list member. Use PUT to insert or update list members.");
      }
      members[id] = email;
    }
    // A pending member is stored like any other status, and no confirmation email is sent as
    // Mailchimp would send one.
    Log($"mailchimp list {list}: {email} {status}");
    return Json(200, new { id, email_address = email, status, list_id = list });
  }

  static Response MailError(int status, string title, string detail) =>
    Json(status, new { type = "http://developer.mailchimp.com/documentation/mailchimp/guides/error-glossary/", title, status, detail, instance = Guid.NewGuid().ToString() });

  // ---------------- Google Analytics measurement protocol ----------------
  static Response Collect(Dictionary<string, string> f) {
    // Like the real endpoint it always answers 200; a hit without v=1, tid, cid and t is dropped.
    bool valid = f.Get("v") == "1" && !string.IsNullOrEmpty(f.Get("tid")) && !string.IsNullOrEmpty(f.Get("cid")) && !string.IsNullOrEmpty(f.Get("t"));
    if (valid) lock (Gate) if (Events.Count < MaxEvents) Events.Add(JsonSerializer.Serialize(f, Plain));
    Log(valid ? "analytics event recorded: " + JsonSerializer.Serialize(f, Plain) : "analytics hit dropped (needs v=1, tid, cid, t)");
    // Only the six-byte GIF signature is sent, not the full image that the real endpoint returns.
    return new Response { Status = 200, Type = "image/gif", Body = "GIF89a" };
  }

  // ---------------- chat input: POST /chat and stdin ----------------
  static Response Chat(Request r) {
    Dictionary<string, string> f = Form(r.Body);
    int n = 0;
    if (f.ContainsKey("text")) n = Relay(f.Get("nick") ?? "viewer", f.Get("text"), f.Get("channel"));
    else
      foreach (string l in r.Body.Split('\n')) {
        int c = l.IndexOf(':');
        if (c > 0) n += Relay(l.Substring(0, c), l.Substring(c + 1).TrimEnd('\r'), null);
      }
    return new Response { Status = 200, Type = "text/plain", Body = $"delivered {n}\n" };
  }

  // Sends the line to every registered client joined to the channel (any channel when null); returns how many got it.
  static int Relay(string nick, string text, string channel) {
    nick = nick.Trim().ToLowerInvariant();
    text = text.Replace("\r", "").Replace("\n", " ");
    if (channel != null && !channel.StartsWith("#")) channel = "#" + channel;
    int n = 0;
    foreach (IrcClient c in Registered())
      foreach (string ch in c.JoinedChannels())
        if (channel == null || ch == channel.ToLowerInvariant()) { c.Send($":{nick}!{nick}@{nick}.tmi.twitch.tv PRIVMSG {ch} :{text}"); n++; }
    Log($"chat {nick}: {text} -> delivered to {n}");
    return n;
  }

  static List<IrcClient> Registered() { lock (Gate) return Clients.FindAll(c => c.Nick != null); }

  // ---------------- IRC (tmi.twitch.tv) ----------------
  class IrcClient {
    public string Nick;
    readonly HashSet<string> channels = new();
    readonly StreamWriter writer;
    public IrcClient(Stream s) { writer = new StreamWriter(s, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true }; }
    public void Send(string line) { try { lock (writer) writer.WriteLine(line); } catch (Exception e) when (e is IOException || e is ObjectDisposedException) { } }
    public List<string> JoinedChannels() { lock (channels) return new List<string>(channels); }
    public bool Join(string ch) { lock (channels) return channels.Add(ch); }
    public bool Part(string ch) { lock (channels) return channels.Remove(ch); }
  }

  static void ServeIrc(TcpClient tcp) {
    NetworkStream s = tcp.GetStream();
    var reader = new StreamReader(s, Encoding.UTF8);
    var c = new IrcClient(s);
    lock (Gate) Clients.Add(c);
    Log("irc connection opened");
    try { IrcLoop(reader, c); }
    finally { lock (Gate) Clients.Remove(c); Log($"irc connection closed ({c.Nick ?? "not logged in"})"); }
  }

  static void IrcLoop(StreamReader reader, IrcClient c) {
    string pass = null, line;
    while ((line = ReadIrcLine(reader)) != null) {
      if (line.Length == 0) continue;
      Log("irc < " + (line.StartsWith("PASS ") ? "PASS oauth:***" : line));
      int sp = line.IndexOf(' ');
      string cmd = (sp < 0 ? line : line.Substring(0, sp)).ToUpperInvariant(), arg = sp < 0 ? "" : line.Substring(sp + 1);
      string trailing = arg.Contains(" :") ? arg.Substring(arg.IndexOf(" :") + 2) : arg.StartsWith(":") ? arg.Substring(1) : null;
      switch (cmd) {
        case "PASS": pass = arg.Trim(); break;
        case "CAP":
          // Every requested capability is acknowledged, and later lines still carry no tags;
          // Twitch acknowledges only the capabilities it knows.
          if (arg.StartsWith("REQ", StringComparison.OrdinalIgnoreCase)) c.Send($":tmi.twitch.tv CAP * ACK :{trailing}");
          break;
        case "NICK":
          if (c.Nick != null) break;
          string token = pass != null && pass.StartsWith("oauth:") ? pass.Substring(6) : null;
          bool ok; lock (Gate) ok = token != null && Tokens.Contains(token);
          if (!ok) { Log("irc login refused"); c.Send(":tmi.twitch.tv NOTICE * :Login authentication failed"); return; }
          // Any issued token admits any nick, whereas Twitch requires the nick to match the
          // token's account.
          string nick = arg.Trim().ToLowerInvariant();
          c.Send($":tmi.twitch.tv 001 {nick} :Welcome, GLHF!");
          c.Send($":tmi.twitch.tv 002 {nick} :Your host is tmi.twitch.tv");
          c.Send($":tmi.twitch.tv 003 {nick} :This server is rather new");
          c.Send($":tmi.twitch.tv 004 {nick} :-");
          c.Send($":tmi.twitch.tv 375 {nick} :-");
          c.Send($":tmi.twitch.tv 372 {nick} :You are in a maze of twisty passages, all alike.");
          c.Send($":tmi.twitch.tv 376 {nick} :>");
          lock (Gate) c.Nick = nick;
          Log($"irc {nick} logged in");
          break;
        case "PING": c.Send(":tmi.twitch.tv PONG tmi.twitch.tv :" + (trailing ?? arg)); break;
        // PONG replies are not tracked, so a client that never answers the periodic PING is not
        // dropped as it would be on Twitch.
        case "PONG": break;
        case "QUIT": return;
        default:
          if (c.Nick == null) { c.Send(":tmi.twitch.tv NOTICE * :Improperly formatted auth"); return; }
          string u = c.Nick, prefix = $":{u}!{u}@{u}.tmi.twitch.tv";
          if (cmd == "JOIN")
            foreach (string ch in arg.Split(' ')[0].ToLowerInvariant().Split(',', StringSplitOptions.RemoveEmptyEntries)) {
              if (!ch.StartsWith("#") || !c.Join(ch)) continue;
              c.Send($"{prefix} JOIN {ch}");
              c.Send($":{u}.tmi.twitch.tv 353 {u} = {ch} :{u}");
              c.Send($":{u}.tmi.twitch.tv 366 {u} {ch} :End of /NAMES list");
            }
          else if (cmd == "PART")
            foreach (string ch in arg.Split(' ')[0].ToLowerInvariant().Split(',', StringSplitOptions.RemoveEmptyEntries)) {
              if (c.Part(ch)) c.Send($"{prefix} PART {ch}");
            }
          else if (cmd == "PRIVMSG" && trailing != null) {
            string ch = arg.Split(' ')[0].ToLowerInvariant();
            foreach (IrcClient other in Registered())
              if (other != c && other.JoinedChannels().Contains(ch)) other.Send($"{prefix} PRIVMSG {ch} :{trailing}");
            Log($"irc {u} says in {ch}: {trailing}");
          } else c.Send($":tmi.twitch.tv 421 {u} {cmd} :Unknown command");
          break;
      }
    }
  }

  static string ReadIrcLine(StreamReader r) {
    var sb = new StringBuilder();
    int ch;
    while ((ch = r.Read()) >= 0 && ch != '\n') { if (ch != '\r') sb.Append((char)ch); if (sb.Length > MaxLine) return null; }
    return ch < 0 && sb.Length == 0 ? null : sb.ToString();
  }
}
