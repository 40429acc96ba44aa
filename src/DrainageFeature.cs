/*
 * Places ACO drains. SelectAco arms the drainage tool for an "Aco" fitting on a storm line.
 * PlaceAco spawns the prefab, activates, tags and styles its point, and returns that point for the
 * line to join.
 */
using UnityEngine;

public class DrainageFeature : MonoBehaviour
{
    [Header("Aco Drain")]
    public GameObject AcoPrefab;

    private DrainageTool draintool;

    public void Start()
    {
        draintool = FindFirstObjectByType<DrainageTool>();
    }

    public void SelectAco()
    {
        draintool.AddFitting("Aco", true);
    }

    public ChamberProperties PlaceAco(Vector3 position, Transform parent)
    {
        DrainScript drain = Instantiate(AcoPrefab, position, Quaternion.identity, parent).GetComponent<DrainScript>();
        drain.Point.SetActive(true);
        drain.Point.tag = "Aco";
        drain.Dot.DrainPointStlye();
        return drain.Dot;
    }
}
