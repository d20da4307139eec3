/*
 * Tests the reference-image backdrop. Each test starts a scene and picks a file by loading its
 * path into StandaloneFileBrowser.Input, then pressing the toolbar's reference button. It then
 * checks the overlay manager flags, the drawing's and grid's overlay images and the save state.
 * The PNG and PDF inputs are generated into a temp folder; the PDF is a minimal hand-built file. A
 * PNG is asserted on right after the press. A PDF arrives only over later frames, so those tests
 * pump frames through RunUntil first. Every test ends with TestScene.NoErrors.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using SFB;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BackdropTests
{
    const string RefButton = "Canvas/UserInterface/LeftStrip/ToolsUI/ReferenceImage";
    /// <summary>
    /// The viewer exists only while a backdrop is shown: the first test finds it active after
    /// adding the image, and GameObject.Find returns null for it after removal.
    /// </summary>
    const string Viewer = "Canvas/OverlayManager/OverlayViewer";

    /// <summary>
    /// Writes a blank PNG of the given size to ref.png; the tests check only the image's size,
    /// never its pixels.
    /// </summary>
    static string Png(int width, int height)
    {
        string path = Path.Combine(TestWorld.TempDir(), "ref.png");
        File.WriteAllBytes(path, new Texture2D(width, height).EncodeToPNG());
        return path;
    }

    /// <summary>A one-page PDF whose page is width x height points, written by hand.</summary>
    static string Pdf(int width, int height)
    {
        // The content stream sets a blue RGB fill and fills a 36 x 36 point square at the origin,
        // so the page is not empty.
        string content = "0 0 1 rg 0 0 36 36 re f";
        string[] objects =
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            $"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {width} {height}] /Contents 4 0 R >>",
            $"<< /Length {content.Length} >>\nstream\n{content}\nendstream",
        };
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (int i = 0; i < objects.Length; i++)
        {
            // Each object's offset is recorded before the object is appended. StringBuilder.Length
            // counts chars, and these equal bytes because the text is ASCII and is written with
            // Encoding.ASCII.
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        int xref = pdf.Length;
        // The xref table starts with the free entry 0, then gives one 20-byte line per object with
        // a 10-digit offset, so its count is objects.Length + 1 = 5.
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (int offset in offsets) pdf.Append($"{offset:D10} 00000 n \n");
        // startxref holds the offset of the xref keyword, captured before the table was appended;
        // /Root names object 1, the catalog.
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        string path = Path.Combine(TestWorld.TempDir(), "plan.pdf");
        File.WriteAllText(path, pdf.ToString(), Encoding.ASCII);
        return path;
    }

    /// <summary>Presses the toolbar's reference button and answers the file dialog with path.</summary>
    static void AddReference(string path)
    {
        // Set before the press, so the file dialog that the press opens reads this line as its
        // answer.
        StandaloneFileBrowser.Input = new StringReader(path + "\n");
        Device.Press(RefButton);
    }

    static void RunUntil(System.Func<bool> done)
    {
        // Runs up to 600 frames, sleeping 5 ms before each, so slower work such as PDF conversion
        // gets wall-clock time. If done never holds, it returns quietly after about 3 s of sleep,
        // and the asserts that follow report the failure.
        for (int i = 0; i < 600 && !done(); i++)
        {
            System.Threading.Thread.Sleep(5);
            Engine.RunFrame();
        }
    }

    [Fact]
    public void Backdrop_PngIsLaidUnderTheDrawingScaledWithTheSliderAndRemoved()
    {
        var hub = TestScene.Start();
        var overlay = hub.overlayManager;
        RawImage image = hub.drawingManager.overlayImage;
        Image background = hub.gridManager.overlayImage;

        AddReference(Png(400, 300));
        Assert.True(background.gameObject.activeSelf);
        // The grid's copy keeps the native 400 x 300 size. The drawing's copy is fitted by width:
        // 1440 / 400 = 3.6, and 300 x 3.6 = 1080.
        Assert.Equal(new Vector2(400, 300), background.rectTransform.rect.size);
        Assert.Same(background.sprite.texture, image.texture);
        Assert.Equal(new Vector2(1440, 1080), image.rectTransform.rect.size);   // fitted to the 1440 x 1440 sheet
        Assert.True(GameObject.Find(Viewer).activeSelf);
        Assert.True(overlay.isCustomMap && overlay.isOverlay && !overlay.IsGeoMap);
        Assert.True(hub.saveManager.hasUnsavedChanges);

        // Worked value: (805 - 750) / 400 = 0.1375 along the track, and 0.1 + 0.1375 x 2.9 =
        // 0.499, which equals 0.5 at two decimals. Below 1, the slider value becomes the image's x
        // and y scale.
        Device.Click(805, 550);   // the slider spans x 750..1150 for 0.1..3
        Assert.Equal(0.5f, overlay.ImageScaleSlider.value, 2);
        TestWorld.Near(new Vector3(0.5f, 0.5f, 1f), image.rectTransform.localScale);

        // Typing 2 does not enlarge the image. The scale stays at 1, and the view is instead
        // cropped through the UV rect to the middle 0.6 of the texture.
        Device.Press(Viewer + "/ImageScaleSlider/InputField");
        Device.Execute("type 2");
        Device.Key(KeyCode.Return);
        TestWorld.Near(Vector3.one, image.rectTransform.localScale);
        Assert.Equal(new Rect(0.2f, 0.2f, 0.6f, 0.6f).ToString(), image.uvRect.ToString());

        // A horizontal flip negates only the x scale.
        Device.Press(Viewer + "/FlipHorizontalButton");
        TestWorld.Near(new Vector3(-1f, 1f, 1f), image.rectTransform.localScale);

        Device.Press(RefButton);   // the button toggles: a second press removes the backdrop
        Assert.False(background.gameObject.activeSelf);
        Assert.False(image.gameObject.activeSelf);
        Assert.Null(image.texture);
        Assert.Null(GameObject.Find(Viewer));
        // Removal also clears the flip flag set above.
        Assert.False(overlay.isCustomMap || overlay.isOverlay || overlay.isFlippedHorizontally);
        TestScene.NoErrors();
    }

    [Fact]
    public void Backdrop_OnePagePdfIsRenderedAtThreeHundredDpiWithProgress()
    {
        var hub = TestScene.Start();
        RawImage image = hub.drawingManager.overlayImage;

        // 144 x 72 points is 2 x 1 inches at 72 points per inch. At 300 dpi that gives the 600 x
        // 300 texture checked below.
        AddReference(Pdf(144, 72));
        // The progress prompt is already up when the press returns, before any frame has run; the
        // texture is awaited afterwards.
        Assert.Equal("Importing PDF", ((TMPro.TMP_Text)Kit.Get(ProgressPrompt.Instance, "titleText")).text);
        Assert.True(GameObject.Find("Canvas/ProgressPrompt/ProgressPanel").activeSelf);

        RunUntil(() => image.texture != null);
        Assert.Equal("plan.pdf", image.texture.name);
        Assert.Equal(new Vector2(600, 300), new Vector2(image.texture.width, image.texture.height));   // 2 x 1 inches at 300 dpi
        Assert.Equal(new Vector2(600, 300), hub.gridManager.overlayImage.rectTransform.rect.size);
        // Fitted by width: 1440 / 600 = 2.4, and 300 x 2.4 = 720.
        Assert.Equal(new Vector2(1440, 720), image.rectTransform.rect.size);
        Assert.Null(GameObject.Find("Canvas/ProgressPrompt/ProgressPanel"));
        Assert.True(hub.overlayManager.isCustomMap);
        TestScene.NoErrors();
    }

    [Fact]
    public void Backdrop_BrokenFilesLayNothingAndABrokenPdfShowsTheFailurePrompt()
    {
        var hub = TestScene.Start();
        var warnings = new List<string>();
        // Collects only warnings; the handler is detached at the end of the test.
        System.Action<LogType, string> onLog = (type, message) => { if (type == LogType.Warning) warnings.Add(message); };
        Debug.logged += onLog;
        string dir = TestWorld.TempDir();

        File.WriteAllText(Path.Combine(dir, "broken.png"), "not an image");
        AddReference(Path.Combine(dir, "broken.png"));
        // A bad PNG is reported by a warning that is present as soon as the press returns, with no
        // frame run.
        Assert.Contains(warnings, w => w.StartsWith("Failed to load the image"));

        File.WriteAllText(Path.Combine(dir, "broken.pdf"), "%PDF-1.4 not a document");
        AddReference(Path.Combine(dir, "broken.pdf"));
        // The PDF failure is awaited by its tagged warning; two more frames then run before the
        // status text is read.
        RunUntil(() => warnings.Exists(w => w.StartsWith("[PDFImporter]")));
        Engine.RunFrames(2);
        Assert.Equal("Failed to convert the PDF.", ((TMPro.TMP_Text)Kit.Get(ProgressPrompt.Instance, "statusText")).text);

        // After 2.6 s the progress panel has closed, and the main prompt carries the failure
        // message.
        Device.Execute("wait 2.6");
        Assert.Null(GameObject.Find("Canvas/ProgressPrompt/ProgressPanel"));
        Assert.Contains("Failed to convert PDF.", hub.prompt.prompt.text);
        // Neither broken file left an overlay shown, flagged a custom map or marked the document
        // unsaved.
        Assert.False(hub.drawingManager.overlayImage.gameObject.activeSelf || hub.gridManager.overlayImage.gameObject.activeSelf);
        Assert.False(hub.overlayManager.isCustomMap || hub.saveManager.hasUnsavedChanges);
        Debug.logged -= onLog;
        TestScene.NoErrors();
    }

    [Fact]
    public void Backdrop_DrawingManagerStateRestoresAScaledFlippedOrCroppedImage()
    {
        var hub = TestScene.Start();
        var overlay = hub.overlayManager;
        var drawing = hub.drawingManager;
        AddReference(Png(400, 300));

        // Scaled down and mirrored: what a save reads, then an open writes back over a fresh overlay.
        overlay.ImageScaleSlider.value = 0.5f;
        overlay.Flip(true);
        // The getters capture scale and insets before InitialiseOverlay resets the overlay; the
        // setters then write them back.
        Vector3 scale = drawing.GetImageScale();
        Vector4 insets = drawing.GetBgRectSize();
        overlay.InitialiseOverlay();
        drawing.SetImageProperties(scale);
        drawing.SetBgRectSize(insets);
        // The mirror travels as the sign of the x scale (-0.5 means half size, flipped). Restoring
        // the scale also sets the slider and the flip flags.
        TestWorld.Near(new Vector3(-0.5f, 0.5f, 1f), drawing.GetImageScale());
        Assert.True(overlay.isFlippedHorizontally && !overlay.isFlippedVertically);
        Assert.Equal(0.5f, overlay.ImageScaleSlider.value, 2);
        Assert.Equal(new Vector2(1440, 1080), drawing.overlayImage.rectTransform.rect.size);

        // Cropped in: the crop comes back through the UVs and sets the slider.
        overlay.ImageScaleSlider.value = 2f;
        // At slider value 2 the scale is 1 and the crop lives in the UVs, so only the UV origin
        // and size are carried over.
        Vector2 xy = drawing.GetUV_XY(), wh = drawing.GetUV_WH();
        overlay.InitialiseOverlay();
        drawing.SetImageProperties(Vector3.one);
        drawing.SetUV(xy, wh);
        Assert.Equal(new Rect(0.2f, 0.2f, 0.6f, 0.6f).ToString(), drawing.overlayImage.uvRect.ToString());
        // Setting the UVs alone brings the slider back to 2.
        Assert.Equal(2f, overlay.ImageScaleSlider.value, 2);

        // Stretched across with a wider left inset: it opens where it was, and again after a resave.
        RectTransform rt = drawing.overlayImage.rectTransform;
        rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
        rt.offsetMin = new Vector2(100f, 0f); rt.offsetMax = new Vector2(-20f, 0f);
        Vector3 placed = rt.localPosition;
        // Run twice, so a restore that shifts the position would show up on the second save and
        // open.
        for (int i = 0; i < 2; i++)
        {
            insets = drawing.GetBgRectSize();
            overlay.InitialiseOverlay();
            drawing.SetBgRectSize(insets);
            TestWorld.Near(placed, rt.localPosition);
        }

        // A degenerate scale is put back to the default fit.
        drawing.SetImageProperties(new Vector3(0.001f, 0.001f, 1f));
        // A scale of 0.001 is reset: the scale returns to 1 and the UV rect to the full texture.
        TestWorld.Near(Vector3.one, drawing.GetImageScale());
        Assert.Equal(new Rect(0f, 0f, 1f, 1f), drawing.overlayImage.uvRect);
        TestScene.NoErrors();
    }

    [Fact]
    public void Backdrop_GeoMapToggleOnlySwitchesTheMapOff()
    {
        var hub = TestScene.Start();
        var overlay = hub.overlayManager;
        // Starts as though a geo map were shown as the overlay.
        overlay.IsGeoMap = true;
        overlay.isOverlay = true;

        AddReference(Png(40, 30));   // the map is switched off before the image replaces it
        Assert.True(overlay.isCustomMap && !overlay.IsGeoMap);

        // With the map replaced by the image, ToggleMap leaves IsGeoMap off, and the grid's
        // overlay image stays shown.
        hub.geoMapController.ToggleMap();   // no map is shown: nothing to switch on here
        Assert.False(overlay.IsGeoMap);
        Assert.True(hub.gridManager.overlayImage.gameObject.activeSelf);
        TestScene.NoErrors();
    }
}
