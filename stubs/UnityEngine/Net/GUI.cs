// Stand-in for the Unity engine (UnityEngine): immediate-mode GUI. Nothing is drawn; a host or test "clicks" a button by its text.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUI
    {
        static readonly List<KeyValuePair<string, int>> sClicks = new List<KeyValuePair<string, int>>();

        // Stand-in hook: the Button with this text answers true once, in the OnGUI pass of the next frame.
        public static void Click(string text) { sClicks.Add(new KeyValuePair<string, int>(text, Time.frameCount + 1)); }

        // For Engine.Reset.
        internal static void ResetAll() { sClicks.Clear(); }

        public static bool Button(Rect position, string text)
        {
            sClicks.RemoveAll(c => c.Value < Time.frameCount || c.Value > Time.frameCount + 1);
            int i = sClicks.FindIndex(c => c.Key == text && c.Value == Time.frameCount);
            if (i < 0) return false;
            sClicks.RemoveAt(i);
            return true;
        }
    }
}
