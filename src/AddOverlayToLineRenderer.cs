using System;
using UnityEngine;

/// <summary>
/// The clickable overlays of one pipe. It sits on a child of the line prefab; its direct children
/// are the OverlayLine objects laid along the pipe's segments, each bound to its reference label.
/// </summary>
public class AddOverlayToLineRenderer : MonoBehaviour
{
    /// <summary>Rebuilds or repositions the overlays to the pipe's current shape and width.</summary>
    public void UpdateLineOverlays()
    {
        throw new NotImplementedException("AddOverlayToLineRenderer.UpdateLineOverlays: pipe overlays (issue 6).");
    }

    /// <summary>Shows or hides every overlay of the pipe.</summary>
    public void SetOverlaysActive(bool active)
    {
        foreach (Transform child in transform)
        {
            if (child != null && child.GetComponent<OverlayLine>() != null)
                child.gameObject.SetActive(active);
        }
    }
}
