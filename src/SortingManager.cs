using UnityEngine;

public class SortingManager : MonoBehaviour
{
    public static SortingManager Instance { get; private set; }

    [Header("Current Sorting Layer Index")] //Keeps track of the sorting layer that would be attributed to the next UI element spawned.
    public int currentSortingOrder;

    private void Awake()
    {
        // Any later copy destroys its whole GameObject; the first instance survives scene loads.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    // Returns the next available sorting order and increments the counter
    public int GetNextSortingOrder()
    {
        // The value is returned before incrementing, so the first call yields the starting value.
        int order = currentSortingOrder;
        currentSortingOrder++;
        return order;
    }

    // Sets the current sorting order manually
    public void SetSortingOrder(int value, string caller = null)
    {
        // A lower value makes later calls reuse orders already handed out.
        currentSortingOrder = value;
        if (!string.IsNullOrEmpty(caller))
        {
            Debug.Log($"[SortingManager] Sorting order manually set to {value} by {caller}");
        }
    }

    public int PeekSortingOrder()
    {
        // Reads without consuming an order.
        return currentSortingOrder;
    }
}
