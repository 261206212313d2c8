// Replaces iTween: a tween component added to the tweened GameObject and stepped by its Update, with iTween's
// names, hash keys (case-insensitive), default easing (easeOutExpo, 1 s) and callbacks sent by name with SendMessage.
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Only move, scale, value and shake tweens exist here; iTween's rotate, color, fade, punch, look
/// and path tweens have no counterpart.
/// </summary>
public class iTween : MonoBehaviour {
	public enum EaseType { easeInOutQuad, easeOutQuint, easeInSine, easeOutSine, easeInOutSine, easeInExpo, easeOutExpo, easeInOutExpo, easeOutCirc, linear, easeOutElastic }

	Hashtable args;                  // lower-case keys; null on a copy made by Instantiate (such a copy removes itself)
	string type, method, tweenName;  // move/to, move/by, scale/to, value/float, shake/position, shake/scale
	EaseType easeType;
	float time, delayLeft, runningTime, percentage;
	bool useRealTime, isLocal, running, disposed;
	Vector3 from, to, last;
	float fromValue, toValue;

	public static Hashtable Hash(params object[] args) {
		if (args.Length % 2 != 0) { Debug.LogError("Tween Error: Hash requires an even number of arguments!"); return null; }
		var h = new Hashtable(args.Length / 2);
		for (int i = 0; i < args.Length; i += 2) h.Add(args[i], args[i + 1]);
		return h;
	}

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, "move", "to"); }
	public static void MoveBy(GameObject target, Hashtable args) { Launch(target, args, "move", "by"); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, "scale", "to"); }
	public static void ScaleTo(GameObject target, Vector3 scale, float time) { ScaleTo(target, Hash("scale", scale, "time", time)); }
	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, "value", "float"); }
	public static void ShakePosition(GameObject target, Hashtable args) { Launch(target, args, "shake", "position"); }
	public static void ShakeScale(GameObject target, Hashtable args) { Launch(target, args, "shake", "scale"); }

	public static void Stop(GameObject target) {
		foreach (iTween t in target.GetComponents<iTween>()) t.Dispose();
	}

	// By type ("move", "scale", "value", "shake", optionally with the method, e.g. "moveto") or by tween name.
	public static void Stop(GameObject target, string type) {
		foreach (iTween t in target.GetComponents<iTween>())
			if ((t.type + t.method).StartsWith(type, StringComparison.OrdinalIgnoreCase) || t.tweenName == type) t.Dispose();
	}

	public static void StopByName(GameObject target, string name) {
		foreach (iTween t in target.GetComponents<iTween>()) if (t.tweenName == name) t.Dispose();
	}

	public static int Count(GameObject target) {
		int n = 0;
		foreach (iTween t in target.GetComponents<iTween>()) if (!t.disposed) n++;
		return n;
	}

	// True while a tween of that name is waiting for its delay or running.
	public static bool IsRunningByName(GameObject target, string name) {
		foreach (iTween t in target.GetComponents<iTween>()) if (!t.disposed && t.tweenName == name) return true;
		return false;
	}

	static void Launch(GameObject target, Hashtable args, string type, string method) {
		var t = target.AddComponent<iTween>();
		t.args = new Hashtable();
		foreach (DictionaryEntry e in args) t.args[e.Key.ToString().ToLowerInvariant()] = e.Value;
		t.type = type;
		t.method = method;
		t.tweenName = t.args["name"] as string;
		t.time = t.Number("time", 1f);
		t.delayLeft = t.Number("delay", 0f);
		t.useRealTime = t.args["ignoretimescale"] is bool && (bool)t.args["ignoretimescale"];
		t.isLocal = t.args["islocal"] is bool && (bool)t.args["islocal"];
		object ease = t.args["easetype"];
		t.easeType = ease == null ? EaseType.easeOutExpo
			: ease is string ? (EaseType)Enum.Parse(typeof(EaseType), (string)ease, true) : (EaseType)ease;
	}

	float Number(string key, float dflt) { return args.ContainsKey(key) ? Convert.ToSingle(args[key]) : dflt; }

	void Start() {
		if (args == null) { Destroy(this); return; }
		if (!disposed && delayLeft <= 0f) TweenStart();
	}

	void Update() {
		if (args == null || disposed) return;
		float dt = useRealTime ? Time.unscaledDeltaTime : Time.deltaTime;
		if (!running) {
			delayLeft -= dt;
			if (delayLeft <= 0f) TweenStart();
		} else if (percentage < 1f) {
			Apply();
			CallBack("onupdate");
			runningTime += dt;
			percentage = time > 0f ? runningTime / time : 1f;
		} else {
			// The looptype key is ignored, so every tween ends after one pass, where iTween can
			// repeat it with loop or pingPong.
			running = false;
			percentage = 1f;
			Apply();
			if (type == "value") CallBack("onupdate");
			Dispose();
			CallBack("oncomplete");
		}
	}

	void TweenStart() {
		CallBack("onstart");
		if (disposed || ConflictCheck()) return;
		Transform tr = transform;
		float distance;
		if (type == "value") {
			fromValue = Convert.ToSingle(args["from"]);
			toValue = Convert.ToSingle(args["to"]);
			distance = Mathf.Abs(toValue - fromValue);
		} else {
			// Targets come only from the position, scale or amount vector; iTween also reads
			// separate x, y and z keys, which are ignored here.
			if (type == "move" && method == "to") { from = isLocal ? tr.localPosition : tr.position; to = (Vector3)args["position"]; }
			else if (type == "move") { from = last = Vector3.zero; to = (Vector3)args["amount"]; }
			else if (type == "scale") { from = tr.localScale; to = (Vector3)args["scale"]; }
			else { from = method == "scale" ? tr.localScale : isLocal ? tr.localPosition : tr.position; to = (Vector3)args["amount"]; }
			distance = Vector3.Distance(from, to);
		}
		if (args.ContainsKey("speed") && type != "shake") time = distance / Convert.ToSingle(args["speed"]);
		running = true;
	}

	// A new move/scale/shake replaces a running one of the same kind on the object; an identical one is dropped.
	bool ConflictCheck() {
		if (type == "value") return false;
		foreach (iTween t in GetComponents<iTween>()) {
			if (t == this || t.disposed || !t.running || t.type != type || t.method != method) continue;
			bool same = t.args.Count == args.Count;
			foreach (DictionaryEntry e in args) same = same && t.args.ContainsKey(e.Key) && Equals(t.args[e.Key], e.Value);
			if (same) { Dispose(); return true; }
			t.Dispose();
		}
		return false;
	}

	void Apply() {
		Transform tr = transform;
		float p = percentage;
		if (type == "value") {
			args["onupdateparams"] = Ease(easeType, fromValue, toValue, p);
		} else if (type == "shake") {
			float k = 1f - p;
			var shake = new Vector3(UnityEngine.Random.Range(-to.x * k, to.x * k), UnityEngine.Random.Range(-to.y * k, to.y * k),
				UnityEngine.Random.Range(-to.z * k, to.z * k));
			if (method == "scale") tr.localScale = from + shake;
			else if (isLocal) tr.localPosition = from + shake;
			else tr.position = from + shake;
		} else {
			var v = new Vector3(Ease(easeType, from.x, to.x, p), Ease(easeType, from.y, to.y, p), Ease(easeType, from.z, to.z, p));
			if (type == "scale") tr.localScale = v;
			else if (method == "by") { tr.position += tr.rotation * (v - last); last = v; }   // Translate in Space.Self
			else if (isLocal) tr.localPosition = v;
			else tr.position = v;
		}
	}

	void CallBack(string kind) {
		string message = args[kind] as string;
		if (message == null) return;
		GameObject target = args[kind + "target"] as GameObject ?? gameObject;
		target.SendMessage(message, args[kind + "params"], SendMessageOptions.DontRequireReceiver);
	}

	void Dispose() {
		if (disposed) return;
		disposed = true;
		running = false;
		Destroy(this);
	}

	// iTween's easing formulas (start, end, t in 0..1); every curve ends exactly on end.
	const float PI = (float)Math.PI;
	static float Pow(float a, float b) { return (float)Math.Pow(a, b); }

	static float Ease(EaseType e, float start, float end, float t) {
		if (t >= 1f) return end;
		float d = end - start;
		switch (e) {
			case EaseType.easeInOutQuad:
				t *= 2f;
				if (t < 1f) return d * 0.5f * t * t + start;
				t--; return -d * 0.5f * (t * (t - 2f) - 1f) + start;
			case EaseType.easeOutQuint: t--; return d * (t * t * t * t * t + 1f) + start;
			case EaseType.easeInSine: return -d * (float)Math.Cos(t * (PI * 0.5f)) + d + start;
			case EaseType.easeOutSine: return d * (float)Math.Sin(t * (PI * 0.5f)) + start;
			case EaseType.easeInOutSine: return -d * 0.5f * ((float)Math.Cos(PI * t) - 1f) + start;
			case EaseType.easeInExpo: return d * Pow(2f, 10f * (t - 1f)) + start;
			case EaseType.easeOutExpo: return d * (-Pow(2f, -10f * t) + 1f) + start;
			case EaseType.easeInOutExpo:
				t *= 2f;
				if (t < 1f) return d * 0.5f * Pow(2f, 10f * (t - 1f)) + start;
				t--; return d * 0.5f * (-Pow(2f, -10f * t) + 2f) + start;
			case EaseType.easeOutCirc: t--; return d * (float)Math.Sqrt(1f - t * t) + start;
			case EaseType.easeOutElastic:
				if (t <= 0f) return start;
				const float period = 0.3f;
				return d * Pow(2f, -10f * t) * (float)Math.Sin((t - period * 0.25f) * (2f * PI) / period) + d + start;
			default: return start + d * t;
		}
	}
}
