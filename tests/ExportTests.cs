/*
 * Checks export mode by driving the scene with scripted input: entering and leaving it, editing
 * the legend and title block on the sheet, and writing the PDF. Every test builds the same drawing
 * with StartWithDrawing and enters or leaves export mode with ToggleExportMode. Legend keys are
 * read as "sprite:text" strings through Keys, and layout is compared through world-space
 * rectangles from ScreenRect. The PDF tests answer the save dialog by setting
 * StandaloneFileBrowser.Input, which must happen before the export button is pressed. Each test
 * ends by asserting that no errors were logged.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SFB;
using TMPro;
using UnityEngine;
using Xunit;

public class ExportTests
{
    /// <summary>
    /// Rows builds on Sheet, so title-block row paths all sit under the export container.
    /// </summary>
    const string Sheet = "DrawingOverlay/ExportContainer/";
    const string Rows = Sheet + "TitleBlock/TitleblockParent/";
    const string ExportButton = "Canvas/UserInterface/TopBar/ExportButton";

    /// <summary>From the start: a Foul run (3 chambers), a Storm run (2), a bush and a tree.</summary>
    static UIServiceHub StartWithDrawing()
    {
        var hub = TestScene.Start();
        // Each string is one Device command, and the "frames" steps let a tool change settle
        // before the next clicks. The Foul run gets three clicks and the Storm run two, and Return
        // ends each run.
        foreach (var line in new[]
        {
            "press Canvas/DrainsToolbar/DefaultDrainTab/DefaultRuns/FoulRun/StartButton", "frames 3",
            "click 900 500", "click 1000 500", "click 1000 600", "key Return", "frames 3",
            "press Canvas/DrainsToolbar/DefaultDrainTab/DefaultRuns/StormRun/StartButton", "frames 3",
            "click 700 300", "click 800 300", "key Return", "frames 3",
            "press Canvas/UserInterface/LeftStrip/ToolsUI/EnvironmentTools/Bush", "frames 2", "click 600 700", "frames 2",
            "press Canvas/UserInterface/LeftStrip/ToolsUI/EnvironmentTools/Tree", "frames 2", "click 650 750", "frames 2",
        })
            Device.Execute(line);
        return hub;
    }

    static void ToggleExportMode()
    {
        // The same button both enters and leaves export mode, so calling this twice returns to the
        // drawing.
        Device.Press(ExportButton);
        Engine.RunFrames(5);  // the legend's layout pass
    }

    /// <summary>
    /// Each entry is the icon's sprite name and the label joined by a colon, in LegendList order,
    /// so assertions check icon, label and order together. The labels keep their rich-text tags,
    /// such as &lt;b&gt;.
    /// </summary>
    static string[] Keys(LegendScript legend) =>
        legend.LegendList.Select(k => k.GetComponent<LegendKeyScript>().Icon.sprite.name + ":" + k.GetComponent<LegendKeyScript>().KeyText.text).ToArray();

    static Rect ScreenRect(RectTransform rt)
    {
        var c = new Vector3[4];
        rt.GetWorldCorners(c);
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so c[0] is the
        // minimum corner and c[2] the maximum.
        return Rect.MinMaxRect(c[0].x, c[0].y, c[2].x, c[2].y);
    }

    /// <summary>
    /// If nothing is found at the path, GetComponent is called on null and the test fails with a
    /// NullReferenceException.
    /// </summary>
    static TMP_InputField Field(string path) => GameObject.Find(path).GetComponent<TMP_InputField>();

    [Fact]
    public void ExportMode_EntryShowsTheSheetWithTheLegendOfTheDrawingDockedOnTheTitleBlock_ExitRestores()
    {
        var hub = StartWithDrawing();
        var legend = hub.legendScript;
        ToggleExportMode();

        // On entry the manager is active, the overlay is shown, the navigation button reads "Exit"
        // and the context title is visible.
        Assert.True(hub.exportManager.isActiveAndEnabled);
        Assert.True(hub.menuManager.DrawingOverlay.activeSelf);
        Assert.Equal("Exit", hub.interfaceManager.exportNavButtonText.text);
        Assert.True(hub.interfaceManager.contextTitle.activeSelf);
        // One key per line type and colour (Foul's two pipes share one), per chamber style, per asset sprite.
        Assert.Equal(new[] { "DefaultLine:<b>Foul</b>", "DefaultLine:<b>Storm</b>", "MH_Square_Filled:MH", "MH_Square_Outline:MH", "Bush:Bush", "Tree:Tree" }, Keys(legend));
        var pipes = hub.drainageTool.lineparent.GetComponentsInChildren<lineController>();
        // Both colours are compared as Color32 so small float differences do not fail the check.
        // Index 1 is the Storm key in the order asserted above.
        Assert.Equal((Color32)pipes.First(p => p.sewerType == DrainPlan.SewerType.Storm).LineColor, (Color32)legend.LegendList[1].GetComponent<LegendKeyScript>().Icon.color);

        // Docked 0.8 above the title block, at its left edge; the frame lies over the sheet, the navigation under it.
        Assert.Equal(LegendScript.LegendDockState.AboveTitleBlock, legend.CurrentDockState);
        Rect title = ScreenRect(legend.titleBlockRT), box = ScreenRect((RectTransform)legend.transform);
        Assert.Equal(title.xMin, box.xMin, 2);
        // The legend's bottom edge must be exactly 0.8 world units above the title block's top, to
        // two decimal places.
        Assert.Equal(title.yMax + 0.8f, box.yMin, 2);
        Rect sheet = ScreenRect(hub.exportManager.exportContainer), frame = ScreenRect(hub.exportManager.sheetFrame);
        TestWorld.Near(sheet.min, frame.min);
        TestWorld.Near(sheet.max, frame.max);
        // The whole navigation strip must lie below the frame's bottom edge.
        Assert.True(ScreenRect(hub.exportManager.navigation).yMax < frame.yMin);

        // A compact window re-fits the frame to the sheet.
        Device.Execute("size 1000 1000");
        Engine.RunFrames(5);
        sheet = ScreenRect(hub.exportManager.exportContainer);
        frame = ScreenRect(hub.exportManager.sheetFrame);
        TestWorld.Near(sheet.min, frame.min);
        // Restores the usual window size so the exit checks and the later tests run at 1920 x
        // 1080.
        Device.Execute("size 1920 1080");

        ToggleExportMode();
        // Exit checks activeSelf on the manager's GameObject, so the object itself must be
        // switched off, not just disabled.
        Assert.False(hub.exportManager.gameObject.activeSelf);
        Assert.False(hub.menuManager.DrawingOverlay.activeSelf);
        Assert.Equal("Export", hub.interfaceManager.exportNavButtonText.text);
        Assert.False(hub.interfaceManager.contextTitle.activeSelf);
        TestScene.NoErrors();
    }

    [Fact]
    public void Legend_DragReordersRemoveDropsAndTypingRenamesKeys_EditsKeptOnReentry()
    {
        var hub = StartWithDrawing();
        var legend = hub.legendScript;
        ToggleExportMode();
        // The grid stacks the keys top-down: the last one's handle is dragged up onto the upper half of the first.
        Vector2 handle = Device.ScreenPoint(legend.LegendList[5].GetComponent<LegendKeyScript>().ButtonImage.gameObject);
        // The drag distance stops 5 units short of the first handle's point, so the drop lands
        // inside the first key rather than on its edge.
        float up = Device.ScreenPoint(legend.LegendList[0].GetComponent<LegendKeyScript>().ButtonImage.gameObject).y - handle.y - 5;
        Device.Move(handle.x, handle.y);
        Device.Execute("down left");
        // The halfway move gives the drag some motion before it reaches its target.
        Device.Move(handle.x, handle.y + up / 2);
        Device.Move(handle.x, handle.y + up);
        Device.Execute("up left");
        // Tree moves to the front and every other key shifts down by one.
        Assert.Equal(new[] { "Tree", "DefaultLine", "DefaultLine", "MH_Square_Filled", "MH_Square_Outline", "Bush" }, Keys(legend).Select(k => k.Split(':')[0]));
        // LegendList must stay in the same order as the children of LegendParent.
        Assert.Equal(legend.LegendList, Enumerable.Range(0, 6).Select(i => legend.LegendParent.GetChild(i).gameObject));
        Assert.True(legend.grid.enabled);

        // Hover shows the remove button of the last key (now the bush).
        var remove = legend.LegendList[5].GetComponent<LegendKeyScript>().RemoveButton;
        Vector2 at = Device.ScreenPoint(remove);
        Device.Move(at.x, at.y);
        // Moving onto the button first is the hover that reveals it, and only then can it be
        // clicked.
        Device.Click(at.x, at.y);
        Engine.RunFrames(5);
        Assert.Equal(5, legend.LegendList.Count);
        Assert.DoesNotContain("Bush", legend.Assets);

        // After the removal, index 4 is the MH_Square_Outline key: Tree, Foul, Storm, filled MH,
        // outline MH.
        var renamed = legend.LegendList[4].GetComponent<LegendKeyScript>();
        Vector2 text = Device.ScreenPoint(renamed.KeyText.gameObject);
        Device.Click(text.x, text.y);
        Device.Execute("type Manhole chamber");
        Device.Key(KeyCode.Return);
        // "Manhole chamber" has 15 characters, so it is cut to its first 11.
        Assert.Equal("Manhole cha", renamed.KeyText.text);  // 11 characters at most

        // Leaving and entering again must keep the new order, the removal and the rename.
        ToggleExportMode();
        ToggleExportMode();
        Assert.Equal(new[] { "Tree:Tree", "DefaultLine:<b>Foul</b>", "DefaultLine:<b>Storm</b>", "MH_Square_Filled:MH", "MH_Square_Outline:Manhole cha" }, Keys(legend));
        TestScene.NoErrors();
    }

    [Fact]
    public void TitleBlock_RowsAddAndRemove_TabMovesBetweenFields_RowsGrowWithTheirText()
    {
        var hub = StartWithDrawing();
        var title = hub.titleBlockScript;
        ToggleExportMode();

        // Block3 sits above Block2, so Tab moves down through the rows toward Block0.
        Device.Press(Rows + "Block3/ContentText");
        Device.Execute("type Site A");
        Device.Key(KeyCode.Tab);  // to the header of the row below, then its content
        Assert.True(Field(Rows + "Block2/HeaderText").isFocused);
        Device.Key(KeyCode.Tab);
        Assert.True(Field(Rows + "Block2/ContentText").isFocused);
        Device.Execute("hold LeftShift");
        Device.Key(KeyCode.Tab);  // back to its header, then the content of the row above
        Assert.True(Field(Rows + "Block2/HeaderText").isFocused);
        Device.Key(KeyCode.Tab);
        Device.Execute("release LeftShift");
        Assert.True(Field(Rows + "Block3/ContentText").isFocused);

        // blocks[0] is Block0, the bottom row.
        var row = (RectTransform)title.blocks[0].transform;
        Device.Press(Rows + "Block0/ContentText");
        Device.Execute("type 1234");
        // The one-line height is taken before any Return adds a line.
        float oneLine = row.sizeDelta.y;
        foreach (var line in new[] { "key Return", "type rev B", "key Return", "type issued", "frames 1" })
            Device.Execute(line);
        Assert.True(row.sizeDelta.y > oneLine);
        // The row above must start exactly one grown row-height up.
        Assert.Equal(row.sizeDelta.y, ((RectTransform)title.blocks[1].transform).anchoredPosition.y, 2);

        Device.Press(Rows + "Block3/ManageButton");
        Device.Press(Rows + "Block3/ManageBlockMenu/AddButton");
        // Adding on Block3 inserts a new row at index 4, giving six, and opens the new row's
        // manage menu.
        Assert.Equal(6, title.blocks.Count);
        Assert.True(title.blocks[4].GetComponent<BlockScript>().ManageBlockMenu.activeSelf);
        Device.Press(Rows + "Block1/ManageButton");
        Device.Press(Rows + "Block1/ManageBlockMenu/RemoveButton");
        Engine.RunFrames(5);
        // Once Block1 is removed, the new row with its empty header is at index 3.
        Assert.Equal(new[] { "Drawing No.", "Drawing", "Project", "", "Legend" }, title.blocks.Select(b => b.GetComponent<BlockScript>().HeaderText.text));
        // Stacked upward from the bottom, the legend docked on the new top.
        for (int i = 1; i < 5; i++)
            Assert.Equal(title.blocks[i - 1].transform.localPosition.y + ((RectTransform)title.blocks[i - 1].transform).sizeDelta.y, title.blocks[i].transform.localPosition.y, 2);
        Assert.Equal(ScreenRect(hub.legendScript.titleBlockRT).yMax + 0.8f, ScreenRect((RectTransform)hub.legendScript.transform).yMin, 2);
        TestScene.NoErrors();
    }

    /// <summary>Presses Export PDF and answers the save dialog; runs until the export is over.</summary>
    static void ExportPdf(string answer)
    {
        // The answer is read as one line, so an empty answer cancels the dialog.
        StandaloneFileBrowser.Input = new StringReader(answer + "\n");
        Device.Press("Canvas/ExportSheet/ExportNavigation/ExportPDFButton");
        Engine.RunFrames(90);
    }

    [Fact]
    public void Pdf_ExportWritesAOnePagePdfOfTheCaptureWithTheSheetsAspect_AndLeavesExportMode()
    {
        var hub = StartWithDrawing();
        UnityEngine.Object.FindFirstObjectByType<TileCaptureSystem>().ultraWidth = 3000;  // tiles of 2048 do not divide it
        ToggleExportMode();
        string path = Path.Combine(TestWorld.TempDir(), "plan.pdf");
        // Set inline rather than through ExportPdf, because this test must look at the overlay
        // partway through the export.
        StandaloneFileBrowser.Input = new StringReader(path + "\n");
        Device.Press("Canvas/ExportSheet/ExportNavigation/ExportPDFButton");
        // For the capture the overlay goes onto the capture canvas, which is the sheet (420 x 297) again.
        var canvas = (RectTransform)hub.menuManager.DrawingOverlay.transform;
        // Waits up to 60 frames until the legend has been moved onto the capture canvas.
        for (int i = 0; i < 60 && hub.legendScript.transform.parent != canvas; i++) Engine.RunFrame();
        TestWorld.Near(ExportOverlay.Sheet, canvas.rect.size, 0.1f);
        Assert.Equal(RenderMode.ScreenSpaceCamera, canvas.GetComponent<Canvas>().renderMode);
        Engine.RunFrames(90);

        byte[] pdf = File.ReadAllBytes(path);
        string text = Encoding.ASCII.GetString(pdf);
        Assert.StartsWith("%PDF-1.4\n", text);
        Assert.Contains("/MediaBox [0 0 842 595]", text);  // 420 x 297 on its long side of 842
        // 3000 x 297 / 420 is about 2121.4, so a height of 2121 keeps the sheet's aspect at the
        // given width.
        Assert.Contains("/Width 3000 /Height 2121", text);
        // The xref offsets point at their objects, startxref at the xref.
        int xref = int.Parse(Regex.Match(text, @"startxref\n(\d+)").Groups[1].Value);
        // "0 6" means six entries: the free object 0 and objects 1 to 5.
        Assert.StartsWith("xref\n0 6\n", text.Substring(xref));
        // Each in-use entry carries a ten-digit offset. offsets[i] is the offset of object i + 1.
        var offsets = Regex.Matches(text.Substring(xref), @"(\d{10}) 00000 n").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
        for (int i = 0; i < 5; i++)
            Assert.StartsWith($"{i + 1} 0 obj", text.Substring(offsets[i]));
        // The image stream is the JPEG of the capture, /Length bytes long.
        int length = int.Parse(Regex.Match(text, @"/DCTDecode /Length (\d+)").Groups[1].Value);
        // The search starts at object 4, so the image stream must be in that object. The + 7 skips
        // "stream\n".
        int start = text.IndexOf("stream\n", offsets[3]) + 7;
        var jpeg = new Texture2D(1, 1);
        // LoadImage returns false unless the bytes decode as an image.
        Assert.True(jpeg.LoadImage(pdf.Skip(start).Take(length).ToArray()));
        Assert.Equal((3000, 2121), (jpeg.width, jpeg.height));
        // The stream must end exactly /Length bytes later, with a newline before endstream.
        Assert.Equal("\nendstream", text.Substring(start + length, 10));
        // A PDF reader opens it: one page of the sheet's size.
        Assert.Equal(1, PDFtoImage.Conversion.GetPageCount(pdf));
        var page = PDFtoImage.Conversion.GetPageSize(pdf, 0);
        Assert.Equal((842f, 595f), (page.Width, page.Height));

        // Only the file name is kept, not the full path.
        Assert.Equal("plan.pdf", hub.menuManager.ExportName);
        // The export must not leave this temporary JPEG behind.
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "exportHQ.jpg")));
        Assert.False(hub.exportManager.gameObject.activeSelf);
        Assert.True(hub.legendScript.grid.enabled);
        Assert.Equal("Export", hub.interfaceManager.exportNavButtonText.text);
        // The overlay is back on the sheet for the next time.
        Assert.Same(hub.exportManager.exportContainer, hub.legendScript.transform.parent);
        Assert.Same(hub.exportManager.exportContainer, hub.titleBlockScript.transform.parent);
        ToggleExportMode();
        Assert.Equal(LegendScript.LegendDockState.AboveTitleBlock, hub.legendScript.CurrentDockState);
        TestScene.NoErrors();
    }

    [Fact]
    public void Pdf_CancelAtTheDialogOrAFailedWriteLeavesExportModeWithoutAFile()
    {
        var hub = StartWithDrawing();
        UnityEngine.Object.FindFirstObjectByType<TileCaptureSystem>().ultraWidth = 1024;
        ToggleExportMode();
        // Cancelling still leaves export mode and sets no export name.
        ExportPdf("");
        Assert.False(hub.exportManager.gameObject.activeSelf);
        Assert.True(hub.legendScript.grid.enabled);
        Assert.Null(hub.menuManager.ExportName);

        ToggleExportMode();
        string dir = TestWorld.TempDir();
        // The "missing" folder does not exist, so the write fails. The test checks that nothing at
        // all is created in the temporary directory.
        ExportPdf(Path.Combine(dir, "missing", "plan.pdf"));
        Assert.Empty(Directory.GetFileSystemEntries(dir));
        Assert.False(hub.exportManager.gameObject.activeSelf);
        Assert.True(hub.legendScript.grid.enabled);
        // The failure is reported through the prompt text.
        Assert.Contains("PDF generation failed.", hub.prompt.prompt.text);
        TestScene.NoErrors();
    }
}
