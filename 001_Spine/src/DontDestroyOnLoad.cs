using UnityEngine;

/// <summary>
/// Marker added by StandardUtils to objects kept across level loads.
/// </summary>
public class DontDestroyOnLoad : MonoBehaviour {
}
