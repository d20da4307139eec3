/*
 * Exercises the curve builder, the clickable shape outline, the clamped drag, the stepped slider
 * and the file-dialog sample buttons through the scene helpers. Each fact builds a minimal world
 * and its own objects, drives them with simulated clicks, moves or calls, and then checks the
 * values that result. The builder helpers create their object inactive, configure it, activate it
 * and run one frame, so that start-up code sees the finished settings.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LeafScriptTests
{
    /// <summary>
    /// Makes one GameObject per position, named P0, P1 and so on in order, because
    /// ProcessCurveLogic takes GameObjects rather than vectors.
    /// </summary>
    static List<GameObject> Points(params Vector3[] at) =>
        at.Select((p, i) => { var go = new GameObject("P" + i); go.transform.position = p; return go; }).ToList();

    [Fact]
    public void LineCurveManager_CornersGetThirdPointsAndACurvePointBendsTheLine()
    {
        TestWorld.Minimal();
        var pts = Points(new Vector3(0, 0, 5), new Vector3(30, 0, 5), new Vector3(60, 30, 5));

        // With no curve points, each segment gets its two third points between the corners: 0, 10,
        // 20, 30 along the first leg and then (40,10), (50,20), (60,30), seven in all, with every
        // z flattened from 5 to 0.
        var straight = LineCurveManager.ProcessCurveLogic(pts, false, false, 10, p => false);
        Assert.Equal(7, straight.Count);
        Assert.Equal(new Vector3(10, 0, 0), straight[1]);
        Assert.All(straight, p => Assert.Equal(0f, p.z));

        // Only pts[1] passes the predicate, so only that corner is bent; the end points stay
        // fixed.
        var curved = LineCurveManager.ProcessCurveLogic(pts, false, false, 10, p => p == pts[1]);
        Assert.Equal(new Vector3(0, 0, 0), curved.First());
        Assert.Equal(new Vector3(60, 30, 0), curved.Last());
        // The middle of a three-point Bezier lies a quarter of the way between the chord and the control point.
        Vector3 mid = LineCurveManager.GenerateSmoothBezierCurve(new List<Vector3> { Vector3.zero, new Vector3(30, 0, 0), new Vector3(60, 30, 0) }, 3)[1];
        // At t = 0.5 the weights are 0.25, 0.5 and 0.25, giving 0.25·(0,0) + 0.5·(30,0) +
        // 0.25·(60,30) = (30, 7.5).
        Assert.Equal(new Vector3(30, 7.5f, 0), mid);
        Assert.DoesNotContain(new Vector3(30, 0, 0), curved);
    }

    [Fact]
    public void LineCurveManager_LoopedLinesCloseBackToTheStart()
    {
        TestWorld.Minimal();
        var pts = Points(new Vector3(0, 0, 0), new Vector3(30, 0, 0), new Vector3(30, 30, 0));

        // With loop set, a closing segment runs from (30,30) back to (0,0), and its third points
        // are added like any other leg's.
        var corners = LineCurveManager.ProcessCurveLogic(pts, true, false, 10, p => false);
        Assert.Equal(new Vector3(0, 0, 0), corners.Last());
        Assert.Contains(new Vector3(20, 20, 0), corners); // a third of the way back from the last corner

        // A looped spline needs at least three points, so two give an empty list rather than an
        // error.
        Assert.Empty(LineCurveManager.ProcessCurveLogic(pts.Take(2).ToList(), true, true, 10, p => false));
        var spline = LineCurveManager.ProcessCurveLogic(pts, true, true, 10, p => false);
        // Three looped segments at 10 samples each, less the shared joins, give the lower bound
        // 27; the ends must meet within 5 units.
        Assert.True(spline.Count >= 3 * 10 - 3);
        Assert.True(Vector3.Distance(spline.First(), spline.Last()) < 5f);
    }

    static ShapeOutline Outline(Canvas canvas, ShapeOutline.Shape shape, bool insideFill, List<string> clicks)
    {
        // The object stays inactive until its shape, stroke and click rule are set, and it records
        // a click as the shape's name in the shared list.
        var go = Kit.Obj("Outline", canvas.transform);
        go.SetActive(false);
        Kit.Place(go, 0.5f, 0.5f, 0, 0, 100, 100);
        var outline = go.AddComponent<ShapeOutline>();
        outline.OutlineShape = shape;
        outline.OutlineThickness = 10;
        outline.ClickInsideFill = insideFill;
        outline.OnClick.AddListener(() => clicks.Add(shape.ToString()));
        go.SetActive(true);
        Engine.RunFrame();
        return outline;
    }

    [Fact]
    public void ShapeOutline_ClicksCountOnTheStrokeOnlyUnlessTheFillIsClickable()
    {
        var canvas = TestWorld.Minimal();
        var clicks = new List<string>();
        var ring = Outline(canvas, ShapeOutline.Shape.Circle_Open, false, clicks);

        // The outline is 100 wide and centred at 960, 540, so its ring spans radius 45 to 55; the
        // centre is in the hole, and +46 is on the stroke.
        Device.Click(960, 540);          // the hole
        Assert.Empty(clicks);
        Device.Click(960 + 46, 540);     // on the ring
        Assert.Single(clicks);
        Device.Click(960 + 40, 540 + 40); // inside the square but outside the circle
        Assert.Single(clicks);

        // A hidden outline takes no clicks even on its stroke.
        ring.OutlineVisible = false;
        Device.Click(960 + 46, 540);
        Assert.Single(clicks);

        Object.DestroyImmediate(ring.gameObject);
        // With ClickInsideFill, both a corner point and the centre of the open square count, which
        // brings the total to three.
        Outline(canvas, ShapeOutline.Shape.Square_Open, true, clicks);
        Device.Click(960 + 40, 540 + 40);
        Device.Click(960, 540);
        Assert.Equal(3, clicks.Count);
    }

    [Fact]
    public void ShapeOutline_AFilledCircleTakesClicksOnItsDiscAndEdgesLieOnTheEllipse()
    {
        var canvas = TestWorld.Minimal();
        var clicks = new List<string>();
        var disc = Outline(canvas, ShapeOutline.Shape.Circle_Closed, false, clicks);
        // A closed circle takes clicks anywhere on its disc; the point (46,46) is about 65 from
        // the centre, beyond the radius of 55.
        Device.Click(960, 540);           // the middle of the drawn disc
        Assert.Single(clicks);
        Device.Click(960 + 46, 540 + 46); // inside the square but outside the circle
        Assert.Single(clicks);

        // Outer radius 55 (100 wide, stroke 10 centred): the diagonal edge is 55 from the centre.
        Assert.True(disc.TryGetEdgePoint(new Vector3(1, 1, 0), out Vector3 edge, out Vector3 normal));
        // The edge point is converted back to local space, so the check holds whatever the
        // outline's transform is.
        Assert.Equal(55f, ((Vector2)disc.transform.InverseTransformPoint(edge)).magnitude, 2);
        TestWorld.Near(new Vector3(1, 1, 0).normalized, normal);
    }

    [Fact]
    public void DragScriptWorld_AnElementHeldAtTheAreaEdgeFollowsTheCursorBack()
    {
        var hub = TestScene.Start();
        var area = Kit.Obj("Area", hub.penCanvas.transform);
        Kit.Place(area, 0.5f, 0.5f, 0, 0, 200, 200);
        var item = Kit.Obj("Item", hub.penCanvas.transform);
        Kit.Place(item, 0.5f, 0.5f, 0, 0, 20, 20);
        var drag = item.AddComponent<DragScriptWorld>();
        drag.Area = area;
        // Drag takes hold at the cursor, which is placed on the item's middle first.
        Device.Move(960, 540);   // the item's middle
        drag.Drag();
        Device.Move(1500, 540);  // past the area's right edge
        // The area is 200 wide and centred, so the item's x stops at 100 however far the cursor
        // goes.
        Assert.Equal(100f, item.transform.position.x, 2);
        Device.Move(1000, 540);
        // Once the cursor comes back inside, the item tracks the cursor's world x again, with no
        // leftover offset.
        Assert.Equal(Camera.main.ScreenToWorldPoint(Input.mousePosition).x, item.transform.position.x, 2);
        drag.Drop();
        TestScene.NoErrors();
    }

    static CustomSlider Slider(Canvas canvas, float interval, int decimals, bool percent, Slider.Direction direction)
    {
        // The slider is built inside an inactive holder so that the private interval, decimals and
        // percentage fields set by reflection are in place before it starts; it is 200 wide, from
        // 0 to 1.
        var holder = Kit.Obj("Holder", canvas.transform);
        holder.SetActive(false);
        var slider = (CustomSlider)Kit.Slider("Slider", holder.transform, 0, 1, 0, typeof(CustomSlider));
        Kit.Set(slider, "interval", interval);
        Kit.Set(slider, "decimalPlaces", decimals);
        Kit.Set(slider, "displayPercentage", percent);
        slider.direction = direction;
        Kit.Place(slider.gameObject, 0.5f, 0.5f, 0, 0, 200, 20);
        holder.SetActive(true);
        Engine.RunFrame();
        return slider;
    }

    [Fact]
    public void CustomSlider_DraggingSnapsToTheStepAndShowsTheValue()
    {
        var canvas = TestWorld.Minimal();
        var slider = Slider(canvas, 0.25f, 2, false, UnityEngine.UI.Slider.Direction.LeftToRight);
        var field = slider.GetComponentInChildren<TMP_InputField>();

        // The press is at 0.58 of the width and the release at 0.7; 0.7 / 0.25 = 2.8 rounds to 3,
        // so the value snaps to 0.75.
        Device.Move(960 - 100 + 0.58f * 200, 540);
        Device.Execute("down left");
        Device.Move(960 - 100 + 0.7f * 200, 540);
        Device.Execute("up left");
        Assert.Equal(0.75f, slider.value, 3);
        Assert.Equal("0.75", field.text);
    }

    [Fact]
    public void CustomSlider_TypedValuesSnapAndBadEntriesPutTheValueBack()
    {
        var canvas = TestWorld.Minimal();
        var slider = Slider(canvas, 0.05f, 2, true, UnityEngine.UI.Slider.Direction.RightToLeft);
        var field = slider.GetComponentInChildren<TMP_InputField>();

        // The field shows max − value for RightToLeft: 37% snaps to 0.35 (0.37 / 0.05 = 7.4 → 7),
        // so the stored value is 1 − 0.35 = 0.65 and the text is rewritten as 35%.
        slider.OnInputFieldEndEdit("37%");  // shown as max - value
        Assert.Equal(0.65f, slider.value, 3);
        Assert.Equal("35%", field.text);

        // Unparsable text leaves the value as it was and puts the last good text back in the
        // field.
        slider.OnInputFieldEndEdit("lots");
        Assert.Equal(0.65f, slider.value, 3);
        Assert.Equal("35%", field.text);

        slider.OnInputFieldEndEdit(" ");
        Assert.Equal("35%", field.text);
    }

    static T Sample<T>(Canvas canvas, out Text output) where T : MonoBehaviour
    {
        // The Image gives the button-sized object something to hit, and the sample's private
        // output field is wired to a Text before activation.
        var go = Kit.Obj(typeof(T).Name, canvas.transform);
        go.SetActive(false);
        Kit.Place(go, 0.5f, 0.5f, 0, 0, 160, 30);
        go.AddComponent<Image>();
        var sample = go.AddComponent<T>();
        // raycastTarget is off so that the output Text, placed at the same spot, cannot swallow
        // the press meant for the sample.
        output = Kit.Add<Text>("Output", canvas.transform);
        output.raycastTarget = false;
        Kit.Set(sample, "output", output);
        go.SetActive(true);
        Engine.RunFrame();
        return sample;
    }

    /// <summary>
    /// Queues the answer, ending in a newline, on StandaloneFileBrowser.Input, from which the next
    /// dialog reads the chosen path.
    /// </summary>
    static void Dialog(string answer) => SFB.StandaloneFileBrowser.Input = new StringReader(answer + "\n");

    [Fact]
    public void FileBrowserSamples_SaveAndOpenThePathsTypedAtTheDialog()
    {
        var canvas = TestWorld.Minimal();
        string dir = TestWorld.TempDir();
        string txt = Path.Combine(dir, "a.txt"), png = Path.Combine(dir, "b.png"), other = Path.Combine(dir, "c.txt");
        File.WriteAllText(other, "+more");

        var saveText = Sample<CanvasSampleSaveFileText>(canvas, out _);
        Dialog(txt);
        Device.Press("Canvas/CanvasSampleSaveFileText");
        Assert.Equal("Example text created by StandaloneFileBrowser", File.ReadAllText(txt));
        Object.DestroyImmediate(saveText.gameObject);

        var saveImage = Sample<CanvasSampleSaveFileImage>(canvas, out _);
        Dialog(png);
        Device.Press("Canvas/CanvasSampleSaveFileImage");
        Assert.True(File.Exists(png));
        Object.DestroyImmediate(saveImage.gameObject);

        var open = Sample<CanvasSampleOpenFileText>(canvas, out var output);
        Dialog(txt);
        Device.Press("Canvas/CanvasSampleOpenFileText");
        // Opening reads through UnityWebRequest, so the requests are completed and two frames run
        // before the output is checked.
        UnityEngine.Networking.UnityWebRequest.WaitForRequests();
        Engine.RunFrames(2);
        Assert.Equal("Example text created by StandaloneFileBrowser", output.text);
        Object.DestroyImmediate(open.gameObject);

        Sample<CanvasSampleOpenFileTextMultiple>(canvas, out var joined);
        Dialog(txt + "|" + other);
        Device.Press("Canvas/CanvasSampleOpenFileTextMultiple");
        // Each of the two files is a separate request, so several rounds of waiting and frames are
        // run before the joined text is read.
        for (int i = 0; i < 4; i++) { UnityEngine.Networking.UnityWebRequest.WaitForRequests(); Engine.RunFrames(2); }
        Assert.Equal("Example text created by StandaloneFileBrowser+more", joined.text);

        Dialog("");  // cancelled: nothing read
        joined.text = "kept";
        // The preset text shows that a cancelled dialog leaves the output untouched.
        Device.Press("Canvas/CanvasSampleOpenFileTextMultiple");
        Engine.RunFrames(2);
        Assert.Equal("kept", joined.text);
    }
}
