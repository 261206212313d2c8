// Stand-in for the Unity engine (UnityEngine.Events, UnityEngine.EventSystems, UnityEngine.UI): the names Rewired's ControlMapper interface uses.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace UnityEngine.EventSystems
{
    public interface ICancelHandler { }
}

namespace UnityEngine.UI
{
    // Only for the `using UnityEngine.UI;` in Rewired/UI/ControlMapper/ICustomSelectable.cs: the base of Unity's UI controls.
    public class Selectable : Behaviour { }
}
