/*
 * Each frame, stacks ContentParent's active children downward in sibling order, each one placed
 * its height below the last; inactive children leave no gap.
 */
using UnityEngine;

public class StackSorter : MonoBehaviour
{
    public GameObject ContentParent;

    void Update()
    {
        float y = 0f;
        foreach (Transform child in ContentParent.transform)
        {
            if (!child.gameObject.activeSelf)
            {
                continue;
            }
            child.localPosition = new Vector3(child.localPosition.x, -y, child.localPosition.z);
            y += child.GetComponent<RectTransform>().sizeDelta.y;
        }
    }
}
