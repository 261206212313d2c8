// Stand-in for the Unity engine (UnityEngine): Gizmos (editor drawing; nothing is drawn).
namespace UnityEngine
{
    public sealed class Gizmos
    {
        public static void DrawIcon(Vector3 center, string name) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
    }
}
