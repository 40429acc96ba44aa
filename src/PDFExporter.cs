/*
 * Exports the current camera view as a single-page PDF. BeginPDF starts the GeneratePDF coroutine.
 * That coroutine applies the export overlay, asks for a save path and renders Camera.main into an
 * off-screen texture at a scaled-up resolution. It then writes the image as a temporary JPEG under
 * the persistent data path and passes it to CreatePDF. CreatePDF wraps the JPEG bytes in a minimal
 * hand-written PDF, deletes the JPEG, reports the outcome through the message prompt and leaves
 * export mode through MenuManager. Progress appears as rich text in progressText, with a frame
 * yielded between steps so each update can be drawn.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using TMPro;
using UnityEngine.Rendering;
using SFB;

public class PDFExporter : MonoBehaviour
{
    [Header("UI Progress References")]
    public GameObject progressPrompt;
    public TextMeshProUGUI progressText;

    [Header("Optional Canvas/Object")]
    public GameObject targetObject;

    /// <summary>
    /// Scene objects found by type in Start. CreatePDF dereferences menuManager and
    /// exportModeManager directly, so both must exist in the scene by the time an export completes.
    /// </summary>
    private MenuManager menuManager;
    private ExportModeManager exportModeManager;
    private MessagePromptScript prompt;

    /// <summary>
    /// Hides the progress prompt at startup so it only appears once an export has a save path.
    /// </summary>
    public void Start()
    {

        if (progressPrompt != null)
        {
            progressPrompt.SetActive(false);
        }

        menuManager = FindFirstObjectByType<MenuManager>();
        prompt = FindFirstObjectByType<MessagePromptScript>();
        exportModeManager = FindFirstObjectByType<ExportModeManager>();
    }

    /// <summary>
    /// Looks up ExportModeManager again if Start found none, because CreatePDF needs it. The export
    /// itself runs over many frames as a coroutine.
    /// </summary>
    public void BeginPDF(Vector2 aspectRatio)
    {
        if (exportModeManager == null)
        {
            exportModeManager = FindFirstObjectByType<ExportModeManager>();
        }

        StartCoroutine(GeneratePDF(aspectRatio));
    }

    IEnumerator GeneratePDF(Vector2 aspectRatio)
    {
        UpdateProgress(0, "Starting PDF Export...");
        yield return null;

        // TransferOverlay is called before the save dialog and the camera capture. Without an
        // ExportModeManager this step is skipped and the export continues.
        ExportModeManager etmReference = FindFirstObjectByType<ExportModeManager>();
        if (etmReference != null)
        {
            etmReference.TransferOverlay(); 
            UpdateProgress(5, "Overlay applied...");
            yield return null;
        }

        // Open save file dialog using StandaloneFileBrowser
        var extensions = new[] {
            new ExtensionFilter("PDF Files", "pdf")
        };
        // The dialog blocks until closed and returns the chosen path, or an empty string when
        // cancelled.
        string filePath = StandaloneFileBrowser.SaveFilePanel("Save PDF", "", "untitled.pdf", extensions);

        // Cancelling ends the coroutine before the progress prompt is shown, so there is nothing
        // to hide.
        if (string.IsNullOrEmpty(filePath))
        {
            Debug.Log("No file location selected, export cancelled.");
            yield break;
        }

        progressPrompt.SetActive(true);
        UpdateProgress(10, "File path selected. Preparing capture...");
        yield return null;

        // SAFEGUARD: Prevent 1:1 aspect ratios from crashing the texture allocator
        if (Mathf.Approximately(aspectRatio.x / aspectRatio.y, 1f))
        {
            Debug.LogWarning("1:1 aspect detected! Switching to 16:9 to prevent crashes.");
            // A square ratio is replaced here, before any size is derived, so both the capture and
            // the PDF page use 16:9.
            aspectRatio = new Vector2(16f, 9f);
        }

        UpdateProgress(20, "Capturing drawing...");
        yield return null;

        // Calculate base dimensions
        float aspect = aspectRatio.x / aspectRatio.y;
        int origWidth = Screen.width;
        // The height comes from the screen width and the requested ratio, not from Screen.height.
        // For example, 1920 wide at 16:9 gives round(1920 × 9/16) = 1080.
        int origHeight = Mathf.RoundToInt(origWidth * (aspectRatio.y / aspectRatio.x));

        // Adaptive scaling based on graphics memory
        int scaleFactor = aspect >= 1.5f ? 5 : aspect >= 1.2f ? 4 : 3;

        // Check available graphics memory
        int graphicsMemory = SystemInfo.graphicsMemorySize;
        Debug.Log($"Graphics Memory: {graphicsMemory} MB");

        // Below 2048 MB of reported graphics memory the factor drops by one, but never below 2, so
        // 5 becomes 4, 4 becomes 3 and 3 becomes 2.
        if (graphicsMemory < 2048) // Less than 2GB
        {
            scaleFactor = Mathf.Max(2, scaleFactor - 1); // Reduce scale factor
            Debug.LogWarning($"Low graphics memory detected ({graphicsMemory} MB). Using lower scale factor: {scaleFactor}");
        }

        // With 1920×1080 and a 16:9 factor of 5, this gives 9600×5400 before clamping.
        int width = origWidth * scaleFactor;
        int height = origHeight * scaleFactor;

        // Maximum resolution to prevent memory issues
        const int maxSafeResolution = 4096;

        // Scales both sides by the same factor so the longer side becomes 4096 and the ratio is
        // kept. For example, 9600×5400 uses factor 4096/9600 ≈ 0.4267 and becomes 4096×2304.
        if (width > maxSafeResolution || height > maxSafeResolution)
        {
            float downscale = (float)maxSafeResolution / Mathf.Max(width, height);
            width = Mathf.RoundToInt(width * downscale);
            height = Mathf.RoundToInt(height * downscale);
            Debug.LogWarning($"Downscaled to safe resolution: {width}x{height}");
        }

        // Update progress while preparing
        for (int i = 20; i < 30; i += 2)
        {
            // Runs five frames (20, 22, 24, 26, 28) that only advance the displayed percentage.
            UpdateProgress(i, "Processing image...");
            yield return null;
        }

        Texture2D screenshot = null;
        bool captureSucceeded = false;
        int attempt = 0;
        const int maxAttempts = 3;

        // Allows up to three attempts, halving the size after each failure, for example 4096×2304,
        // then 2048×1152, then 1024×576.
        while (!captureSucceeded && attempt < maxAttempts)
        {
            RenderTexture rt = null;
            try
            {
                // Try with current settings
                screenshot = new Texture2D(width, height, TextureFormat.RGB24, false);

                // Lower antiAliasing for large resolutions to reduce memory usage
                int antiAliasing = (width > 6000 || height > 6000) ? 4 : 8;

                // The render target has a 24-bit depth buffer. Its size matches the RGB24 texture,
                // which has no mipmaps, so ReadPixels copies the whole frame 1:1.
                rt = new RenderTexture(width, height, 24)
                {
                    antiAliasing = antiAliasing
                };

                // A missing main camera ends the export at once, without using the retry loop.
                Camera cam = Camera.main;
                if (cam == null)
                {
                    Debug.LogError("Main Camera is missing!");
                    progressPrompt.SetActive(false);
                    yield break;
                }

                // The order matters: the camera renders into rt, rt is made active, and then
                // ReadPixels copies from the active render texture. Apply uploads the copied
                // pixels to the texture.
                cam.targetTexture = rt;
                cam.Render();
                RenderTexture.active = rt;
                screenshot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
                screenshot.Apply();

                // Restores the camera to screen output and clears the active render texture before
                // rt is released.
                cam.targetTexture = null;
                RenderTexture.active = null;

                // Clean up render texture immediately to free GPU memory
                rt.Release();
                Destroy(rt);

                captureSucceeded = true; // Success
            }
            catch (System.Exception e)
            {
                Debug.LogError($"High resolution capture failed on attempt {attempt + 1}: {e.Message}");

                // Undo the failed attempt as a capture that succeeds does
                if (Camera.main != null)
                {
                    Camera.main.targetTexture = null;
                }
                RenderTexture.active = null;
                if (rt != null)
                {
                    rt.Release();
                    Destroy(rt);
                }
                // Discards the partly filled texture; the next attempt creates a new one at the
                // halved size.
                Destroy(screenshot);

                if (prompt != null)
                {
                    prompt.SendPrompt($"High quality export failed. Falling back to lower quality.", false, true);
                }
                // Fallback: Reduce resolution drastically and retry
                width = Mathf.RoundToInt(width / 2f);
                height = Mathf.RoundToInt(height / 2f);
                attempt++;
            }

            // Give system a chance to recover
            yield return null;
        }

        // Reached only after all three attempts have thrown.
        if (!captureSucceeded)
        {
            if (prompt != null)
            {
                prompt.SendPrompt($"Export failed due to insufficient resources. Please try again.", false, true);
            }
            progressPrompt.SetActive(false);
            yield break;
        }

        Debug.Log($"Screenshot captured: {width}x{height}");

        UpdateProgress(40, "Image captured...");
        yield return null;

        // Use persistent data path for temp image
        string tempImagePath = Path.Combine(Application.persistentDataPath, "export.jpg");

        // Encode and save image
        byte[] jpegBytes = screenshot.EncodeToJPG(100);
        // The temp file always has the same name, so each export overwrites the previous one.
        // CreatePDF deletes it after a successful write.
        File.WriteAllBytes(tempImagePath, jpegBytes);
        // The texture is freed once its JPEG bytes are on disk; from here on, only the file and
        // the final width and height are needed.
        Destroy(screenshot);

        Debug.Log($"JPEG saved at: {tempImagePath}, Size: {jpegBytes.Length} bytes");

        UpdateProgress(50, "Image saved...");
        yield return null;

        // Create PDF with optimization
        for (int i = 50; i < 60; i += 2)
        {
            UpdateProgress(i, "Generating PDF...");
            yield return null;
        }

        // The width and height passed here are the final capture size after any halving, so the
        // PDF image dictionary matches the JPEG's pixel size. On failure, CreatePDF has already
        // reported the error and exited export mode, so only the prompt is hidden here.
        if (!CreatePDF(tempImagePath, filePath, width, height, aspectRatio))
        {
            progressPrompt.SetActive(false);
            yield break;
        }

        UpdateProgress(90, "Finalizing export...");
        yield return null;

        // Automatically open PDF file
        Application.OpenURL("file://" + filePath);

        Debug.Log("PDF Export Complete: " + filePath);
        UpdateProgress(100, "Export Complete!");

        // Leaves "100%" visible for one second before hiding the prompt.
        yield return new WaitForSeconds(1.0f);
        progressPrompt.SetActive(false);
    }

    /// <summary>
    /// Builds a five-object PDF: the catalog, the page tree, one page, the JPEG as an image
    /// XObject, and a content stream that draws it. Each object's byte offset is recorded for the
    /// cross-reference table. Returns true after the file is written, the temp image is deleted and
    /// export mode is exited. Any exception returns false after prompting.
    /// </summary>
    bool CreatePDF(string imagePath, string pdfPath, int imgWidth, int imgHeight, Vector2 aspectRatio)
    {
        try
        {
            byte[] imageBytes = File.ReadAllBytes(imagePath);
            int imageLength = imageBytes.Length;

            // Define page size in points
            float aspect = aspectRatio.x / aspectRatio.y;
            // 842 points is the long side of an A4 page. The short side is derived from the ratio:
            // 16:9 gives 842×round(842/1.778) = 842×474.
            const int pageLongSide = 842;  // Long side in PDF points

            int pdfWidth;
            int pdfHeight;

            if (aspect >= 1f) // Landscape
            {
                pdfWidth = pageLongSide;
                pdfHeight = Mathf.RoundToInt(pageLongSide / aspect); // height is short edge
            }
            else // Portrait
            {
                pdfHeight = pageLongSide;
                pdfWidth = Mathf.RoundToInt(pageLongSide * aspect); // width is short edge
            }

            // Fit image inside PDF page while keeping aspect ratio
            float scaleX = (float)pdfWidth / imgWidth;
            float scaleY = (float)pdfHeight / imgHeight;
            // The smaller factor is the one that fits both sides. For example, 4096×2304 on an
            // 842×474 page gives scaleX ≈ 0.2056 and scaleY ≈ 0.2057, so it uses 0.2056 and draws
            // 842×474.
            float scale = Mathf.Min(scaleX, scaleY);

            int drawWidth = Mathf.RoundToInt(imgWidth * scale);
            int drawHeight = Mathf.RoundToInt(imgHeight * scale);

            // Center the image on the page
            int xOffset = (pdfWidth - drawWidth) / 2;
            // Integer division halves the leftover space on each axis. PDF coordinates start at
            // the bottom-left corner, so yOffset is the bottom margin.
            int yOffset = (pdfHeight - drawHeight) / 2;

            // FileMode.Create replaces any existing file. If the file is locked by another
            // process, the exception lands in the catch below.
            using (FileStream pdfFile = new FileStream(pdfPath, FileMode.Create, FileAccess.Write))
            {
                using (BinaryWriter writer = new BinaryWriter(pdfFile, System.Text.Encoding.ASCII))
                {
                    // Write raw ASCII bytes to prevent Unity from injecting hidden UTF-8 BOM/Null bytes
                    void WriteLine(string line)
                    {
                        // Writing a byte array keeps every character as one ASCII byte.
                        // BinaryWriter.Write(string) would also add a length prefix in front of
                        // each line.
                        writer.Write(System.Text.Encoding.ASCII.GetBytes(line + "\n"));
                    }

                    // Holds each object's starting byte position in write order, so index i
                    // belongs to object i+1 in the xref table.
                    var offsets = new System.Collections.Generic.List<long>();

                    WriteLine("%PDF-1.4");

                    // The position is taken before the "1 0 obj" line, so the xref entry points at
                    // the object header itself.
                    offsets.Add(pdfFile.Position);
                    WriteLine("1 0 obj");
                    WriteLine("<< /Type /Catalog /Pages 2 0 R >>");
                    WriteLine("endobj");

                    offsets.Add(pdfFile.Position);
                    WriteLine("2 0 obj");
                    WriteLine("<< /Type /Pages /Kids [3 0 R] /Count 1 >>");
                    WriteLine("endobj");

                    offsets.Add(pdfFile.Position);
                    WriteLine("3 0 obj");
                    // Resources maps the name Im1 to object 4, and the page content is taken from
                    // object 5.
                    WriteLine("<< /Type /Page /Parent 2 0 R /Resources << /XObject << /Im1 4 0 R >> >>");
                    WriteLine($"/MediaBox [0 0 {pdfWidth} {pdfHeight}] /Contents 5 0 R >>");
                    WriteLine("endobj");

                    offsets.Add(pdfFile.Position);
                    WriteLine("4 0 obj");
                    // DCTDecode tells the reader the stream is JPEG data, so the encoded bytes are
                    // embedded unchanged. DeviceRGB with 8 bits per component matches the RGB24
                    // capture.
                    WriteLine($"<< /Type /XObject /Subtype /Image /Width {imgWidth} /Height {imgHeight} /ColorSpace /DeviceRGB");
                    WriteLine($"/BitsPerComponent 8 /Filter /DCTDecode /Length {imageLength} >>");
                    WriteLine("stream");
                    writer.Write(imageBytes, 0, imageBytes.Length);
                    // The newline before endstream falls outside the /Length count, which covers
                    // only the JPEG bytes.
                    WriteLine("\nendstream");
                    WriteLine("endobj");


                    offsets.Add(pdfFile.Position);
                    // Inside a q/Q save-restore pair, the cm matrix maps the image's unit square
                    // to drawWidth × drawHeight points at the offset. In the 16:9 example this is
                    // "q 842 0 0 474 0 0 cm /Im1 Do Q".
                    string streamContent = $"q {drawWidth} 0 0 {drawHeight} {xOffset} {yOffset} cm /Im1 Do Q";
                    byte[] streamBytes = System.Text.Encoding.ASCII.GetBytes(streamContent);

                    WriteLine("5 0 obj");
                    WriteLine($"<< /Length {streamBytes.Length} >>");
                    WriteLine("stream");
                    writer.Write(streamBytes, 0, streamBytes.Length);
                    WriteLine("\nendstream");
                    WriteLine("endobj");

                    // startxref must hold the byte offset of the "xref" keyword, so the position
                    // is read before that line is written.
                    long startxrefPos = pdfFile.Position;
                    WriteLine("xref");
                    // Entries 0 to 5: the mandatory free entry 0 plus one entry for each of the
                    // five objects.
                    WriteLine($"0 {offsets.Count + 1}");
                    // Every entry must be exactly 20 bytes: 10 digits, a space, 5 digits, a space,
                    // the type letter and a trailing space, then the newline added by WriteLine.
                    WriteLine("0000000000 65535 f ");
                    foreach (var offset in offsets)
                    {
                        // D10 zero-pads the byte offset to ten digits, so 9 becomes 0000000009.
                        WriteLine(offset.ToString("D10") + " 00000 n ");
                    }

                    WriteLine("trailer");
                    // /Size counts the free entry too, giving 6.
                    WriteLine($"<< /Size {offsets.Count + 1} /Root 1 0 R >>");
                    WriteLine("startxref");
                    WriteLine(startxrefPos.ToString());
                    WriteLine("%%EOF");
                }
            }

            // Delete the temporary image
            if (File.Exists(imagePath))
            {
                // The temp JPEG is deleted only after both writers have closed and the PDF is
                // complete.
                File.Delete(imagePath);
            }

            // On success the legend is re-enabled before export mode is exited.
            prompt.SendPrompt($"'{menuManager.ExportName}' saved successfully!", true, true);

            exportModeManager.legendGLG.enabled = true;
            menuManager.ExitExportMode();

            Debug.Log($"PDF generated: {pdfPath}");
            return true;

        }
        catch (System.Exception e)
        {
            // Export mode is left on failure as well.
            menuManager.ExitExportMode();
            Debug.LogError($"PDF generation failed: {e.Message}");

            if (prompt != null)
            {
                // Helpful feedback to the user specifically for the "in use" error
                if (e.Message.Contains("Sharing violation"))
                {
                    // The case is chosen by matching text in the exception message; any other
                    // message gets the generic notice.
                    prompt.SendPrompt($"Failed to save PDF: The file is currently in use (e.g., open in Acrobat). Please close it and try again.", false, true);
                }
                else
                {
                    prompt.SendPrompt($"PDF generation failed. Please try again.", false, true);
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Writes text such as "&lt;b&gt;20%:&lt;/b&gt; Capturing drawing..." as TextMeshPro rich text.
    /// It does nothing if no text field is assigned.
    /// </summary>
    void UpdateProgress(int percent, string message)
    {
        if (progressText != null)
        {
            progressText.text = $"<b>{percent}%:</b> {message}";
        }
    }
}
