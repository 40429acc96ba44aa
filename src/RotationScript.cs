using UnityEngine;

public class RotationScript : MonoBehaviour
{
    private GridManager grid;
    private PanScript panscript;
    private SaveManager saveManager;
    private bool isRotating;

    public void Start()
    {
        grid = FindFirstObjectByType<GridManager>();
        panscript = FindFirstObjectByType<PanScript>();
        saveManager = FindFirstObjectByType<SaveManager>();
    }

    // Pressed on the rotate handle: the object turns so the handle (above it) follows the cursor
    public void EnableRotate()
    {
        isRotating = true;
        panscript.InteractingObj = gameObject;
        saveManager.hasUnsavedChanges = true;
    }

    public void DisableRotate()
    {
        // Only a rotation's own hold is released: the scale handles call this while they hold the pointer.
        if (isRotating && panscript.InteractingObj == gameObject)
        {
            panscript.InteractingObj = null;
        }
        isRotating = false;
    }

    public void Update()
    {
        if (!isRotating)
        {
            return;
        }
        Vector3 direction = grid.cursor.transform.position - transform.position;
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90f;
        transform.rotation = Quaternion.Euler(0, 0, angle);
        if (Input.GetMouseButtonUp(0))
        {
            DisableRotate();
        }
    }
}
