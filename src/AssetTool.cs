/*
 * Places one foliage image, a bush or a tree, under foliageParent. The image follows the grid
 * cursor until a left click on the pen canvas keeps it or Return discards it. Either way, Finish
 * ends the placement and tells the toolbar to leave edit focus. Start must run first, since
 * placement reads the SaveManager and GridManager it finds.
 */
using UnityEngine;
using UnityEngine.UI;

public class AssetTool : MonoBehaviour
{
    public GameObject foliageParent;
    public bool isbush;

    private GameObject placing;
    private GridManager grid;
    private PenCanvas pencanvas;
    private SaveManager saveManager;
    private Toolbar toolbar;

    public void Start()
    {
        grid = FindFirstObjectByType<GridManager>();
        pencanvas = FindFirstObjectByType<PenCanvas>();
        saveManager = FindFirstObjectByType<SaveManager>();
        toolbar = FindFirstObjectByType<Toolbar>();
        pencanvas.OnPenCanvasLeftClickEvent += Place;
    }

    private void OnDestroy()
    {
        if (pencanvas != null)
        {
            pencanvas.OnPenCanvasLeftClickEvent -= Place;
        }
    }

    public void AddBush()
    {
        StartPlacing("Bush", saveManager.BushSprite);
    }

    public void AddTree()
    {
        StartPlacing("Tree", saveManager.TreeSprite);
    }

    private void StartPlacing(string assetName, Sprite sprite)
    {
        // Starting a new placement discards one that is still following the cursor.
        if (placing != null)
        {
            Destroy(placing);
        }
        placing = Instantiate(saveManager.AssetPrefab, grid.cursor.transform.position, Quaternion.identity, foliageParent.transform);
        placing.name = assetName;
        Image image = placing.GetComponent<Image>();
        image.sprite = sprite;
        // The image ignores raycasts while it is being placed; Place turns them back on once the
        // asset is kept.
        image.raycastTarget = false;
        // This is set for trees too; Finish clears it.
        isbush = true;
    }

    public void Update()
    {
        if (placing == null)
        {
            return;
        }
        Vector3 position = grid.cursor.transform.position;
        position.z = 0;
        placing.transform.position = position;
        if (Input.GetKeyDown(KeyCode.Return))
        {
            Destroy(placing);
            Finish();
        }
    }

    private void Place()
    {
        if (placing == null)
        {
            return;
        }
        placing.GetComponent<Image>().raycastTarget = true;
        saveManager.hasUnsavedChanges = true;
        Finish();
    }

    private void Finish()
    {
        placing = null;
        isbush = false;
        toolbar.EditFocusExit();
    }
}
