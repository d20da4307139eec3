using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BusyButton : MonoBehaviour
{
    [Header("Wiring")]
    public Button button;
    public TextMeshProUGUI label;
    public GameObject spinner;

    [Header("Also disable while busy (optional)")]
    public Selectable[] alsoDisable;

    [Range(0.2f, 2f)]
    public float spinnerPeriod = 0.8f;

    Coroutine spinCo;

    /// <summary>
    /// Busy hides the label, shows the spinner and blocks the button and any extra selectables; not
    /// busy restores them.
    /// </summary>
    public void SetBusy(bool busy)
    {
        if (button) button.interactable = !busy;
        if (label) label.gameObject.SetActive(!busy);
        if (spinner) spinner.SetActive(busy);

        if (alsoDisable != null)
        {
            foreach (var s in alsoDisable)
                if (s) s.interactable = !busy;
        }

        if (busy) StartSpin();
        else StopSpin();
    }

    void StartSpin()
    {
        // Coroutines cannot start on an object inactive in the hierarchy (itself or a parent
        // panel), so spinning then waits for OnEnable.
        if (!gameObject.activeInHierarchy) return;
        if (!spinner) return;
        // Stops any earlier spin so two coroutines never rotate the spinner together.
        StopSpin();
        spinCo = StartCoroutine(Spin(spinner.transform as RectTransform));
    }
    void StopSpin()
    {
        if (spinCo != null) { StopCoroutine(spinCo); spinCo = null; }
        if (spinner) spinner.transform.localRotation = Quaternion.identity;
    }

    IEnumerator Spin(RectTransform rt)
    {
        if (!rt) yield break;
        // Degrees per second from the period, e.g. 0.8 s gives 450; the 0.05 floor keeps the
        // divisor nonzero.
        float dps = 360f / Mathf.Max(0.05f, spinnerPeriod);
        while (true)
        {
            // unscaledDeltaTime so UI keeps spinning even if someone pauses the game
            rt.Rotate(0, 0, -dps * Time.unscaledDeltaTime, Space.World);
            yield return null;
        }
    }

    void OnEnable()
    {
        // A spinner shown by SetBusy while the panel was hidden starts turning once it is shown.
        if (spinner && spinner.activeSelf) StartSpin();
    }

    void OnDisable()
    {
        // Clean up in case the parent panel was toggled off mid-spin
        StopSpin();
        // Resets to the idle look so the button isn't left locked when re-enabled.
        if (spinner) spinner.SetActive(false);
        if (label) label.gameObject.SetActive(true);
        if (button) button.interactable = true;
        if (alsoDisable != null)
        {
            foreach (var s in alsoDisable)
                if (s) s.interactable = true;
        }
    }
}
