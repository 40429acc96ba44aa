/*
 * Renders the first page of a PDF into a Unity texture through the native PDFium library.
 * ConvertPDFToTextureCoroutine initialises PDFium, loads the document and page 0, and derives a
 * pixel size from the page size in points and a DPI, capped to a texture limit. It renders into a
 * BGRA bitmap, then yields to ConvertBitmapToTextureCoroutine, which copies, flips and reorders
 * the pixels into an RGBA32 Texture2D for the callback. Every failure passes null to the callback
 * and releases the native handles created so far, in reverse order of creation. Progress is shown
 * through ProgressPrompt between frames.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;
using SFB;

public class PDFImporter
{
    // Optional safety cap, many PDFs print at 300 dpi+
    private const int PreferredMaxTextureSize = 4096;

    public static ProgressPrompt Instance { get; private set; }

    #region PDFium Imports

    /// <summary>
    /// Native entry points in the "pdfium" library. Documents, pages and bitmaps are returned as
    /// IntPtr handles, where zero means failure.
    /// </summary>
    [DllImport("pdfium")]
    private static extern void FPDF_InitLibrary();

    [DllImport("pdfium")]
    private static extern void FPDF_DestroyLibrary();

    /// <summary>
    /// The path is marshalled as UTF-8. IntPtr.Zero passes a null password.
    /// </summary>
    [DllImport("pdfium")]
    private static extern IntPtr FPDF_LoadDocument([MarshalAs(UnmanagedType.LPUTF8Str)] string file_path, IntPtr password);

    [DllImport("pdfium")]
    private static extern IntPtr FPDF_LoadPage(IntPtr document, int page_index);

    [DllImport("pdfium")]
    private static extern void FPDF_ClosePage(IntPtr page);

    [DllImport("pdfium")]
    private static extern void FPDF_CloseDocument(IntPtr document);

    [DllImport("pdfium")]
    private static extern float FPDF_GetPageWidth(IntPtr page);

    [DllImport("pdfium")]
    private static extern float FPDF_GetPageHeight(IntPtr page);

    /// <summary>
    /// An alpha argument of 1 makes the bitmap four bytes per pixel in BGRA order, which the
    /// conversion below relies on.
    /// </summary>
    [DllImport("pdfium")]
    private static extern IntPtr FPDFBitmap_Create(int width, int height, int alpha);

    [DllImport("pdfium")]
    private static extern void FPDFBitmap_Destroy(IntPtr bitmap);

    [DllImport("pdfium")]
    private static extern void FPDF_RenderPageBitmap(
        IntPtr bitmap,
        IntPtr page,
        int start_x,
        int start_y,
        int size_x,
        int size_y,
        int rotate,
        int flags);

    [DllImport("pdfium")]
    private static extern IntPtr FPDFBitmap_GetBuffer(IntPtr bitmap);

    [DllImport("pdfium")]
    private static extern int FPDFPage_GetRotation(IntPtr page);

    /// <summary>
    /// Used only when the loaded page reports an unusable width or height.
    /// </summary>
    [DllImport("pdfium")]
    private static extern bool FPDF_GetPageSizeByIndex(
        IntPtr document,
        int page_index,
        out double width,
        out double height);

    #endregion

    #region Helpers

    /// <summary>
    /// Sends a message to the first MessagePromptScript in the scene, if one exists.
    /// </summary>
    private static void LogProgress(string message)
    {
        MessagePromptScript message_prompt = MonoBehaviour.FindFirstObjectByType<MessagePromptScript>();
        if (message_prompt != null)
        {
            message_prompt.SendPrompt(message, true, true);
        }
    }

    /// <summary>
    /// Converts only page 0. The callback receives the texture on success or null on any failure.
    /// The coroutine must run to the end so the native handles are released after the texture is
    /// built.
    /// </summary>
    public static IEnumerator ConvertPDFToTextureCoroutine(string pdfPath, int dpi = 300, bool highQuality = false, Action<Texture2D> callback = null)
    {
        if (!File.Exists(pdfPath))
        {
            ProgressPrompt.Instance.Show("PDF file not found.", 0f, "<b>0%</b>");
            callback?.Invoke(null);
            yield break;
        }

        ProgressPrompt.Instance.Show("Starting PDF conversion...", 0f, "<b>0%</b>");

        // ---------------- Init and Load ----------------
        FPDF_InitLibrary();

        yield return null;

        ProgressPrompt.Instance.UpdateProgress(0.1f, "Loading PDF document... <b>10%</b>");
        // The document is loaded only after FPDF_InitLibrary; each later exit must pair it with
        // FPDF_DestroyLibrary.
        IntPtr pdfDoc = FPDF_LoadDocument(pdfPath, IntPtr.Zero);
        if (pdfDoc == IntPtr.Zero)
        {
            ProgressPrompt.Instance.UpdateProgress(0.1f, "Unable to load PDF document. <b>10%</b>");
            FPDF_DestroyLibrary();
            callback?.Invoke(null);
            yield break;
        }

        yield return null;

        ProgressPrompt.Instance.UpdateProgress(0.2f, "PDF document loaded. <b>20%</b>");
        // Only the first page (index 0) is ever loaded.
        IntPtr pdfPage = FPDF_LoadPage(pdfDoc, 0);
        if (pdfPage == IntPtr.Zero)
        {
            ProgressPrompt.Instance.UpdateProgress(0.2f, "Unable to load first page. <b>20%</b>");
            FPDF_CloseDocument(pdfDoc);
            FPDF_DestroyLibrary();
            callback?.Invoke(null);
            yield break;
        }

        yield return null;
        ProgressPrompt.Instance.UpdateProgress(0.3f, "PDF page loaded. <b>30%</b>");

        // ---------------- Size ----------------
        float pageWidth = FPDF_GetPageWidth(pdfPage);
        float pageHeight = FPDF_GetPageHeight(pdfPage);

        // Sizes are in points (1/72 inch), so 1 point or less is treated as unusable. The fallback
        // of 612×792 is US Letter, 8.5×11 inches at 72 points per inch.
        if (pageWidth <= 1f || pageHeight <= 1f)
        {
            ProgressPrompt.Instance.UpdateProgress(0.3f, "Determining page size... <b>30%</b>");
            if (FPDF_GetPageSizeByIndex(pdfDoc, 0, out double w, out double h))
            {
                pageWidth = (float)w;
                pageHeight = (float)h;
            }
            else
            {
                // Fallback letter
                pageWidth = 612f;
                pageHeight = 792f;
            }
        }

        yield return null;
        ProgressPrompt.Instance.UpdateProgress(0.35f, "Applying PDF dimensions... <b>35%</b>");
        yield return null;

        // Rotation in degrees
        int rotationDegrees = FPDFPage_GetRotation(pdfPage) * 90;
        // PDFium reports rotation in quarter turns (0 to 3). The value is only shown to the user,
        // since rendering below passes 0.
        ProgressPrompt.Instance.UpdateProgress(0.4f, $"Detected page rotation: {rotationDegrees}°. <b>40%</b>");
        yield return null;

        if (highQuality)
        {
            // With the default 300 DPI, high quality gives round(300 × 2.5) = 750.
            dpi = Mathf.RoundToInt(dpi * 2.5f);
            ProgressPrompt.Instance.UpdateProgress(0.4f, $"High quality mode enabled. DPI increased to {dpi}. <b>40%</b>");
            yield return null;
        }

        // ---------------- Compute render size ----------------
        int renderWidth = Mathf.Max(1, Mathf.RoundToInt(pageWidth * dpi / 72f));
        // Pixels = points × DPI / 72, at least 1. A Letter page at 300 DPI gives 2550×3300.
        int renderHeight = Mathf.Max(1, Mathf.RoundToInt(pageHeight * dpi / 72f));
        int safeMax = Mathf.Min(SystemInfo.maxTextureSize, PreferredMaxTextureSize);

        if (renderWidth > safeMax || renderHeight > safeMax)
        {
            // One factor for both sides keeps the ratio. For example, Letter at 750 DPI is
            // 6375×8250, and min(4096/6375, 4096/8250) ≈ 0.4965 gives 3165×4096.
            float scaleFactor = Mathf.Min((float)safeMax / renderWidth, (float)safeMax / renderHeight);
            renderWidth = Mathf.RoundToInt(renderWidth * scaleFactor);
            renderHeight = Mathf.RoundToInt(renderHeight * scaleFactor);
        }

        ProgressPrompt.Instance.UpdateProgress(0.45f, $"Calculated image size: {renderWidth} x {renderHeight}. <b>45%</b>");
        yield return null;

        // ---------------- Render ----------------
        ProgressPrompt.Instance.UpdateProgress(0.55f, "Creating image bitmap... <b>55%</b>");
        IntPtr bitmap = FPDFBitmap_Create(renderWidth, renderHeight, 1);
        if (bitmap == IntPtr.Zero)
        {
            ProgressPrompt.Instance.UpdateProgress(0.55f, "Failed to create image bitmap. <b>55%</b>");
            FPDF_ClosePage(pdfPage);
            FPDF_CloseDocument(pdfDoc);
            FPDF_DestroyLibrary();
            callback?.Invoke(null);
            yield break;
        }

        yield return null;
        ProgressPrompt.Instance.UpdateProgress(0.65f, "Rendering PDF to image... <b>65%</b>");
        FPDF_RenderPageBitmap(bitmap, pdfPage, 0, 0, renderWidth, renderHeight, 0, 0); // pdfium applies the page's own rotation

        yield return null;
        ProgressPrompt.Instance.UpdateProgress(0.7f, "Rendering complete. <b>70%</b>");
        yield return null;

        // ---------------- Convert to texture ----------------
        yield return ConvertBitmapToTextureCoroutine(
            bitmap,
            renderWidth,
            renderHeight,
            delegate (Texture2D tex) { callback?.Invoke(tex); });

        // Runs only after the conversion coroutine has finished and invoked the callback.
        ProgressPrompt.Instance.UpdateProgress(1.0f, "PDF conversion complete. <b>100%</b>");

        // ---------------- Cleanup ----------------
        FPDFBitmap_Destroy(bitmap);
        // The bitmap is freed only after the conversion coroutine has copied its buffer, then the
        // page, the document and the library are released.
        FPDF_ClosePage(pdfPage);
        FPDF_CloseDocument(pdfDoc);
        FPDF_DestroyLibrary();
    }

    /// <summary>
    /// Reads the bitmap's pixel buffer, turns it into a bottom-up RGBA32 texture, passes the
    /// texture to the callback, and hides the progress prompt half a second later.
    /// </summary>
    private static IEnumerator ConvertBitmapToTextureCoroutine(IntPtr bitmap, int width, int height, Action<Texture2D> callback)
    {
        // Assumes tightly packed rows of width × 4 bytes; a 2550×3300 page needs 33,660,000 bytes.
        int bufferSize = width * height * 4;
        byte[] pixelData = new byte[bufferSize];

        IntPtr buffer = FPDFBitmap_GetBuffer(bitmap);
        if (buffer == IntPtr.Zero)
        {
            ProgressPrompt.SafeShow("Failed to retrieve image data.", 0f, "<b>0%</b>");
            callback?.Invoke(null);
            yield break;
        }

        // Copies the native pixels into a managed array before any frame is yielded.
        Marshal.Copy(buffer, pixelData, 0, bufferSize);

        ProgressPrompt.SafeShow("Extracting image from PDF...", 0f, "<b>0%</b>");

        // Flip vertically and convert BGRA to RGBA
        byte[] flippedData = new byte[bufferSize];
        // Process in chunks to avoid freezing
        int chunkSize = (height < 1000) ? 10 : (height < 3000) ? 20 : 50;

        // Yields once every chunkSize rows. A height of 3300 uses chunks of 50 and yields 66
        // times.
        for (int y = 0; y < height; y++)
        {
            // PDFium rows run top to bottom, while Unity's raw texture data starts at the bottom
            // row. So output row y comes from source row height-1-y; with a height of 3300, output
            // row 0 reads source row 3299.
            int srcY = (height - 1 - y) * width * 4;
            int dstY = y * width * 4;

            for (int x = 0; x < width; x++)
            {
                int srcIndex = srcY + (x * 4);
                int dstIndex = dstY + (x * 4);

                flippedData[dstIndex] = pixelData[srcIndex + 2];     // B to R
                flippedData[dstIndex + 1] = pixelData[srcIndex + 1]; // G stays
                flippedData[dstIndex + 2] = pixelData[srcIndex];     // R to B
                flippedData[dstIndex + 3] = pixelData[srcIndex + 3]; // A stays
            }

            // Update progress periodically
            if (y % chunkSize == 0)
            {
                // The fraction is taken against the last row index, so it reaches 1.0 only on the
                // final row.
                float progressPercent = (float)y / (height - 1);
                int percent = Mathf.RoundToInt(progressPercent * 100f);
                ProgressPrompt.SafeUpdate(progressPercent, $"<b>{percent}%</b> extracting image...");
                yield return null;
            }
        }

        Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        // flippedData holds exactly width × height × 4 bytes, the size LoadRawTextureData expects
        // for an uncompressed RGBA32 texture without mipmaps.
        texture.LoadRawTextureData(flippedData);
        texture.Apply();

        ProgressPrompt.SafeUpdate(1f, $"<b>100%</b> extraction complete.");

        // The texture is handed over before the pause, so the caller can use it while "100%" is
        // still showing.
        callback?.Invoke(texture);
        yield return new WaitForSeconds(0.5f);
        ProgressPrompt.Instance.Hide();
    }
}
#endregion
