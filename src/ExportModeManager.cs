using System.IO;
using SFB;
using UnityEngine;
using UnityEngine.UI;

public class ExportModeManager : MonoBehaviour
{
    [Header("Page")]
    public Vector2 AspectRatio = new Vector2(297f, 210f); // A4 landscape
    public RectTransform ExportWindow; // shows the camera's view at the page's aspect ratio
    public float WindowMargin = 100f; // screen pixels kept free around the window

    [Header("Overlay")]
    public GameObject ExportOverlay; // border, title block and legend laid over the page
    public GridLayoutGroup legendGLG;

    [Header("Logo")]
    public Image logoIcon;
    public Image logoToggleIcon;

    [Header("")]
    public bool isHovering; // pointer over the preview (not over a legend key): the wheel zooms the drawing

    void Update()
    {
        float scroll = Input.GetAxis("Mouse ScrollWheel");
        if (isHovering && scroll != 0f && FindFirstObjectByType<MenuManager>().ExportModeMenu.activeSelf)
        {
            FindFirstObjectByType<PanScript>().ZoomBy(scroll);
        }
    }

    public void InitExportModeNavigation()
    {
        FindFirstObjectByType<MenuManager>().contextTitle.SetActive(true);
        ConfigureExportWindow();
        isHovering = true;
    }

    // Largest window of the page's aspect ratio that fits the screen.
    public void ConfigureExportWindow()
    {
        float maxWidth = Screen.width - 2f * WindowMargin;
        float maxHeight = Screen.height - 2f * WindowMargin;
        float width = maxWidth;
        float height = width * AspectRatio.y / AspectRatio.x;
        if (height > maxHeight)
        {
            height = maxHeight;
            width = height * AspectRatio.x / AspectRatio.y;
        }
        ExportWindow.sizeDelta = new Vector2(width, height);
    }

    // Copies the export overlay onto the drawing so the camera capture holds it (a copy left by a cancelled
    // export is replaced); MenuManager.ExitExportMode removes the copy again.
    public void TransferOverlay()
    {
        legendGLG.enabled = false;
        MenuManager menuManager = FindFirstObjectByType<MenuManager>();
        foreach (Transform old in menuManager.DrawingOverlay.transform)
        {
            Destroy(old.gameObject);
        }
        menuManager.DrawingOverlay.SetActive(true);
        Instantiate(ExportOverlay, menuManager.DrawingOverlay.transform);
    }

    // The export button: the PDF is named after the drawing.
    public void ExportPDF()
    {
        FindFirstObjectByType<MenuManager>().ExportName = FindFirstObjectByType<DrawingManager>().FileName;
        FindFirstObjectByType<PDFExporter>().BeginPDF(AspectRatio);
    }

    // The logo button: a PNG or JPEG picture becomes the title block's logo and is kept for the next sessions.
    public void ChooseLogo()
    {
        string[] paths = StandaloneFileBrowser.OpenFilePanel("Select a Logo", "", "png,jpg,jpeg", false);
        if (paths == null || paths.Length == 0 || string.IsNullOrEmpty(paths[0]) || !File.Exists(paths[0]))
        {
            return;
        }
        Texture2D texture = new Texture2D(2, 2);
        if (!texture.LoadImage(File.ReadAllBytes(paths[0])))
        {
            return;
        }
        Sprite logo = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
        logo.name = Path.GetFileNameWithoutExtension(paths[0]);
        logoIcon.sprite = logo;
        logoToggleIcon.sprite = logo;
        FindFirstObjectByType<MenuManager>().SaveLogo();
    }
}
