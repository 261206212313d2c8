/*
 * Declares what a custom UI selectable exposes beyond cancel handling: a cancel event, appearance
 * settings for a disabled-but-highlighted state, and per-direction automatic navigation toggles.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Rewired.UI.ControlMapper {

    public interface ICustomSelectable : ICancelHandler {
        event UnityAction CancelEvent;
        Sprite disabledHighlightedSprite { get; set; }
        Color disabledHighlightedColor { get; set; }
        string disabledHighlightedTrigger { get; set; }

        bool autoNavUp { get; set; }
        bool autoNavDown { get; set; }
        bool autoNavLeft { get; set; }
        bool autoNavRight { get; set; }
    }
}
