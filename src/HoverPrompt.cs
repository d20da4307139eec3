/*
 * Shows promptObject once the pointer has rested on this UI element for hoverThreshold seconds,
 * and hides it again on pointer exit or click. When useText is set, the same events also swap
 * promptText between hoverText and defaultText.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class HoverPrompt : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [Header("Prompt Settings")]
    public GameObject promptObject;

    [Header("Text Settings")]
    public bool useText = false;
    public TMP_Text promptText;

    [TextArea]
    public string hoverText;

    [TextArea]
    public string defaultText;

    private bool isHovering = false;
    private float hoverTimer = 0f;
    /// <summary>
    /// Seconds of continuous hover needed before the prompt shows.
    /// </summary>
    public float hoverThreshold = 1.5f;

    private void Update()
    {
        if (isHovering)
        {
            hoverTimer += Time.deltaTime;
            // Once the threshold is reached, ShowPrompt is called again every frame until exit or
            // click.
            if (hoverTimer >= hoverThreshold)
            {
                ShowPrompt();
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isHovering = true;
        hoverTimer = 0f;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isHovering = false;
        hoverTimer = 0f;
        HidePrompt();
    }

    /// <summary>
    /// A click stops the hover timing, so the prompt stays hidden until the pointer leaves and
    /// enters again.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        isHovering = false;
        hoverTimer = 0f;
        HidePrompt();
    }

    private void ShowPrompt()
    {
        if (promptObject != null)
        {
            promptObject.SetActive(true);
        }
        // An empty hoverText leaves the current text unchanged.
        if (useText && promptText != null && !string.IsNullOrEmpty(hoverText))
        {
            promptText.text = hoverText;
        }
    }

    private void HidePrompt()
    {
        if (promptObject != null)
        {
            promptObject.SetActive(false);
        }
        // An empty defaultText leaves the hover text in place.
        if (useText && promptText != null && !string.IsNullOrEmpty(defaultText))
        {
            promptText.text = defaultText;
        }
    }
}
