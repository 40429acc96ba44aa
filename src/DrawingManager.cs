using UnityEngine;
using UnityEngine.UI;

public class DrawingManager : MonoBehaviour
{
    [Header("Drawing")]
    public GameObject Drawing; // root object of this drawing
    public string FileName = "";
    public string FilePath = "";
    public bool isDefault => string.IsNullOrEmpty(FileName) || FileName == "Untitled"; // the drawing still has the default name

    [Header("Reference Image")]
    public RawImage overlayImage; // the reference image under the drawing

    // The grid size is the grid's own number of squares, so saves always see the current grid.
    public float GridSize
    {
        get { return FindFirstObjectByType<GridManager>().SquaresY; }
        set { FindFirstObjectByType<GridManager>().SquaresY = value; }
    }

    public void GetDrawingInfo()
    {
        FileName = Drawing.name;
    }

    public Vector3 GetImageScale()
    {
        return overlayImage.rectTransform.localScale;
    }

    public Vector3 GetImageRotation()
    {
        return overlayImage.rectTransform.localRotation.eulerAngles;
    }

    // Size (x, y) and position (z, w) of the reference image.
    public Vector4 GetBgRectSize()
    {
        RectTransform rt = overlayImage.rectTransform;
        return new Vector4(rt.sizeDelta.x, rt.sizeDelta.y, rt.anchoredPosition.x, rt.anchoredPosition.y);
    }

    public void SetBgRectSize(Vector4 rectSize)
    {
        RectTransform rt = overlayImage.rectTransform;
        rt.sizeDelta = new Vector2(rectSize.x, rectSize.y);
        rt.anchoredPosition = new Vector2(rectSize.z, rectSize.w);
    }

    public Vector2 GetUV_XY()
    {
        return new Vector2(overlayImage.uvRect.x, overlayImage.uvRect.y);
    }

    public Vector2 GetUV_WH()
    {
        return new Vector2(overlayImage.uvRect.width, overlayImage.uvRect.height);
    }

    public void SetUV(Vector2 xy, Vector2 wh)
    {
        overlayImage.uvRect = new Rect(xy.x, xy.y, wh.x, wh.y);
    }

    public void SetImageProperties(Vector3 scale)
    {
        overlayImage.rectTransform.localScale = scale;

        // A negative scale is a flip: keep the overlay editor in step with it.
        OverlaySettings overlaySettings = FindFirstObjectByType<OverlaySettings>();
        overlaySettings.isFlippedHorizontally = scale.x < 0;
        overlaySettings.isFlippedVertically = scale.y < 0;
    }

    public void SetImageRotation(Vector3 rotation)
    {
        overlayImage.rectTransform.localRotation = Quaternion.Euler(rotation);
    }
}
