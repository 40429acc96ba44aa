using UnityEngine;
using UnityEngine.UI;

public class CursorManager : MonoBehaviour
{
    [Header("Pointer Textures")]
    public Texture2D MoveTexture;
    public Texture2D AddTexture;
    public Texture2D ZoomTexture;
    public Texture2D CircleTexture;
    public Texture2D bluePoint;
    public Texture2D Scale0; // resize arrows at 0°, 45°, 90° and 135°
    public Texture2D Scale45;
    public Texture2D Scale90;
    public Texture2D Scale135;

    [Header("")]
    public bool isDefault = true; // the pointer is the system arrow

    public void Default()
    {
        SetPointer(null);
    }

    public void Move()
    {
        SetPointer(MoveTexture);
    }

    public void AddMode()
    {
        SetPointer(AddTexture);
    }

    public void Zoom()
    {
        SetPointer(ZoomTexture);
    }

    public void Circle()
    {
        SetPointer(CircleTexture);
    }

    // Resize arrow closest to the given angle in degrees.
    public void scaleCursor(float angle)
    {
        int index = Mathf.RoundToInt(angle / 45f) % 4;
        if (index < 0)
        {
            index += 4;
        }
        SetPointer(new[] { Scale0, Scale45, Scale90, Scale135 }[index]);
    }

    // Shows the texture on the grid cursor at the given size; the pointer goes back to the arrow
    // or takes the same texture.
    public void SetGridCursor(Texture2D texture, bool defaultPointer, float size, bool texturePointer)
    {
        GameObject gridCursor = FindFirstObjectByType<GridManager>().cursor;
        gridCursor.GetComponent<RawImage>().texture = texture;
        gridCursor.GetComponent<RectTransform>().sizeDelta = new Vector2(size, size);

        if (defaultPointer)
        {
            Default();
        }
        if (texturePointer)
        {
            SetPointer(texture);
        }
    }

    private void SetPointer(Texture2D texture)
    {
        isDefault = texture == null;
        Vector2 hotspot = isDefault ? Vector2.zero : new Vector2(texture.width / 2f, texture.height / 2f);
        Cursor.SetCursor(texture, hotspot, CursorMode.Auto);
    }
}
