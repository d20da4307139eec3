/*
 * Tracks whether the pointer is over the drawing canvas, which the pan script and plot handlers
 * read as ishovering. It raises OnPenCanvasLeftClickEvent only for short left clicks that land on
 * the canvas itself, and MeshClickHandler uses that event to deselect. It can also add the
 * canvas's mouse hints to the help text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PenCanvas : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [SerializeField] private UIServiceHub app;

    /// <summary>
    /// Set by the pointer enter and exit callbacks.
    /// </summary>
    public bool ishovering;

    [Tooltip("Pixels between press and release above which a release is a drag (a pan), not a click.")]
    public float clickSlop = 10f;

    // A left click on the canvas itself, not on an object that took the click.
    public event Action OnPenCanvasLeftClickEvent;

    private void Awake()
    {
        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }

    private void OnDisable()
    {
        // Cleared on disable so a disabled canvas is never reported as hovered.
        ishovering = false;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        ishovering = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        ishovering = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
            return;

        // A press that travelled (a pan of the drawing) is not a click on empty canvas.
        if (eventData.dragging || (eventData.position - eventData.pressPosition).magnitude > clickSlop)
            return;

        // With clickSlop 10, a release 8 pixels from the press raises the event and one 12 pixels
        // away does not.
        OnPenCanvasLeftClickEvent?.Invoke();
    }

    public void SetHelpTexts()
    {
        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();

        var helpText = app != null ? app.helpText : null;
        // Without a hub or help text the method does nothing.
        if (helpText == null)
            return;

        helpText.AddHelpText(
            new KeyValuePair<Sprite, string>(helpText.LeftMouseButton, "[Hold] Pan"),
            new KeyValuePair<Sprite, string>(helpText.MiddleMouseButton, "[Scroll] Zoom"));
    }
}
