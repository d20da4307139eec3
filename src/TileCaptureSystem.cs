using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Renders the drawing at full export resolution in tiles and stitches them into one CPU-readable
/// texture.
/// </summary>
public class TileCaptureSystem : MonoBehaviour
{
    /// <summary>
    /// Coroutine: reports progress 0..1 through onProgress, then hands the finished texture and its
    /// width and height to onComplete (the caller destroys the texture). onComplete is not called
    /// on failure.
    /// </summary>
    public IEnumerator CaptureUltra(Action<float> onProgress, Action<Texture2D, int, int> onComplete)
    {
        throw new NotImplementedException("TileCaptureSystem.CaptureUltra is issue 13.");
    }
}
