/*
 * Base for overlay scenes: subclasses report whether the overlay clears context, and Escape
 * dismisses the active overlay.
 */
using System.Diagnostics;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Sauron;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;

public abstract class OverlaySceneController : SceneController
{

    public abstract bool OverlayShouldClearContext
    { get; }

    public override void EscapePressed()
    {
        Overlay.ActiveOverlay.DismissOverlay();
    }
}
