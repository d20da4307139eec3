/*
 * Shows one measured dimension: two end markers, a line between them and an editable label giving
 * the length in metres. SetEnds places the markers in world space and draws the line in local
 * space. It also turns the markers and the label to the line's angle and rewrites the label.
 * SaveDimension turns the current state into JSON for saving and undo, and RecordEditAction
 * compares that JSON against prevData.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class DimensionScript : MonoBehaviour, IPointerClickHandler
{
    // Its Image is the label's highlight background.
    public GameObject Text;
    // The "before" snapshot (SaveDimension) for the next RecordEditAction.
    public string prevData;

    [Header("Parts")]
    public RectTransform StartPoint;
    public RectTransform EndPoint;
    // In the group's local space.
    public LineRenderer Line;
    public float labelOffset = 8f;

    private UIServiceHub app;

    private void Awake()
    {
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }

    public void SetEnds(Vector3 start, Vector3 end)
    {
        StartPoint.position = start;
        EndPoint.position = end;
        // The line renderer works in local space, so the world ends are read back as the markers'
        // local positions.
        Vector3 a = StartPoint.localPosition, b = EndPoint.localPosition;
        Line.useWorldSpace = false;
        Line.positionCount = 2;
        Line.SetPositions(new[] { a, b });

        // Equal ends give angle 0 instead of the Atan2 of a zero vector.
        float angle = b == a ? 0f : Mathf.Atan2(b.y - a.y, b.x - a.x) * Mathf.Rad2Deg;
        StartPoint.localRotation = EndPoint.localRotation = Quaternion.Euler(0f, 0f, angle);
        // The label is turned by half a turn when the line points left, so it never reads upside down.
        float labelAngle = angle > 90f || angle <= -90f ? angle + 180f : angle;
        Text.transform.localRotation = Quaternion.Euler(0f, 0f, labelAngle);
        // The label sits at the midpoint, pushed labelOffset along its own rotated up direction,
        // so it stays above the text as read.
        Text.transform.localPosition = (a + b) * 0.5f + Quaternion.Euler(0f, 0f, labelAngle) * Vector3.up * labelOffset;

        // Measured between the world ends, not the local ones.
        Text.GetComponent<TMP_InputField>().text = FormatMetres(Vector3.Distance(start, end));
        Text.GetComponent<TextInputScript>().UpdateSize();
    }

    public string FormatMetres(float distance)
    {
        // The world distance is divided by the grid square size and shown with two decimals in
        // invariant culture: 250 with a square size of 50 reads 5.00m.
        return (distance / app.gridManager.SquareSize).ToString("F2", CultureInfo.InvariantCulture) + "m";
    }

    public void SetPointsVisible(bool visible)
    {
        StartPoint.gameObject.SetActive(visible);
        EndPoint.gameObject.SetActive(visible);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        GameObject end = eventData.pointerPressRaycast.gameObject;
        // Only clicks on this dimension's own end markers count, and only while the dimension tool
        // is on; the clicked marker's position then becomes an end of a new dimension.
        if (!app.dimTool.isDimensionTool || (end != StartPoint.gameObject && end != EndPoint.gameObject)) return;
        app.dimTool.AddDimension(end, end.tag);
    }

    public string SaveDimension()
    {
        TMP_InputField input = Text.GetComponent<TMP_InputField>();
        var data = new DimensionData
        {
            start = transform.localPosition + StartPoint.localPosition,
            end = transform.localPosition + EndPoint.localPosition,
            text = input.text,
            labelPosition = Text.transform.localPosition,
            fontSize = input.textComponent.fontSize,
            fontStyle = input.textComponent.fontStyle,
            textColour = input.textComponent.color,
            highlightColour = Text.GetComponent<UnityEngine.UI.Image>().color
        };
        return JsonUtility.ToJson(data);
    }

    // The ends are in the dimension parent's space.
    [Serializable]
    public class DimensionData
    {
        public Vector3 start;
        public Vector3 end;
        public string text;
        public Vector3 labelPosition;
        public float fontSize;
        public FontStyles fontStyle;
        public Color textColour;
        public Color highlightColour;
    }

    // Nothing without a snapshot or a change; the snapshot then moves on to the current data.
    public void RecordEditAction(string label)
    {
        // An empty or null label falls back to the default.
        prevData = ActionManager.RecordEdit(prevData, SaveDimension(),
            string.IsNullOrEmpty(label) ? "[Dimension] Edit" : label, gameObject.tag);
    }
}
