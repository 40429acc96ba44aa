using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DrainPlanStandIns;
using Microsoft.AspNetCore.Builder;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

// The reference image and the map through the player's scene, and the rules they rest on. The PDFs are
// written here as text and rendered by pdfium; the map comes from the map service stand-in on loopback.
[Collection("Player")]
public class OverlayTests
{
    // A PDF with one page per MediaBox given ("" for a page without one), each with a red square.
    private static string Pdf(params string[] boxes)
    {
        // Object n sits at index n - 1, so the catalog is object 1. Slot 1 is held empty for the
        // page tree (object 2), which can only be written once every page's number is known.
        List<string> objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null };
        List<string> kids = new List<string>();
        foreach (string box in boxes)
        {
            // objects.Count is read before this page is added, so the page becomes object Count +
            // 1 and its content stream, added next, becomes Count + 2. For two boxes the pages are
            // objects 3 and 5 and their streams are 4 and 6.
            kids.Add((objects.Count + 1) + " 0 R");
            // An empty box leaves /MediaBox out entirely, which is how a page without a size is
            // made.
            objects.Add("<< /Type /Page /Parent 2 0 R" + (box.Length > 0 ? " /MediaBox [" + box + "]" : "") + " /Contents " + (objects.Count + 2) + " 0 R >>");
            // 23 is the byte count of the content line, which fills a 50 x 50 pt square at the
            // origin with red.
            objects.Add("<< /Length 23 >>\nstream\n1 0 0 rg 0 0 50 50 re f\nendstream");
        }
        objects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", kids) + "] /Count " + boxes.Length + " >>";
        StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
        // The cross-reference table counts object 0, the free-list head, ahead of the real
        // objects, so its size is one more than the list.
        StringBuilder xref = new StringBuilder("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
        for (int i = 0; i < objects.Count; i++)
        {
            // Each entry records where its object starts. The text is all ASCII, so the builder's
            // length equals the byte offset in the written file. Entries keep PDF's fixed 20
            // bytes, including the space before the newline.
            xref.Append(pdf.Length.ToString("D10")).Append(" 00000 n \n");
            pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
        }
        // After the loop, pdf.Length is exactly where the xref table begins, which is where
        // startxref must point.
        string trailer = "trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + pdf.Length + "\n%%EOF\n";
        // Each file gets a new folder, so the fixed names never collide between tests.
        string path = Path.Combine(PlayerRun.NewFolder(), "plan.pdf");
        File.WriteAllText(path, pdf.ToString() + xref + trailer);
        return path;
    }

    private static string Png(int width, int height)
    {
        string path = Path.Combine(PlayerRun.NewFolder(), "site.png");
        // Only the PNG's size matters to the tests that use it.
        File.WriteAllBytes(path, new Texture2D(width, height).EncodeToPNG());
        return path;
    }

    private static string AddImage(string file)
    {
        // The line after the press answers the file dialog the button opens with this path, and
        // the wait gives the import time to finish.
        return "press Toolbar.AddReferenceImage\n" + file + "\nwait 2\n";
    }

    // Page 1 of the PDF as PDFImporter renders it, with the progress prompt of the scene.
    private static Texture2D Render(string pdf, int dpi, bool highQuality)
    {
        Engine.Reset();
        GameObject go = new GameObject("ProgressPrompt");
        // The object stays inactive while the prompt's fields are filled, so its activation finds
        // them already set.
        go.SetActive(false);
        ProgressPrompt prompt = go.AddComponent<ProgressPrompt>();
        prompt.Panel = new GameObject("Panel");
        prompt.MessageText = new GameObject("Message").AddComponent<TextMeshProUGUI>();
        prompt.ProgressText = new GameObject("Progress").AddComponent<TextMeshProUGUI>();
        prompt.ProgressBar = new GameObject("Bar").AddComponent<Slider>();
        go.SetActive(true);

        Texture2D texture = null;
        // Runs the coroutine synchronously. A yielded IEnumerator is pushed and run to its end
        // before its parent resumes. Any other yielded value, such as a wait, is ignored, so
        // nothing really waits.
        Stack<IEnumerator> routines = new Stack<IEnumerator>();
        routines.Push(PDFImporter.ConvertPDFToTextureCoroutine(pdf, dpi, highQuality, t => texture = t));
        while (routines.Count > 0)
        {
            if (!routines.Peek().MoveNext())
            {
                routines.Pop();
            }
            else if (routines.Peek().Current is IEnumerator nested)
            {
                routines.Push(nested);
            }
        }
        // Stays null if the importer never calls back.
        return texture;
    }

    [Fact]
    public void PngAddedAndRemovedThenPdfPageAddedTurnedFlippedScaledAndFaded()
    {
        RawImage image = null;
        Texture viewed = null;
        Vector3 scale = default(Vector3);
        float gridOpacity = 0;
        // The PNG is added and then removed, so the second Add opens the file dialog again. Page 1
        // of the two-page PDF becomes the overlay. Edit mode is entered before rotate, flip and
        // scale, and left with Done.
        PlayerRun run = PlayerRun.Start(AddImage(Png(400, 240)) + "press Toolbar.RemoveReferenceImage\n"
            + AddImage(Pdf("0 0 200 100", "0 0 100 300"))
            + "press OverlaySettings.EditOverlayMode\nwait 0.5\npress OverlaySettings.RotateRight\npress OverlaySettings.FlipHorizontal\n"
            + "press CustomSlider.SetValueAndUpdateText 0.55 @ImageScaleSlider\npress OverlaySettings.Done\n"
            + "press CustomSlider.SetValueAndUpdateText 0.4 @ImageOpacitySlider\n"
            + "press Slider.set_value 0.5 @GridSlider\n", () =>
            {
                // Read at the end of input while the scene is still live; the asserts run after
                // the player has stopped.
                image = UnityEngine.Object.FindFirstObjectByType<DrawingManager>().overlayImage;
                viewed = UnityEngine.Object.FindFirstObjectByType<OverlayManager>().OverlayViewer.sprite.texture;
                scale = image.rectTransform.localScale;
                gridOpacity = UnityEngine.Object.FindFirstObjectByType<OverlayManager>().GridOpacity;
            });

        // The second Add asked for a file again: the PNG had been removed. Page 1 is 200 x 100 pt, rendered at 750 dpi.
        Assert.Equal(2, run.Output.Split("[file dialog] Select a Reference Image").Length - 1);
        Assert.True(image.gameObject.activeSelf);
        // 200 / 72 * 750 = 2083.3 px and 100 / 72 * 750 = 1041.7 px, which round to 2083 x 1042.
        Assert.Equal(new Vector2(2083, 1042), new Vector2(image.texture.width, image.texture.height));
        Assert.Same(image.texture, viewed);
        // One RotateRight leaves the image at 270 degrees; the range absorbs float error in the
        // euler angle.
        Assert.InRange(image.rectTransform.eulerAngles.z, 269.9f, 270.1f);
        // Slider 0.55 gives 0.525, as traced in the SetScale test below, and the horizontal flip
        // makes x negative.
        Assert.True(scale == new Vector3(-0.525f, 0.525f, 1f), scale.ToString());
        Assert.Equal(0.4f, image.color.a, 3);
        Assert.Equal(0.5f, gridOpacity);
        Assert.Empty(run.Exceptions);
    }

    [Fact]
    public void GridSliderFadesTheGridToItsValueAndItsGuideLinesToTheRest()
    {
        float grid = 0, lines = 0;
        PlayerRun run = PlayerRun.Start("press Slider.set_value 0.3 @GridSlider\n", () =>
        {
            GridManager manager = UnityEngine.Object.FindFirstObjectByType<GridManager>();
            grid = manager.mshrenderer.material.color.a;
            lines = manager.GridLines.GetComponent<Renderer>().material.color.a;
        });

        // The grid takes the slider's value as alpha and its guide lines take the rest: 0.3 gives
        // 0.3 and 1 - 0.3 = 0.7.
        Assert.Equal((0.3f, 0.7f), (grid, lines));
        Assert.Empty(run.Exceptions);
    }

    [Fact]
    public void MapDrawingAtATypedLocationTakesPipesMovesWithThePanAndIsSavedAndRestored()
    {
        // Port 0 lets the system pick a free port, which is read back from service.Urls.
        WebApplication service = MapServer.Start(0);
        // HostMap is static and shared, so it is changed under a lock; requests for maps.example
        // then reach the loopback service.
        lock (UnityWebRequest.HostMap)
        {
            UnityWebRequest.HostMap["maps.example"] = new Uri(System.Linq.Enumerable.First(service.Urls)).Authority;
        }
        // The finally block undoes the mapping and stops the service even when an assertion fails.
        try
        {
            string file = Path.Combine(PlayerRun.NewFolder(), "manchester");
            GoogleMapsScript map = null;
            // shownAt starts unequal to drawing, so the equality check cannot pass if the callback
            // never runs.
            Vector3 drawing = Vector3.zero, shownAt = Vector3.one;
            int chambers = 0;
            // Two pipe clicks over the map (the middle of the window), then a drag on the empty canvas pans the drawing.
            PlayerRun made = PlayerRun.Start("press MenuManager.MapDrawingSelect\npress MenuManager.CreateDrawing\nwait 2\n"
                + "press TMP_InputField.ActivateInputField @LocationInput\ntype 53.4808,-2.2426\nkey Return\npress GoogleMapsScript.SetHybrid\nwait 2\n"
                + "press Slider.set_value 0.6 @OpacitySlider\npress Toolbar.FoulLine\nclick 0 960 540\nwait 0.3\nclick 0 1200 540\nwait 0.3\nkey Return\n"
                + "move 300 300\ndown 0 300 300\nmove 400 400\nup 0 400 400\nwait 0.2\npress MenuManager.Save\n" + file + "\nwait 0.5\n", () =>
                {
                    map = UnityEngine.Object.FindFirstObjectByType<GoogleMapsScript>();
                    drawing = UnityEngine.Object.FindFirstObjectByType<PanScript>().transform.position;
                    shownAt = map.Display.transform.position;
                    chambers = UnityEngine.Object.FindFirstObjectByType<DrainageTool>().dotparent.GetComponentsInChildren<ChamberProperties>().Length;
                }, realTime: true);

            // The logged request carries the typed coordinates, zoom 18, a 1440 x 1440 size and
            // the type chosen by SetHybrid.
            Assert.Contains("map: ?center=53.4808,-2.2426&zoom=18&size=1440x1440&maptype=hybrid -> 1440x1440 hybrid", made.Output);
            // One chamber for each of the two pipe clicks.
            Assert.Equal(2, chambers);
            // The drag moved the drawing right, and the map display followed it to the same
            // position.
            Assert.True(drawing.x > 50f && shownAt == drawing, drawing + " " + shownAt);
            Texture2D shown = (Texture2D)map.GetMapAsTexture();
            Assert.Equal(new Vector2(1440, 1440), new Vector2(shown.width, shown.height));
            Assert.Equal(84, Mathf.RoundToInt(shown.GetPixelInternal(720, 720).g * 255)); // the stand-in's hybrid green
            Assert.Empty(made.Exceptions);

            bool restored = false;
            // A fresh run loads the saved file, whose name Save extended with .drainage.
            PlayerRun opened = PlayerRun.Start("press MenuManager.Load\n" + file + ".drainage\nwait 1\n", () =>
            {
                map = UnityEngine.Object.FindFirstObjectByType<GoogleMapsScript>();
                restored = UnityEngine.Object.FindFirstObjectByType<MapManager>().IsMap && map.IsEnabled() && map.GetMapAsTexture() != null;
            }, realTime: true);

            Assert.True(restored);
            // After loading, the map type reads Satellite rather than the Hybrid chosen before
            // saving.
            Assert.Equal(GoogleMapsScript.MapType.Satellite, map.mapType);
            Assert.Equal(new Vector2(53.4808f, -2.2426f), new Vector2(map.lat, map.lon));
            Assert.Equal(0.6f, map.Display.color.a, 3);
            Assert.Empty(opened.Exceptions);
        }
        finally
        {
            lock (UnityWebRequest.HostMap)
            {
                UnityWebRequest.HostMap.Remove("maps.example");
            }
            service.StopAsync().GetAwaiter().GetResult();
        }
    }

    [Fact]
    public void PdfPageLargerThanTheTextureCapIsScaledDownKeepingItsAspect()
    {
        // 600 x 300 pt at 750 dpi would be 6250 x 3125.
        Texture2D texture = Render(Pdf("0 0 600 300"), 300, true);

        // The cap scales 6250 x 3125 by 4096 / 6250, giving 4096 x 2048 and keeping the 2:1
        // aspect.
        Assert.Equal(new Vector2(4096, 2048), new Vector2(texture.width, texture.height));
    }

    [Fact]
    public void PdfPageWithoutASizeIsRenderedAsLetter()
    {
        // At 72 dpi one point is one pixel, so a 612 x 792 pt letter page comes out 612 x 792 px.
        Texture2D texture = Render(Pdf(""), 72, false);

        Assert.Equal(new Vector2(612, 792), new Vector2(texture.width, texture.height));
    }

    [Fact]
    public void FitCenteredAspectFitsTheImageToItsParentSidewaysAt90And270()
    {
        List<Vector2> sizes = new List<Vector2>();
        PlayerRun.Start(AddImage(Png(400, 200)), () =>
        {
            RawImage image = UnityEngine.Object.FindFirstObjectByType<DrawingManager>().overlayImage;
            ((RectTransform)image.rectTransform.parent).sizeDelta = new Vector2(2000f, 1000f);
            foreach (float angle in new[] { 0f, 90f, 180f, 270f })
            {
                // The rotation is set before each fit, so the fit sees that angle.
                image.rectTransform.localRotation = Quaternion.Euler(0f, 0f, angle);
                UnityEngine.Object.FindFirstObjectByType<OverlaySettings>().FitCenteredAspect(image);
                sizes.Add(image.rectTransform.sizeDelta);
            }
        });

        Vector2 level = new Vector2(2000f, 1000f);
        Vector2 sideways = new Vector2(1000f, 500f);
        // The parent is 2000 x 1000 and the image is 2:1. Level, the image fills the parent.
        // Turned 90 or 270 degrees its width runs up the screen, so it must be 1000 x 500 to stand
        // 1000 tall and fit the parent's height.
        Assert.Equal(new[] { level, sideways, level, sideways }, sizes);
    }

    [Fact]
    public void SetScaleShrinksTheImageBelowOneAndCropsItsUvAboveOneKeepingTheFlip()
    {
        Vector3 belowScale = default(Vector3), aboveScale = default(Vector3);
        Rect belowUv = default(Rect), aboveUv = default(Rect);
        PlayerRun.Start(AddImage(Png(400, 200)), () =>
        {
            RawImage image = UnityEngine.Object.FindFirstObjectByType<DrawingManager>().overlayImage;
            OverlaySettings settings = UnityEngine.Object.FindFirstObjectByType<OverlaySettings>();
            CustomSlider slider = UnityEngine.Object.FindFirstObjectByType<OverlayManager>().ImageScaleSlider;
            // The flip is set directly, so both cases are checked with a negative x.
            settings.isFlippedHorizontally = true;
            // SetValueWithoutNotify skips the slider's listeners, so SetScale runs only where it
            // is called here.
            slider.SetValueWithoutNotify(0.55f);
            settings.SetScale(slider);
            belowScale = image.rectTransform.localScale;
            belowUv = image.uvRect;
            slider.SetValueWithoutNotify(3f);
            settings.SetScale(slider);
            aboveScale = image.rectTransform.localScale;
            aboveUv = image.uvRect;
        });

        // The slider runs from 0.1 to 5: 0.55 is halfway to 1 (scale 0.05 to 1), 3 halfway from 1 (UV 1 to 0.2).
        Assert.True(belowScale == new Vector3(-0.525f, 0.525f, 1f), belowScale.ToString());
        // Below 1 only the transform shrinks, to 0.05 + (1 - 0.05) * 0.5 = 0.525, and the whole
        // texture stays shown.
        Assert.Equal(new Rect(0f, 0f, 1f, 1f), belowUv);
        // Above 1 the transform stays at full size, keeping the flip's sign.
        Assert.True(aboveScale == new Vector3(-1f, 1f, 1f), aboveScale.ToString());
        // 3 is halfway from 1 to 5, so the UV shrinks halfway from 1 to 0.2, to 0.6, and is
        // centred with (1 - 0.6) / 2 = 0.2 cut on each side.
        Assert.Equal(0.6f, aboveUv.width, 4);
        Assert.Equal(0.2f, aboveUv.x, 4);
        Assert.Equal(0.2f, aboveUv.y, 4);
    }
}
