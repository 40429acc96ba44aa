using System.Collections.Generic;
using UnityEngine;

public class TitleBlockScript : MonoBehaviour
{
    [Header("")]
    public GameObject TitleblockParent;
    public GameObject BlockPrefab; // a row with a BlockScript
    public GameObject LegendBlock; // the legend, a child of TitleblockParent tagged "Legend"

    [Header("")]
    public List<GameObject> blocks = new List<GameObject>();
    public bool isEditing; // a row's field is being edited

    // Adds an empty row next to the given one (above it on the page).
    public void AddBlock(GameObject block)
    {
        GameObject newBlock = Instantiate(BlockPrefab, TitleblockParent.transform);
        blocks.Insert(blocks.IndexOf(block) + 1, newBlock);
        Repositionblocks();
    }

    // Adds a row with the given texts; with keepLegendLast the legend is (re)placed after it.
    public void ImportBlock(string header, string content, bool keepLegendLast)
    {
        GameObject newBlock = Instantiate(BlockPrefab, TitleblockParent.transform);
        BlockScript blockScript = newBlock.GetComponent<BlockScript>();
        blockScript.HeaderText.text = header;
        blockScript.ContentText.text = content;

        int legendIndex = blocks.IndexOf(LegendBlock);
        blocks.Insert(legendIndex < 0 ? blocks.Count : legendIndex, newBlock);

        if (keepLegendLast)
        {
            AddLegend();
        }
        else
        {
            Repositionblocks();
        }
    }

    public void AddLegend()
    {
        blocks.Remove(LegendBlock);
        blocks.Add(LegendBlock);
        LegendBlock.SetActive(true);
        Repositionblocks();
    }

    // Removes every row; the legend only leaves the list.
    public void DestroyBlocks()
    {
        foreach (GameObject block in blocks)
        {
            if (block != LegendBlock)
            {
                Destroy(block);
            }
        }
        blocks.Clear();
    }

    // Hides the manage menus of all rows except the given one.
    public void HideAllExcept(GameObject prompt)
    {
        foreach (GameObject block in blocks)
        {
            BlockScript blockScript = block.GetComponent<BlockScript>();
            if (blockScript != null && blockScript.ManageBlockMenu != prompt)
            {
                blockScript.ManageBlockMenu.SetActive(false);
            }
        }
    }

    // Stacks the rows upward from the bottom of the page in list order, so the legend (last) is on top and
    // a new row goes just above the one it was added from (BlockScript's Tab goes down the list).
    public void Repositionblocks()
    {
        float y = 0f;
        for (int i = 0; i < blocks.Count; i++)
        {
            RectTransform block = blocks[i].GetComponent<RectTransform>();
            block.SetSiblingIndex(i);
            block.localPosition = new Vector3(block.localPosition.x, y + block.sizeDelta.y * block.pivot.y, block.localPosition.z);
            y += block.sizeDelta.y;
        }
    }
}
