/*
 * Ties a text label to the nearest drawn line, keeps a connector between the label's anchor and
 * its text box, sizes the text box to fit its TMP input field, and records moves, text edits and
 * deletions as undoable actions. Drag and Drop bracket a move. Drag saves the position and a JSON
 * snapshot in prevLabelData and registers the label with the pan script and the line properties
 * manager. Drop clears that registration and records a move if the position changed. OnInputSelect
 * takes the snapshot for a text edit and OnInputEndEdit records it, so an action only appears when
 * a snapshot came first. The UIServiceHub found in Start is the shared link to the cursor, pan
 * script, line manager, save manager, text editor and action manager.
 */
using System;
using Nobi.UiRoundedCorners;
using SaveBuildManagerNamespace;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DefectScript : MonoBehaviour
{
    /// <summary>
    /// Unique key of this label; Start fills it from GenerateRandomCode only when it is still the
    /// empty string.
    /// </summary>
    [Header("Identity")] public string code;
    public LineRenderer LR;
    /// <summary>
    /// Controller of the line the label belongs to. It is assigned by SetDrainLC, by
    /// FindNearestLine as a side effect, and by SnapDefectBackToLine; once set, Drag and
    /// saveLinecode reuse it without searching again.
    /// </summary>
    private lineController DrainLC;
    public GameObject TextBoxFill;
    public GameObject Textbox;
    public TMP_InputField InputField;

    [Header("")] public MoveObject moveObjectScript;
    /// <summary>
    /// JSON from SaveLabelData taken before a move or edit; RecordLabelEditAction diffs the current
    /// JSON against it and then moves it forward.
    /// </summary>
    [SerializeField] public string prevLabelData;

    private Vector3 PreviousPosition;
    /// <summary>
    /// Last committed text, updated in OnInputEndEdit and restored by the Delete key before the
    /// label is serialized.
    /// </summary>
    private string previousText;

    private UIServiceHub app;

    public bool isselected;
    private bool ismoving;

    private GlobalTextSettings globalTextSettings;

    /// <summary>
    /// Subscribing to onValueChanged means every keystroke resizes the box, and prefilled text is
    /// sized once here because setting text before the listener existed raised no callback.
    /// </summary>
    public void Start()
    {
        app = FindFirstObjectByType<UIServiceHub>();

        // Auto-resize when typing
        InputField.onValueChanged.AddListener(_ =>
        {
            UpdateSize();
        });

        if (code == string.Empty)
        {
            code = GenerateRandomCode(gameObject.tag);
        }

        PreviousPosition = transform.localPosition;

        if (InputField.text != string.Empty)
        {
            UpdateSize();
        }

        previousText = InputField.text;
    }

    public void DefectSelect()
    {
        isselected = true;
        // Claiming InteractingObj lets the pan script see that a label, not the canvas, is being
        // handled.
        app.panScript.InteractingObj = gameObject;
    }

    public void DefectDeselect()
    {
        isselected = false;

        // Only clears InteractingObj if it still points here, so another object's claim made in
        // the meantime is kept.
        if (app.panScript.InteractingObj == gameObject)
        {
            app.panScript.InteractingObj = null;
        }
    }

    // Bind to MoveObject Select
    public void Drag()
    {
        PreviousPosition = transform.localPosition;

        // Snapshot taken before the move so Drop can record old and new data as one Edit action.
        prevLabelData = SaveLabelData();

        ismoving = true;

        if (app.panScript != null)
            app.panScript.InteractingObj = gameObject;

        if (app.linePropertiesManager == null)
            app.linePropertiesManager = FindFirstObjectByType<LinePropertiesManager>();

        if (app.linePropertiesManager == null)
            return;

        lineController lc = null;

        // The nearest-line search only runs for a label with no line yet, so dragging a label
        // never moves it onto a different line here.
        if (DrainLC == null)
        {
            LineRenderer nearestLine = FindNearestLine();
            if (nearestLine != null)
                lc = nearestLine.GetComponent<lineController>();
        }
        else
        {
            lc = DrainLC;
        }

        if (lc != null)
        {
            DrainLC = lc;
            app.linePropertiesManager.CurrentDefect = gameObject;
            // lc is already a lineController, so this hands over the same controller found above.
            app.linePropertiesManager.currentLC = lc.GetComponent<lineController>();
            app.linePropertiesManager.defectactive = true;

        }

        if (app.saveManager != null)
            app.saveManager.hasUnsavedChanges = true;
    }

    /// <summary>
    /// Unity's Vector3 inequality uses a small tolerance, so a click without real movement records
    /// no move action.
    /// </summary>
    public void Drop()
    {
        ismoving = false;
        app.cursor.Default();

        app.linePropertiesManager.CurrentDefect = null;
        app.linePropertiesManager.defectactive = false;

        // A selected label keeps its claim on InteractingObj after the drop; an unselected one
        // gives it up.
        if (!isselected && app.panScript.InteractingObj == gameObject)
            app.panScript.InteractingObj = null;

        if (PreviousPosition != transform.localPosition)
        {
            RecordLabelEditAction("[Label] Move");
        }

    }

    //Actions for InputField callbacks
    public void OnInputEndEdit()
    {
        UpdateSize();

        if (!string.IsNullOrEmpty(InputField.text))     // add action only if there is actual text content
        {
            RecordLabelEditAction("[Label] Edit Text");
        }

        // Updated even for empty text, so a later Delete restores the cleared state.
        previousText = InputField.text;
    }
    public void OnInputSelect()
    {
        // Snapshot before editing starts; if SaveLabelData returns null here, the edit that
        // follows records nothing.
        prevLabelData = SaveLabelData();

        SendToEditor();
    }

    //Auto resizing algorithm
    public void UpdateSize()
    {
        if (InputField == null || InputField.textComponent == null)
            return;

        TMP_Text tmpText = InputField.textComponent;
        TextMeshProUGUI placeholderText = InputField.placeholder as TextMeshProUGUI;

        string inputText = InputField.text;
        string testString = inputText;

        float fontSize = tmpText.fontSize;

        // Padding proportional to font size
        float rightPadding = fontSize * 0.4f;
        float leftPadding = fontSize * 0.2f;
        float topPadding = fontSize * 0.08f;
        float bottomPadding = fontSize * 0.08f;

        // Forces pending layout so the preferred sizes below come from the current font and text.
        Canvas.ForceUpdateCanvases();

        float preferredWidth;
        float preferredHeight;

        // Handle empty text with placeholder
        if (string.IsNullOrEmpty(inputText) && placeholderText != null)
        {
            string placeholderString = placeholderText.text;
            if (string.IsNullOrEmpty(placeholderString))
                placeholderString = " ";

            Vector2 placeholderSize =
                placeholderText.GetPreferredValues(placeholderString);

            preferredWidth = placeholderSize.x;
            preferredHeight = placeholderSize.y;
        }
        else
        {
            // Preserve trailing whitespace correctly
            if (char.IsWhiteSpace(inputText[inputText.Length - 1]))
            {
                // A trailing visible character keeps the whitespace in the measurement
                testString += "I";
            }

            // GetPreferredValues measures unwrapped text, so the box grows to the text rather than
            // wrapping it.
            Vector2 preferredValues = tmpText.GetPreferredValues(testString);

            //The magic behind auto resizing feature
            preferredWidth = preferredValues.x;
            preferredHeight = preferredValues.y;
        }

        // Example with fontSize 20: padding is 8 right, 4 left, 1.6 top and bottom; preferred
        // 100×24 gives a box of 112×27.2.
        float finalWidth = preferredWidth + rightPadding + leftPadding;
        float finalHeight = preferredHeight + topPadding + bottomPadding;

        Textbox
            .GetComponent<RectTransform>()
            .sizeDelta = new Vector2(finalWidth, finalHeight);

        // The x and z margins together equal the 0.6×fontSize added to the width, so the measured
        // text fits inside the padded box.
        tmpText.margin = new Vector4(
            rightPadding,
            topPadding,
            leftPadding,
            bottomPadding
        );
        RectTransform tmpRect = tmpText.GetComponent<RectTransform>();
        // Zero offsets make the text rect equal its anchor area, so it fills the resized box.
        tmpRect.offsetMin = Vector2.zero;
        tmpRect.offsetMax = Vector2.zero;

        // Snap textViewport children
        foreach (Transform child in InputField.textViewport.transform)
        {
            // Children without a RectTransform are skipped; the rest get the same zero offsets as
            // the text component.
            RectTransform childRect = child.GetComponent<RectTransform>();
            if (childRect != null)
            {
                childRect.offsetMin = Vector2.zero;
                childRect.offsetMax = Vector2.zero;
            }
        }
    }

    //Helper function for linecontroller to set new defect automatically.
    public void SetDrainLC(lineController lc)
    {
        // A null argument leaves the current line link unchanged.
        if (lc != null)
            DrainLC = lc;
    }


    //Auto placeholder resizing
    public void scheduleUpdateSize()
    {
        // Deferred so the size is measured after this frame's layout, not before.
        StartCoroutine(updateSizeNextFrame());
    }

    //When user is hovering on top of textbox while the app is being resized (changing fullscreen size) the placeholder varying width and height become a problem
    //This is a workaround to solve scaling without adding canvascontrol/monobehaviour which would result in a more complex implementation
    private System.Collections.IEnumerator updateSizeNextFrame()
    {
        yield return new WaitForEndOfFrame(); // wait until layout is applied
        UpdateSize();
    }

    public void setPlaceHolderSizeToGlobal(float globalTextSize)
    {
        TextMeshProUGUI tmp = InputField.placeholder as TextMeshProUGUI;
        if (tmp != null)
        {
            // Auto sizing is turned off so the fixed global size is not replaced by TMP's own
            // fitting.
            tmp.enableAutoSizing = false;
            tmp.fontSize = globalTextSize;
        }
        // Text and placeholder share one size, so an empty box measured from the placeholder
        // matches the typed text.
        InputField.textComponent.fontSize = globalTextSize;
        scheduleUpdateSize(); // resize box after placeholder changes

    }
    public void SendToEditor()
    {
        // While the label is being dragged the editor is not opened.
        if (moveObjectScript != null && moveObjectScript.isDragging)
        {
            return;
        }

        if (app.textEditor != null)
        {
            RectTransform TextboxRect = Textbox.gameObject.GetComponent<RectTransform>();
            app.textEditor.SendInputField(Textbox.gameObject.GetComponent<TMP_InputField>(), TextboxRect);
        }
    }

    private void LateUpdate()
    {

        //Constant Update to line
        if (LR != null)
        {
            // Runs in LateUpdate so the connector uses positions changed during this frame's
            // Update calls; point 0 is the anchor and point 1 is the text box.
            LR.SetPosition(0, gameObject.transform.position);
            LR.SetPosition(1, Textbox.gameObject.transform.position);
        }
        // Delete with key select DEL KEY
        if (isselected && Input.GetKeyDown(KeyCode.Delete))
        {
            // Restores the last committed text before serializing, so the Delete action stores
            // that text rather than an unfinished edit.
            InputField.text = previousText;
            app.saveManager.hasUnsavedChanges = true;
            app.actionManager.AddAction("Deleted Line Label", ActionManager.ActionType.Delete, SaveBuildManager.Instance.SaveDefectToJson(this), "LineLabel");
            // Deselecting before Destroy clears the pan script's reference to this object.
            DefectDeselect();
            Destroy(gameObject);
        }

        // Clears the line manager's defect on mouse release even if Drop was not called.
        if (ismoving && Input.GetMouseButtonUp(0))
        {
            app.linePropertiesManager.CurrentDefect = null;
            app.linePropertiesManager.defectactive = false;
        }
    }
    private void Update()
    {
        // These keys get an extra resize while focused, on top of the onValueChanged resize.
        if (InputField.isFocused)
        {
            if (Input.GetKeyDown(KeyCode.Return) ||
                Input.GetKeyDown(KeyCode.Space) ||
                Input.GetKeyDown(KeyCode.Backspace))
            {
                UpdateSize();
            }
        }

    }

    //function for color exports 
    public string GetBoxColourAsHex()
    {
        // ToHtmlStringRGB drops alpha and gives six hex digits, so pure red becomes "#FF0000".
        string hexRGB = ColorUtility.ToHtmlStringRGB(
            TextBoxFill.GetComponent<Image>().color
            );

        return "#" + hexRGB;
    }

    public string GetTextColorAsHex()
    {
        string textRGB = ColorUtility.ToHtmlStringRGB(
            Textbox.GetComponent<TMP_InputField>().textComponent.color
        );

        return "#" + textRGB;
    }

    private LineRenderer FindNearestLine()
    {
        if (app.saveManager == null || app.saveManager.LineParent == null)
        {
            Debug.LogWarning("[FindNearestLine] app.saveManager or LineParent is null");
            return null;
        }

        // Use this label's position in world space
        Vector3 labelPos = transform.position;

        LineRenderer closestLine = null;
        float closestDistance = float.MaxValue;
        int containersScanned = 0, linesScanned = 0;

        // Only direct children of LineParent are containers; their line controllers are collected
        // from any depth, inactive ones included.
        foreach (Transform lineContainer in app.saveManager.LineParent.transform)
        {
            containersScanned++;

            // Equals(null) also catches Unity objects that were destroyed but whose references
            // remain.
            if (lineContainer == null || lineContainer.Equals(null))
                continue;

            lineController[] lineControllers = lineContainer.GetComponentsInChildren<lineController>(true);
            if (lineControllers.Length == 0) continue;

            foreach (lineController lc in lineControllers)
            {
                if (lc == null) continue;

                var activeLines = lc.GetAllActiveLines();
                if (activeLines == null)
                    continue;

                foreach (LineRenderer lr in activeLines)
                {
                    if (lr == null || lr.positionCount < 2) continue;

                    linesScanned++;

                    // Squared distances keep the same order as real distances and avoid a square
                    // root per segment.
                    float dist = DistanceToLineSqr(lr, labelPos);
                    if (dist < closestDistance)
                    {
                        closestDistance = dist;
                        closestLine = lr;
                        // Side effect: the owner of the best line so far becomes DrainLC, so Drag
                        // and saveLinecode pick up the line link through this search.
                        DrainLC = lc;
                    }
                }
            }
        }

        Debug.Log($"[FindNearestLine] Containers scanned: {containersScanned}, Lines scanned: {linesScanned}, Result: {(closestLine != null ? closestLine.name : "NONE")}");
        return closestLine;
    }

    // Distance from point to line
    private static float DistanceToLineSqr(LineRenderer lr, Vector3 point)
    {
        // Minimum over consecutive point pairs; a line with fewer than two points runs no loop and
        // returns float.MaxValue, and callers skip such lines.
        float minDist = float.MaxValue;
        for (int j = 0; j < lr.positionCount - 1; j++)
        {
            Vector3 p1 = lr.GetPosition(j);
            Vector3 p2 = lr.GetPosition(j + 1);
            Vector3 closest = ClosestPointOnSegment(p1, p2, point);
            float dist = (point - closest).sqrMagnitude;
            if (dist < minDist) minDist = dist;
        }
        return minDist;
    }

    // Closest point on segment AB to point P
    private static Vector3 ClosestPointOnSegment(Vector3 a, Vector3 b, Vector3 point)
    {
        Vector3 ab = b - a;
        float lengthSqr = ab.sqrMagnitude;
        // A segment of almost zero length would divide by near zero below, so its start point is
        // used instead.
        if (lengthSqr <= 1e-06f)
            return a;
        // t is the projection as a fraction of AB. For a=(0,0,0), b=(10,0,0), point=(4,3,0):
        // t=40/100=0.4, giving (4,0,0); point (15,2,0) gives t=1.5, clamped to 1, which is b.
        float t = Vector3.Dot(point - a, ab) / lengthSqr;
        t = Mathf.Clamp01(t); // keep within segment
        return a + ab * t;
    }

    /// <summary>
    /// Moves the label onto the closest point of a line. By default it searches only DrainLC's
    /// active lines; with forceFindNearest, or when those give no line, it searches every line.
    /// </summary>
    public void SnapDefectBackToLine(bool forceFindNearest = false)
    {
        if (app == null)
        {
            app = UnityEngine.Object.FindFirstObjectByType<UIServiceHub>();
        }

        if (app == null)
        {
            Debug.LogWarning("[DefectScript] app is null in SnapDefectBackToLine, skipping.");
            return;
        }
        LineRenderer targetLine = null;

        //Only use DrainLC if forceFindNearest is false
        if (!forceFindNearest && DrainLC != null)
        {
            float minDistSqr = float.MaxValue;
            LineRenderer bestLine = null;
            foreach (LineRenderer lr in DrainLC.GetAllActiveLines())
            {
                if (lr == null || lr.positionCount < 2) continue;
                float distSqr = DistanceToLineSqr(lr, transform.position);
                if (distSqr < minDistSqr)
                {
                    minDistSqr = distSqr;
                    bestLine = lr;
                }
            }
            targetLine = bestLine;
        }

        //Find the nearest line if we don't have DrainLC, or we are forcing it (e.g., after copy-move)
        if (forceFindNearest || targetLine == null)
        {
            // FindNearestLine also rewrites DrainLC before it is reassigned below.
            targetLine = FindNearestLine();
        }

        if (targetLine == null || targetLine.positionCount < 2)
            return;

        Vector3 defectPos = transform.position;
        Vector3 snappedPos = Vector3.zero;
        float minDistSqrTotal = float.MaxValue;

        // Same segment scan as DistanceToLineSqr, but it keeps the closest point instead of only
        // its distance.
        for (int i = 0; i < targetLine.positionCount - 1; i++)
        {
            Vector3 p1 = targetLine.GetPosition(i);
            Vector3 p2 = targetLine.GetPosition(i + 1);

            Vector3 closest = ClosestPointOnSegment(p1, p2, defectPos);

            float distSqr = (defectPos - closest).sqrMagnitude;

            if (distSqr < minDistSqrTotal)
            {
                minDistSqrTotal = distSqr;
                snappedPos = closest;
            }
        }


        //Apply snapped position
        transform.position = new Vector3(snappedPos.x, snappedPos.y, transform.position.z);

        //Update DrainLC and LR
        DrainLC = targetLine.GetComponent<lineController>();
        // Unlike Drag, this sets no defectactive flag and only repoints the manager to this label
        // and line.
        if (app.linePropertiesManager != null)
        {
            app.linePropertiesManager.CurrentDefect = gameObject;
            app.linePropertiesManager.currentLC = targetLine.GetComponent<lineController>();
        }
        //Update LineRenderer if exists
        if (LR != null)
        {
            LR.SetPosition(0, transform.position);
            LR.SetPosition(1, Textbox.transform.position);
        }

        // Any snap, even one that leaves the label in place, marks the project as changed.
        if (app.saveManager != null)
            app.saveManager.hasUnsavedChanges = true;
    }


    /// <summary>
    /// When DrainLC is null this looks up and assigns the controller of the nearest line (the owner
    /// of a parallel line too) and returns its code; with no line near it returns an empty string.
    /// </summary>
    public string saveLinecode()
    {
        string result = string.Empty;

        if (DrainLC == null)
        {

            LineRenderer nearestLine = FindNearestLine();
            if (nearestLine != null)
            {
                DrainLC = nearestLine.GetComponentInParent<lineController>();
                if (DrainLC != null) result = DrainLC.code;
            }
        }
        else
        {
            if (DrainLC != null)
            {

                // With DrainLC already set no search runs, so the stored code stays that line's
                // even if the label was moved away.
                result = DrainLC.GetComponent<lineController>()?.code;

            }
        }

        return result;
    }
    /// <summary>
    /// Shared static generator: a new time-seeded Random per call would give identical codes to
    /// labels started in the same frame.
    /// </summary>
    private static readonly System.Random codeRandom = new System.Random();
    public string GenerateRandomCode(string prefix, int length = 15)
    {
        const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        var stringBuilder = new System.Text.StringBuilder(length);

        // One generator for every label: a new time-seeded Random per call would give identical
        // codes to labels started in the same frame.
        System.Random random = codeRandom;

        for (int i = 0; i < length; i++)
        {
            // Each of the 15 default characters comes from 62 symbols, so a tag "X" yields "X-"
            // plus 15 characters, 17 in all.
            stringBuilder.Append(chars[random.Next(chars.Length)]);
        }

        return $"{prefix}-{stringBuilder}";
    }


    /// <summary>
    /// Records nothing without a save manager, without a prior snapshot, or when the JSON is
    /// unchanged; a custom label such as "[Label] Move" replaces the default "[tag] Edit".
    /// </summary>
    public void RecordLabelEditAction(string _customLabel = null)
    {
        if (app.saveManager != null)
        {
            string currentLabelData = SaveLabelData();

            string tag = gameObject.tag;
            string actionLabel = "[" + tag + "] Edit";

            if (!string.IsNullOrEmpty(_customLabel))
            {
                actionLabel = _customLabel;
            }

            if (string.IsNullOrEmpty(prevLabelData)) // Prevents defect to create action upon its creation. Because prevLabelData is null at that moment. Human will have to actually edit field to trigger action creation.
            {
                Debug.Log("[Action Manager] Skipped Creating Action - No prev Data!");
                return;
            }


            if (currentLabelData != prevLabelData)
            {
                if (ActionManager.Instance != null)
                {
                    var payload = new ActionManager.EditPayload
                    {
                        oldData = prevLabelData,
                        newData = currentLabelData
                    };
                    // The payload holds both JSON strings so the action manager can restore either
                    // state.
                    ActionManager.Instance.AddAction(actionLabel, ActionManager.ActionType.Edit, JsonUtility.ToJson(payload), tag);
                }

                // Moved forward even when ActionManager.Instance is missing, so the next edit
                // diffs against this state.
                prevLabelData = currentLabelData;
            }

        }
    }

    /// <summary>
    /// Finds the service hub and save manager on first use, since it can run before Start, then
    /// delegates serialization to SaveBuildManager.
    /// </summary>
    public string SaveLabelData()
    {
        if (app == null)
        {
            app = UnityEngine.Object.FindFirstObjectByType<UIServiceHub>();
        }

        if (app.saveManager == null)
        {
            app.saveManager = UnityEngine.Object.FindFirstObjectByType<SaveManager>();
        }

        if (app.saveManager != null)
        {

            return SaveBuildManager.Instance.SaveDefectToJson(this);

        }

        // Null when no SaveManager exists; RecordLabelEditAction treats a null snapshot as nothing
        // to record.
        return null;
    }



}
