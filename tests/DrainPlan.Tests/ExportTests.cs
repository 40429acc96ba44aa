/*
 * Drives the player's scene with scripted input to draw drains, enter export mode and export, and
 * checks the results. The input is presses, pointer moves and clicks, typed text and waits. State
 * is read inside the callback that PlayerRun.Start takes, and the asserts run on it once the run
 * ends. The script constants chain: FoulLine draws a line from (300, 300) to (500, 300), Drawing
 * builds on it, and EnterExportMode follows any drawing. Rows and Keys flatten the title block and
 * the legend into strings, so a whole layout compares in one assert. ReadPdf checks the exported
 * file's structure and pulls out the embedded picture for decoding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Export mode and the PDF through the player's scene, and the rules they rest on.
[Collection("Player")]
public class ExportTests
{
    /// <summary>
    /// Two clicks at (300, 300) and (500, 300), then Return, end the line. The Storm copy in the
    /// legend tests swaps the tool name and replaces each " 300" at a line's end with " 700", so
    /// that line lies 400 lower.
    /// </summary>
    private const string FoulLine = "press Toolbar.FoulLine\nmove 300 300\nclick 0 300 300\nwait 0.2\nmove 500 300\nclick 0 500 300\nwait 0.2\nkey Return\nwait 0.2\n";

    // A foul line, a gully piped into its second chamber, and a plot.
    private const string Drawing = FoulLine
        + "press Toolbar.AddGully\nmove 400 450\nclick 0 400 450\nwait 0.2\nmove 500 300\nclick 0 500 300\nwait 0.3\nkey Return\nwait 0.2\n"
        + "press Toolbar.Plottool\nmove 600 200\nclick 0 600 200\nwait 0.1\nmove 700 200\nclick 0 700 200\nwait 0.1\n"
        + "move 700 100\nclick 0 700 100\nwait 0.1\nmove 600 200\nclick 0 600 200\nwait 0.3\nkey Return\nwait 0.3\n";

    /// <summary>
    /// Scripts are joined by plain concatenation, so each constant must end in a newline or its
    /// last line would run into the next script's first.
    /// </summary>
    private const string EnterExportMode = "press MenuManager.InitExportMode\nwait 0.5\n";

    // The title block sits at the page's bottom right: row i's header field at y 163 + 30 i, its content 15 below.
    private const string EditRows = "click 0 1760 163\ntype Project\nkey Tab\ntype 12 Mill Lane, Leeds\n"
        + "click 0 1760 178\ntype A. Jones\nkey Return\n"
        + "press BlockScript.AddBlock BlockPrefab(Clone) @BlockPrefab(Clone)\nwait 0.2\n"
        + "click 0 1760 193\ntype Drawing No.\nkey Tab\ntype DP-001\nkey Return\n";

    /// <summary>
    /// Found again on each use, so it reaches the menu of the scene the current run has loaded.
    /// </summary>
    private static MenuManager Menu => UnityEngine.Object.FindFirstObjectByType<MenuManager>();

    private static List<string> Rows(TitleBlockScript titleBlock)
    {
        // The legend takes its place among the title rows as a row tagged Legend. Every other row
        // becomes "header|content", so a row with both fields empty reads as "|".
        return titleBlock.blocks.Select(b => b.CompareTag("Legend") ? "Legend"
            : b.GetComponent<BlockScript>().HeaderText.text + "|" + b.GetComponent<BlockScript>().ContentText.text).ToList();
    }

    private static List<string> Keys(LegendScript legend)
    {
        // Labels come in LegendList order. The drag tests compare this with the child order under
        // LegendParent.
        return legend.LegendList.Select(k => k.GetComponent<LegendKeyScript>().KeyText.text).ToList();
    }

    [Fact]
    public void ExportModeShowsTheEditedTitleBlockTheDrawnLegendAndTheLogo()
    {
        string logo = Path.Combine(PlayerRun.NewFolder(), "logo.png");
        // A 3 by 2 texture gives a logo whose size the second session can check for.
        File.WriteAllBytes(logo, new Texture2D(3, 2).EncodeToPNG());
        List<string> rows = null, keys = null;
        bool exportMode = false;
        // After the title edits, the legend is configured, and a custom key is added and removed
        // again. The logo's path then follows ChooseLogo as its own line, which picks it as the
        // file.
        PlayerRun run = PlayerRun.Start(Drawing + EnterExportMode + EditRows
            + "press LegendScript.ConfigureLegend\npress LegendScript.AddCustomkey\nwait 0.5\npress LegendKeyScript.RemoveKey CustomIcon @CustomIcon\n"
            + "press ExportModeManager.ChooseLogo\n" + logo + "\nwait 0.2\n", () =>
        {
            rows = Rows(Menu.titleBlockScript);
            keys = Keys(Menu.legendScript);
            // Export mode counts as on only when its menu and the context title both show and the
            // main camera renders into a texture.
            exportMode = Menu.ExportModeMenu.activeSelf && Menu.contextTitle.activeSelf && Camera.main.targetTexture != null;
        });

        Assert.Empty(run.Exceptions);
        Assert.True(exportMode);
        // A row added through the first row lands right below it. So the Drawing No. edit at row
        // 1, made after the add, names the new row and pushes Client to third. Revision and
        // today's Date keep their defaults.
        Assert.Equal(new[] { "Project|12 Mill Lane, Leeds", "Drawing No.|DP-001", "Client|A. Jones", "Revision|01",
            "Date|" + DateTime.Today.ToString("dd/MM/yy"), "Legend" }, rows);
        // Adding and removing the custom key leaves only the keys for what Drawing contains.
        Assert.Equal(new[] { "Foul", "Storm", "FMH", "Gully" }, keys);

        // The logo is kept (PlayerPrefs) and shows in export mode in the next session.
        Vector2 size = Vector2.zero;
        // Passing the first run's DataRoot starts the next session on the same saved preferences.
        PlayerRun next = PlayerRun.Start(EnterExportMode, () => size = Menu.exportMngr.logoToggleIcon.sprite.rect.size, run.DataRoot);
        Assert.Empty(next.Exceptions);
        // The logo icon's sprite is 3 by 2, the size of the texture written above.
        Assert.Equal(new Vector2(3, 2), size);
    }

    // The PDF's page size, its one picture's size and the picture's JPEG bytes, after checking the cross-reference table.
    private static (string page, string image, byte[] jpeg) ReadPdf(string file)
    {
        byte[] bytes = File.ReadAllBytes(file);
        // Latin1 maps each byte to one char, so string indices equal byte offsets. The xref checks
        // and the Array.Copy below rely on this.
        string text = Encoding.Latin1.GetString(bytes);
        Assert.StartsWith("%PDF-1.4\n", text);
        Assert.EndsWith("%%EOF\n", text);
        Assert.Contains("/Type /Pages /Kids [3 0 R] /Count 1", text);
        // startxref is followed by the byte offset where the cross-reference table starts.
        int xref = int.Parse(Regex.Match(text, @"startxref\n(\d+)\n").Groups[1].Value);
        // A single subsection from object 0 with six entries: the free entry 0, then objects 1 to
        // 5.
        Assert.StartsWith("xref\n0 6\n", text.Substring(xref));
        // Only in-use entries match: ten-digit offset, generation 00000, flag n.
        MatchCollection offsets = Regex.Matches(text.Substring(xref), @"(\d{10}) 00000 n");
        for (int i = 0; i < offsets.Count; i++)
        {
            // Entry i must land exactly on the header of object i + 1; for example, the first
            // offset must point at "1 0 obj".
            Assert.StartsWith((i + 1) + " 0 obj", text.Substring(int.Parse(offsets[i].Groups[1].Value)));
        }
        // /Length is the JPEG's byte count. Its data starts right after "stream" and its newline,
        // at image.Index + image.Length.
        Match image = Regex.Match(text, @"/Width (\d+) /Height (\d+) /ColorSpace /DeviceRGB\n/BitsPerComponent 8 /Filter /DCTDecode /Length (\d+) >>\nstream\n");
        byte[] jpeg = new byte[int.Parse(image.Groups[3].Value)];
        Array.Copy(bytes, image.Index + image.Length, jpeg, 0, jpeg.Length);
        // MediaBox reads "0 0 width height", so the page comes back as "width height".
        return (Regex.Match(text, @"/MediaBox \[0 0 (\d+ \d+)\]").Groups[1].Value, image.Groups[1].Value + "x" + image.Groups[2].Value, jpeg);
    }

    [Fact]
    public void ExportWritesALandscapeA4PdfOfTheCapturedPictureAndLeavesExportMode()
    {
        string file = Path.Combine(PlayerRun.NewFolder(), "site plan.pdf");
        string toast = null;
        bool left = false;
        // The PDF's path follows the press as its own line, which picks it as the save file.
        PlayerRun run = PlayerRun.Start(Drawing + EnterExportMode + "press ExportModeManager.ExportPDF\nwait 0.2\n" + file + "\nwait 0.2\n", () =>
        {
            toast = UnityEngine.Object.FindFirstObjectByType<MessagePromptScript>().prompt.text;
            // Leaving export mode shows as: its menu hidden, the drawing overlay with no children,
            // the legend's grid layout enabled, and the camera no longer rendering into a texture.
            left = !Menu.ExportModeMenu.activeSelf && Menu.DrawingOverlay.transform.childCount == 0 && Menu.exportMngr.legendGLG.enabled
                && Camera.main.targetTexture == null;
        });

        Assert.Empty(run.Exceptions);
        // The toast names the drawing "Untitled", since it was never saved under a name.
        Assert.Contains("'Untitled' saved successfully!", toast);
        Assert.True(left);
        (string page, string image, byte[] jpeg) = ReadPdf(file);
        // Width 842 over height 595 is the landscape order; the portrait test expects the two
        // swapped.
        Assert.Equal("842 595", page);
        // The picture is 4096 wide by 2897 high here, and the portrait export gives the same two
        // numbers swapped.
        Assert.Equal("4096x2897", image);
        // LoadImage replaces the 2 by 2 placeholder's size with the decoded JPEG's, so the width
        // check shows the bytes decoded.
        Texture2D picture = new Texture2D(2, 2);
        Assert.True(picture.LoadImage(jpeg));
        Assert.Equal(4096, picture.width);
        // 2048 and 1448 are half of 4096 and half of 2897 rounded down, the picture's centre.
        Color middle = picture.GetPixelInternal(2048, 1448);
        // That pixel must be near white in every channel. The 0.98 bound allows for JPEG's lossy
        // coding.
        Assert.True(middle.r > 0.98f && middle.g > 0.98f && middle.b > 0.98f);
    }

    [Fact]
    public void PortraitPageGivesAPortraitA4Pdf()
    {
        string file = Path.Combine(PlayerRun.NewFolder(), "portrait.pdf");
        Vector2 window = Vector2.zero;
        // Option 1 of the export menu options is selected before exporting, and the test expects a
        // portrait page from it.
        PlayerRun run = PlayerRun.Start(FoulLine + EnterExportMode + "press exportMenuOptions.SelectOption 1 @exportMenuOptions1\n"
            + "press ExportModeManager.ExportPDF\nwait 0.2\n" + file + "\nwait 0.2\n", () => window = Menu.exportMngr.ExportWindow.sizeDelta);

        Assert.Empty(run.Exceptions);
        // Once portrait is chosen, the export window is taller than it is wide.
        Assert.True(window.y > window.x);
        (string page, string image, byte[] _) = ReadPdf(file);
        Assert.Equal("595 842", page);
        Assert.Equal("2897x4096", image);
    }

    [Fact]
    public void TitleBlockKeepsAtMostSevenRowsAndAtLeastOneWithTheLegendLast()
    {
        List<string> full = null, emptied = null;
        PlayerRun run = PlayerRun.Start(EnterExportMode, () =>
        {
            TitleBlockScript titleBlock = Menu.titleBlockScript;
            // Every add goes through the first row, so new blank rows land directly under it.
            BlockScript first = titleBlock.blocks[0].GetComponent<BlockScript>();
            // Five adds on four rows would make nine. The cap keeps seven, so only three blanks
            // appear.
            for (int i = 0; i < 5; i++)
            {
                first.AddBlock(first.gameObject);
            }
            full = Rows(titleBlock);
            // The loop runs over a copy because RemoveBlock changes blocks while it runs. The
            // Legend row is passed in too.
            foreach (GameObject row in titleBlock.blocks.ToList())
            {
                first.RemoveBlock(row);
            }
            emptied = Rows(titleBlock);
        });

        Assert.Empty(run.Exceptions);
        // The defaults are Site Address, Client, Revision and Date, with the three blanks between
        // the first and Client.
        Assert.Equal(new[] { "Site Address|Address Details", "|", "|", "|", "Client|Client Details", "Revision|01", "Date|" + DateTime.Today.ToString("dd/MM/yy"), "Legend" }, full);
        // With every removal tried, the Date row stays, and the Legend is still last.
        Assert.Equal(new[] { "Date|" + DateTime.Today.ToString("dd/MM/yy"), "Legend" }, emptied);
    }

    [Fact]
    public void LegendKeysLieInAColumnAndOneDraggedAboveTheFirstGoesFirst()
    {
        List<string> keys = null, siblings = null;
        List<float> heights = null;
        // Six keys of 15 from y 360 down: Foul, Storm, FMH, SMH, Custom, Custom. The last (277.5) is dragged onto the upper half of the first.
        PlayerRun run = PlayerRun.Start(FoulLine + FoulLine.Replace("Foul", "Storm").Replace(" 300\n", " 700\n") + EnterExportMode
            + "press LegendScript.AddCustomkey\npress LegendScript.AddCustomkey\nwait 0.1\n"
            + "move 1760 277\ndown 0 1760 277\nwait 0.1\nmove 1760 357\nwait 0.1\nup 0 1760 357\nwait 0.2\n", () =>
        {
            LegendScript legend = Menu.legendScript;
            keys = Keys(legend);
            siblings = legend.LegendParent.Cast<Transform>().Select(t => t.GetComponent<LegendKeyScript>().KeyText.text).ToList();
            // World y of each key, compared with the centres of 15-high slots.
            heights = legend.LegendList.Select(k => k.transform.position.y).ToList();
        });

        // The dragged Custom goes first, and the other keys keep their order behind it.
        Assert.Equal(new[] { "Custom", "Foul", "Storm", "FMH", "SMH", "Custom" }, keys);
        // The children under LegendParent must follow the list order, not only the positions.
        Assert.Equal(keys, siblings);
        // 352.5 is 360 less half a key. Each following key is 15 lower, so six keys fill 360 down
        // to 270.
        Assert.Equal(new[] { 352.5f, 337.5f, 322.5f, 307.5f, 292.5f, 277.5f }, heights);
        Assert.Empty(run.Exceptions);
    }

    [Fact]
    public void TheTopLegendKeyDragsToTheBottomAndTheGrownLegendLeavesTheDateRowFree()
    {
        List<string> keys = null, siblings = null;
        string date = null;
        float lowest = 0f;
        // Six keys from y 360 down; the Date row, the top title row, is y 230-260. The first key is dragged onto the lower half
        // of the last, the Date field clicked and typed in, then two keys more added.
        PlayerRun run = PlayerRun.Start(FoulLine + FoulLine.Replace("Foul", "Storm").Replace(" 300\n", " 700\n") + EnterExportMode
            + "press LegendScript.AddCustomkey\npress LegendScript.AddCustomkey\nwait 0.1\n"
            + "move 1760 352\ndown 0 1760 352\nwait 0.1\nmove 1760 272\nwait 0.1\nup 0 1760 272\nwait 0.2\nclick 0 1760 238\ntype 01/01/27\nkey Return\n"
            + "press LegendScript.AddCustomkey\npress LegendScript.AddCustomkey\nwait 0.1\n", () =>
        {
            LegendScript legend = Menu.legendScript;
            keys = Keys(legend);
            siblings = legend.LegendParent.Cast<Transform>().Select(t => t.GetComponent<LegendKeyScript>().KeyText.text).ToList();
            // blocks[3] is the Date row: with no rows added, the defaults run Site Address,
            // Client, Revision, Date.
            date = Menu.titleBlockScript.blocks[3].GetComponent<BlockScript>().ContentText.text;
            // Subtracting half a key's height, 7.5, turns the lowest centre into the column's
            // bottom edge.
            lowest = legend.LegendList.Min(k => k.transform.position.y) - 7.5f;
        });

        // Foul, dropped on the lower half of the last key, goes after it. The two keys added later
        // follow at the end.
        Assert.Equal(new[] { "Storm", "FMH", "SMH", "Custom", "Custom", "Foul", "Custom", "Custom" }, keys);
        Assert.Equal(keys, siblings);
        // At the click there were six keys reaching down to 270, so y 238 hit the Date field
        // rather than a key.
        Assert.Equal("01/01/27", date);
        // Eight keys of 15 stacked down from 360 would end at 240, inside the Date row's 230 to
        // 260. So an edge at 260 or above needs the grown legend laid out differently. The
        // measured value prints on failure.
        Assert.True(lowest >= 260f, lowest.ToString());
        Assert.Empty(run.Exceptions);
    }

    [Fact]
    public void ASinkGullyKeyGoesWhenItsChamberNoLongerHasThatStyle()
    {
        // Clicks near FoulLine's first chamber at (300, 300), opens the chamber properties, sets
        // the given style and closes them.
        string Style(string type) => "click 0 294 306\nwait 0.3\npress Toolbar.OpenChamberProperties\npress ChamberPropertiesManager.SetChamberStyle " + type
            + "\npress ChamberPropertiesManager.CloseChamberProperties\n";
        List<string> keys = null;
        // Export mode is entered once while the chamber is a sink gully, then left. The chamber is
        // restyled before entering again and rebuilding the legend.
        PlayerRun run = PlayerRun.Start(FoulLine + Style("SinkGully") + EnterExportMode + "press MenuManager.ExitExportMode\nwait 0.3\n" + Style("FMH.Circle")
            + EnterExportMode + "press LegendScript.ConfigureLegend\nwait 0.5\n", () => keys = Keys(Menu.legendScript));

        // Only the line's key and the new FMH key remain; the sink gully key from the first visit
        // is gone.
        Assert.Equal(new[] { "Foul", "FMH" }, keys);
        Assert.Empty(run.Exceptions);
    }

    [Fact]
    public void LegendHasAKeyPerLineStyleAndChamberStyleAndFollowsRecolouring()
    {
        List<string> recoloured = null;
        var lineKeys = new List<string>();
        var chamberKeys = new List<string>();
        PlayerRun run = PlayerRun.Start(FoulLine + EnterExportMode + "press LegendScript.AddCustomkey\nwait 0.1\n", () =>
        {
            LegendScript legend = Menu.legendScript;
            // The first child under the drawing tool's line parent is the foul line that FoulLine
            // drew.
            lineController line = UnityEngine.Object.FindFirstObjectByType<DrainageTool>().lineparent.transform.GetChild(0).GetComponent<lineController>();
            // Clears and rebuilds the legend, then reports the key count and the last key's label
            // and icon sprite as "count:label/sprite".
            string Refresh()
            {
                legend.ClearLegend();
                legend.ConfigureLegend();
                LegendKeyScript key = legend.LegendList.Last().GetComponent<LegendKeyScript>();
                return legend.LegendList.Count + ":" + key.KeyText.text + "/" + key.Icon.sprite.name;
            }
            foreach (string style in new[] { "isDashed", "isDotted", "isDashDot" })
            {
                // Exactly one dash flag is set per pass, so each pass shows a single style in key
                // 0, the line's key.
                line.isDashed = style == "isDashed";
                line.isDotted = style == "isDotted";
                line.isDashDot = style == "isDashDot";
                Refresh();
                LegendKeyScript key = legend.LegendList[0].GetComponent<LegendKeyScript>();
                lineKeys.Add(key.KeyText.text + "/" + key.Icon.sprite.name);
            }
            // Reset so the chamber passes below use the plain line, whose key sprite is
            // DefaultLine.
            line.isDashDot = false;
            foreach (string type in new[] { "FMH.Square", "SMH.Triangle", "FIC.Circle", "SIC.Square", "FIC.Rect", "SVP", "Node", "RWP", "Gully",
                "Outfall", "SinkGully", "HydroBrake", "SepticTank", "Interceptor", "Soakaway", "None", "Point" })
            {
                // Every chamber on the line gets the same style, so a style that brings a key adds
                // one after the line's key, for a count of 2.
                line.dots.ForEach(c => c.SetStyle(type));
                chamberKeys.Add(Refresh());
            }
            line.dots.ForEach(c => c.SetStyle("FMH.Circle"));
            // The Aco tag alone gives an Aco key. The Chamber tag goes back straight after, so
            // later refreshes see a plain chamber.
            line.dots[0].gameObject.tag = "Aco";
            chamberKeys.Add(Refresh());
            line.dots[0].gameObject.tag = "Chamber";
            // Bend chambers give no key of their own, so the count is 1, as with None and Point.
            line.dots.ForEach(c => c.isBend = true);
            chamberKeys.Add(Refresh());
            line.dots.ForEach(c => c.isBend = false);

            // A pipe given another colour: a refresh swaps its key for one of the new colour.
            Refresh();
            // Only the renderer's start colour changes. ConfigureLegend then runs without
            // ClearLegend, on the keys already there.
            line.GetComponent<LineRenderer>().startColor = Color.green;
            legend.ConfigureLegend();
            recoloured = legend.LegendList.Select(k => k.GetComponent<LegendKeyScript>())
                .Select(k => k.KeyText.text + (k.Icon.color == Color.green ? " green" : "")).ToList();
        });

        Assert.Empty(run.Exceptions);
        Assert.Equal(new[] { "Foul/DashedLine", "Foul/DottedLine", "Foul/DashDottedLine" }, lineKeys);
        // FIC.Rect shows as "Style 0". None and Point, like the bend pass, leave only the line's
        // key.
        Assert.Equal(new[] { "2:FMH/FMH.Square", "2:SMH/SMH.Triangle", "2:FIC/FIC.Circle", "2:SIC/SIC.Square", "2:Style 0/FIC.Rect",
            "2:SVP/SVP", "2:Node/Node", "2:RWP/RWP", "2:Gully/Gully", "2:Outfall/Outfall", "2:Sink Gully/SinkGullyIcon",
            "2:Hydro-Brake/HydroBrakeIcon", "2:Septic-Tank/SepticTankIcon", "2:Interceptor/InterceptorIcon", "2:Soakaway/SoakawayIcon",
            "1:Foul/DefaultLine", "1:Foul/DefaultLine", "2:Aco/AcoIcon", "1:Foul/DefaultLine" }, chamberKeys);
        // The old Foul key goes and a green one is added after FMH, instead of a second Foul key
        // joining the list.
        Assert.Equal(new[] { "FMH", "Foul green" }, recoloured);
    }
}
