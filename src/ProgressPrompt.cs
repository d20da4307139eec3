/*
 * Shows a progress panel with a title, a status line and a progress bar, reachable from any code
 * through the static Instance. Show fills in the title, progress and status before activating the
 * panel; updates change only the bar and the status.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// One instance lives on an always-active object; the static Safe* calls do nothing when there is none.
public class ProgressPrompt : MonoBehaviour
{
    public static ProgressPrompt Instance { get; private set; }

    [SerializeField] private GameObject panel;
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text statusText;
    [SerializeField] private Slider progressBar;

    private void Awake()
    {
        // The latest Awake wins. OnDestroy clears Instance only while it still points here, so an
        // older instance going away does not clear a newer one.
        Instance = this;
        if (panel != null) panel.SetActive(false);
    }

    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    public static void SafeShow(string title, float progress, string status)
    {
        if (Instance != null) Instance.Show(title, progress, status);
    }

    public static void SafeUpdate(float progress01, string status)
    {
        if (Instance != null) Instance.SetProgress(progress01, status);
    }

    public static void SafeHide()
    {
        if (Instance != null) Instance.Hide();
    }

    public void Hide()
    {
        if (panel != null) panel.SetActive(false);
    }

    private void Show(string title, float progress, string status)
    {
        if (titleText != null) titleText.text = title;
        SetProgress(progress, status);
        if (panel != null) panel.SetActive(true);
    }

    private void SetProgress(float progress01, string status)
    {
        if (progressBar != null)
        {
            progressBar.minValue = 0f;
            progressBar.maxValue = 1f;
            // Clamped to 0 to 1, so 1.4 shows a full bar. It is set without notify, so slider
            // listeners do not fire.
            progressBar.SetValueWithoutNotify(Mathf.Clamp01(progress01));
        }
        if (statusText != null) statusText.text = status;
    }
}
