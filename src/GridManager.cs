using UnityEngine;
using UnityEngine.UI;

public class GridManager : MonoBehaviour
{
    // Texture offsets that put the square grid's lines and the dot grid's dots on the snap points.
    public static readonly Vector2 Offset_SquareGrid = Vector2.zero;
    public static readonly Vector2 Offset_DotGrid = new Vector2(0.5f, 0.5f);

    [Header("Grid")]
    public float SquaresY = 200f; // number of squares over the grid's height
    public bool GridState = true; // grid shown
    public bool GridSnap = true;
    public bool GridGuide = true;
    public bool isSqaure = true;
    public bool isDot;
    public float GuideEvery = 10f; // squares between two guide lines

    [Header("Objects")]
    public Renderer mshrenderer; // the grid quad
    public GameObject GridLines; // the snap guide lines
    public GameObject cursor; // follows the mouse in drawing coordinates
    public RawImage overlayImage; // reference image under the drawing

    [Header("")]
    public Vector3 worldPosition; // the mouse in world space

    private float squareSize;
    private bool snapToSquare; // snap to the middle of squares instead of their corners
    private Vector2 textureOffset = Offset_SquareGrid;

    void Awake()
    {
        mshrenderer = GetComponent<Renderer>();
    }

    void Start()
    {
        SetGridSquares();
        UpdateGrid();
        AddGridPoints();
    }

    void Update()
    {
        worldPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        Vector3 local = cursor.transform.parent.InverseTransformPoint(worldPosition);
        if (GridSnap)
        {
            local.x = Snap(local.x, transform.localPosition.x);
            local.y = Snap(local.y, transform.localPosition.y);
        }
        cursor.transform.localPosition = new Vector3(local.x, local.y, 0f);
    }

    private float Snap(float value, float origin)
    {
        float squares = (value - origin) / squareSize;
        if (snapToSquare)
        {
            return origin + (Mathf.Round(squares - 0.5f) + 0.5f) * squareSize;
        }
        return origin + Mathf.Round(squares) * squareSize;
    }

    public void SnapOn()
    {
        GridSnap = true;
    }

    public void SnapOFF()
    {
        GridSnap = false;
    }

    public void SnapToSquareMode()
    {
        snapToSquare = true;
    }

    public void DefaultSnapMode()
    {
        snapToSquare = false;
    }

    // Shows or hides the grid; the guide lines go with it on a square grid.
    public void ToggleGrid()
    {
        mshrenderer.enabled = !mshrenderer.enabled;
        GridState = mshrenderer.enabled;
        GridLines.SetActive(GridState && isSqaure);
        GridGuide = GridLines.activeSelf;
    }

    public void ToggleGuide()
    {
        GridLines.SetActive(GridGuide);
    }

    // Applies GridState, GridGuide and GridSnap as set from a loaded drawing.
    public void LoadSettings()
    {
        mshrenderer.enabled = GridState;
        GridLines.SetActive(GridState && GridGuide && isSqaure);
    }

    public void SetGridSquares()
    {
        squareSize = transform.localScale.y / SquaresY;
    }

    // Tiles the grid texture so one tile is one square.
    public void UpdateGrid()
    {
        float aspect = transform.localScale.x / transform.localScale.y;
        mshrenderer.material.mainTextureScale = new Vector2(SquaresY * aspect, SquaresY);
        mshrenderer.material.mainTextureOffset = textureOffset;
    }

    // Tiles the guide lines over the grid points, one line every GuideEvery squares.
    public void AddGridPoints()
    {
        float aspect = transform.localScale.x / transform.localScale.y;
        float lines = SquaresY / GuideEvery;
        GridLines.GetComponent<Renderer>().material.mainTextureScale = new Vector2(lines * aspect, lines);
    }

    public void ApplyTextureOffset(Vector2 offset)
    {
        textureOffset = offset;
        mshrenderer.material.mainTextureOffset = offset;
    }

    public void AddOverlayToBG(Sprite overlay)
    {
        overlayImage.texture = overlay.texture;
        overlayImage.gameObject.SetActive(true);
    }

    public void RemoveOverlay()
    {
        overlayImage.texture = null;
        overlayImage.gameObject.SetActive(false);
    }
}
