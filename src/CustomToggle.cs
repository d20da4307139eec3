/*
 * A Toggle with a child arrow that points up (90°) when on and down (-90°) when off. The arrow
 * turns through both the hiding isOn setter and the onValueChanged listener. DeselectToggle
 * switches the toggle off unless the pointer is over its child dropdown.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomToggle : Toggle
{
    private GameObject arrow = null;
    private GameObject dropDown = null;

    /// <summary>
    /// This hides the base isOn and does not override it, so a Toggle-typed reference skips this
    /// setter and relies on the listener. This setter also re-rotates when the value is unchanged.
    /// </summary>
    public new bool isOn
    {
        get => base.isOn;
        set {
            base.isOn = value;
            UpdateArrowRotation();
        }
    }

    /// <summary>
    /// Turns the arrow to a given state without changing isOn, for example to preview a state.
    /// </summary>
    public void UpdateArrowRotation(bool on){
        if (arrow != null)
        {
            arrow.transform.rotation = Quaternion.Euler(0f, 0f, on ? 90 : -90);
        }
    }

    public void UpdateArrowRotation()
    {
        if (arrow != null)
        {
            arrow.transform.rotation = Quaternion.Euler(0f, 0f, isOn ? 90 : -90);
        }
    }

     public void DeselectToggle()
    {
        if (dropDown != null &&
            RectTransformUtility.RectangleContainsScreenPoint(
                dropDown.GetComponent<RectTransform>(), Input.mousePosition, null))
        {
            return; // Clicked inside dropdown, so do nothing
        }
        isOn = false; // Otherwise deselect
    }

   protected override void Start()
    {
        base.Start();

        // Only direct children named exactly "Arrow" and "DropDown" are found; until then both
        // stay null and rotation calls do nothing.
        arrow = transform.Find("Arrow")?.gameObject;
        dropDown = transform.Find("DropDown")?.gameObject;

        if (arrow != null)
            UpdateArrowRotation();

        onValueChanged.AddListener(OnToggleChanged);
    }

    private void OnToggleChanged(bool isOn)
    {
        UpdateArrowRotation();
    }

    protected override void OnDestroy()
    {
        onValueChanged.RemoveListener(OnToggleChanged);
        base.OnDestroy();
    }
}
