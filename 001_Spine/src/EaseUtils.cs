using UnityEngine;

/// <summary>
/// Easing curves: each goes from start (t = 0) to end (t = 1).
/// </summary>
public static class EaseUtils
{
	public enum EaseType
	{
		Sine,
		Expo,
		Circ,
		Quart,
		Back,
	}

	public delegate float EaseFunction(float start, float end, float t);

	/// <summary>
	/// The in-out curve of the given kind.
	/// </summary>
	public static EaseFunction getEaseFunction(EaseType type)
	{
		switch (type)
		{
			case EaseType.Expo: return easeInOutExpo;
			case EaseType.Circ: return easeInOutCirc;
			case EaseType.Quart: return easeInOutQuart;
			case EaseType.Back: return easeInOutBack;
			default: return easeInOutSine;
		}
	}

	public static float easeInSine(float start, float end, float t)
	{
		end -= start;
		return -end * Mathf.Cos(t * (Mathf.PI * 0.5f)) + end + start;
	}

	public static float easeOutSine(float start, float end, float t)
	{
		end -= start;
		return end * Mathf.Sin(t * (Mathf.PI * 0.5f)) + start;
	}

	public static float easeInOutSine(float start, float end, float t)
	{
		end -= start;
		return -end * 0.5f * (Mathf.Cos(Mathf.PI * t) - 1f) + start;
	}

	public static float easeInExpo(float start, float end, float t)
	{
		// Exact at t = 0, where 2^-10 would leave a small step.
		if (t <= 0f) return start;
		return (end - start) * pow2(10f * (t - 1f)) + start;
	}

	public static float easeOutExpo(float start, float end, float t)
	{
		if (t >= 1f) return end;
		return (end - start) * (1f - pow2(-10f * t)) + start;
	}

	public static float easeInOutExpo(float start, float end, float t)
	{
		if (t <= 0f) return start;
		if (t >= 1f) return end;
		end -= start;
		t *= 2f;
		if (t < 1f) return end * 0.5f * pow2(10f * (t - 1f)) + start;
		return end * 0.5f * (2f - pow2(-10f * (t - 1f))) + start;
	}

	public static float easeInOutCirc(float start, float end, float t)
	{
		end -= start;
		t *= 2f;
		if (t < 1f) return -end * 0.5f * (Mathf.Sqrt(1f - t * t) - 1f) + start;
		t -= 2f;
		return end * 0.5f * (Mathf.Sqrt(1f - t * t) + 1f) + start;
	}

	public static float easeInOutQuart(float start, float end, float t)
	{
		end -= start;
		t *= 2f;
		if (t < 1f) return end * 0.5f * t * t * t * t + start;
		t -= 2f;
		return -end * 0.5f * (t * t * t * t - 2f) + start;
	}

	private static float pow2(float x)
	{
		return (float)System.Math.Pow(2.0, x);
	}

	// Overshoot of the back curves.
	private const float BackOvershoot = 1.70158f;

	public static float easeInBack(float start, float end, float t)
	{
		end -= start;
		return end * t * t * ((BackOvershoot + 1f) * t - BackOvershoot) + start;
	}

	public static float easeOutBack(float start, float end, float t)
	{
		end -= start;
		t -= 1f;
		return end * (t * t * ((BackOvershoot + 1f) * t + BackOvershoot) + 1f) + start;
	}

	public static float easeInOutBack(float start, float end, float t)
	{
		float s = BackOvershoot * 1.525f;
		end -= start;
		t *= 2f;
		if (t < 1f) return end * 0.5f * (t * t * ((s + 1f) * t - s)) + start;
		t -= 2f;
		return end * 0.5f * (t * t * ((s + 1f) * t + s) + 2f) + start;
	}

	/// <summary>
	/// Overshoots the end and settles on it with a dying wobble.
	/// </summary>
	public static float easeOutElastic(float start, float end, float t)
	{
		if (t <= 0f) return start;
		if (t >= 1f) return end;
		const float period = 0.3f;
		return (end - start) * (pow2(-10f * t) * Mathf.Sin((t - period / 4f) * (2f * Mathf.PI) / period) + 1f) + start;
	}

	/// <summary>
	/// Point j of max on the segment p1-p2 of a cardinal spline through p0..p3 (j = max gives p2).
	/// Tension 0 is a Catmull-Rom curve; higher values pull the curve toward straight lines.
	/// </summary>
	public static Vector2 catmullRom(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, int j, int max, float tension)
	{
		float t = (float)j / max;
		float t2 = t * t;
		float t3 = t2 * t;
		Vector2 m1 = (1f - tension) * 0.5f * (p2 - p0);
		Vector2 m2 = (1f - tension) * 0.5f * (p3 - p1);
		return (2f * t3 - 3f * t2 + 1f) * p1 + (t3 - 2f * t2 + t) * m1 + (-2f * t3 + 3f * t2) * p2 + (t3 - t2) * m2;
	}
}
