/*
 * Drives one editable row in a parent TitleBlockScript's list of blocks. It resizes the row to fit
 * its content text, moves focus with Tab and Shift+Tab between its own header and content fields
 * and on to other rows, and passes add, remove and editing-state calls to the parent. Start must
 * run before the other members, because all of them except AdjustRow reach the parent through the
 * cached titleblockscript. Each frame, Update shows the content placeholder only while the content
 * is blank.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BlockScript : MonoBehaviour
{
    [Header("")]
    public GameObject ManageBlockMenu;
    [Header("")]
    public TMP_InputField HeaderText;
    public TMP_InputField ContentText;
    public RectTransform rect;
    /// <summary>
    /// Cached by Start and null until then.
    /// </summary>
    private TitleBlockScript titleblockscript;

    public void Start()
    {
        this.titleblockscript = this.GetComponentInParent<TitleBlockScript>();
    }

    public void AddBlock(GameObject block)
    {
        // Caps the parent list at eight blocks and ignores a null block.
        if (block != null && this.titleblockscript.blocks.Count < 8)
            this.titleblockscript.AddBlock(block);
    }

    public void HideOtherPrompt(GameObject Prompt) => this.titleblockscript.HideAllExcept(Prompt);

    public void RemoveBlock(GameObject block)
    {
        // Removal always leaves at least one block, and never leaves a lone Legend-tagged block.
        // At count 1 nothing happens, at count 2 with a Legend block nothing happens, and at count
        // 3 the block is removed.
        if (this.titleblockscript.blocks.Count < 2 || this.titleblockscript.blocks.Count == 2 && this.titleblockscript.blocks.Any(b => b.CompareTag("Legend")))
            return;
        // The block leaves the list before repositioning so that only the remaining blocks are
        // laid out.
        this.titleblockscript.blocks.Remove(block);
        this.titleblockscript.Repositionblocks();
        Object.Destroy(block);
    }

    public void AdjustRow()
    {
        // The preferred text height plus one font size plus 14 of padding, floored at 30. For
        // example, a preferred height of 40 at font size 16 gives 70.
        float textHeight = this.ContentText.textComponent.GetPreferredValues().y + this.ContentText.textComponent.fontSize + 14f;
        float previousHeight = this.rect.sizeDelta.y;
        float rowHeight = Mathf.Max(textHeight, 30f);
        this.rect.sizeDelta = new Vector2(80f, rowHeight);
        RectTransform textRect = this.ContentText.textComponent.gameObject.GetComponent<RectTransform>();
        // Zero offsets stretch the text area to fill the resized row.
        textRect.offsetMin = new Vector2(0.0f, 0.0f);
        textRect.offsetMax = new Vector2(0.0f, 0.0f);
        // The other blocks are laid out again only when the height actually changed.
        if (previousHeight == rowHeight)
            return;
        TitleBlockScript titleBlock = this.GetComponentInParent<TitleBlockScript>();
        if (titleBlock == null)
            return;
        titleBlock.Repositionblocks();
    }

    public void Update()
    {
        // While either field is focused, holding Return or Backspace refits the row every frame.
        if (this.ContentText != null && (this.HeaderText.isFocused || this.ContentText.isFocused))
        {
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                // Shift+Tab moves from content to header, or from the header out through
                // PreviousBlockField. Plain Tab moves from header to content, or from content
                // through NextblockField.
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    if (!this.HeaderText.isFocused)
                    {
                        this.ContentText.DeactivateInputField(false);
                        if (string.IsNullOrWhiteSpace(this.ContentText.text))
                        {
                            this.ContentText.text = string.Empty;
                            this.ContentText.placeholder.enabled = true;
                        }
                        else
                            this.ContentText.placeholder.enabled = false;
                        this.HeaderText.ActivateInputField();
                    }
                    else
                        this.PreviousBlockField();
                }
                else if (!this.ContentText.isFocused)
                {
                    this.HeaderText.DeactivateInputField(false);
                    this.ContentText.ActivateInputField();
                    if (string.IsNullOrWhiteSpace(this.ContentText.text))
                    {
                        this.ContentText.text = string.Empty;
                        this.ContentText.placeholder.enabled = true;
                    }
                    else
                        this.ContentText.placeholder.enabled = false;
                }
                else
                    this.NextblockField();
                // Skips the placeholder refresh below for this frame.
                return;
            }
            else if (Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.Backspace))
                this.AdjustRow();
        }
        if (this.ContentText == null || this.ContentText.placeholder == null)
            return;
        // Blank or whitespace-only content is cleared so the placeholder shows in its place.
        if (string.IsNullOrWhiteSpace(this.ContentText.text))
        {
            this.ContentText.text = string.Empty;
            this.ContentText.placeholder.enabled = true;
        }
        else
            this.ContentText.placeholder.enabled = false;
    }

    private void NextblockField()
    {
        this.ContentText.DeactivateInputField(false);
        if (this.ContentText.text == string.Empty)
            this.ContentText.placeholder.enabled = true;
        else
            this.ContentText.placeholder.enabled = false;
        int currentIndex = this.titleblockscript.blocks.IndexOf(this.gameObject);
        // Steps to the previous index and wraps around. Index 0 jumps to the second-to-last entry
        // instead. With 5 blocks, index 3 goes to 2 and index 0 goes to 3.
        int targetIndex = (currentIndex - 1 + this.titleblockscript.blocks.Count) % this.titleblockscript.blocks.Count;
        if (currentIndex == 0)
            targetIndex = this.titleblockscript.blocks.IndexOf(this.titleblockscript.blocks[this.titleblockscript.blocks.Count - 2]);
        Debug.Log(currentIndex);
        BlockScript targetBlock = this.titleblockscript.blocks[targetIndex].GetComponent<BlockScript>();
        if (targetBlock == null)
            return;
        targetBlock.HeaderText.ActivateInputField();
    }

    public void PreviousBlockField()
    {
        this.HeaderText.DeactivateInputField(false);
        int currentIndex = this.titleblockscript.blocks.IndexOf(this.gameObject);
        // Steps to the next index and wraps around. The second-to-last entry jumps to index 0.
        // With 5 blocks, index 1 goes to 2 and index 3 goes to 0.
        int targetIndex = (currentIndex + 1 + this.titleblockscript.blocks.Count) % this.titleblockscript.blocks.Count;
        if (currentIndex == this.titleblockscript.blocks.IndexOf(this.titleblockscript.blocks[this.titleblockscript.blocks.Count - 2]))
            targetIndex = this.titleblockscript.blocks.IndexOf(this.titleblockscript.blocks[0]);
        Debug.Log(currentIndex);
        BlockScript targetBlock = this.titleblockscript.blocks[targetIndex].GetComponent<BlockScript>();
        if (targetBlock == null)
            return;
        targetBlock.ContentText.ActivateInputField();
    }

    /// <summary>
    /// Flags the parent as being edited, and Deselect clears the flag.
    /// </summary>
    public void Select() => this.titleblockscript.isEditing = true;

    public void Deselect() => this.titleblockscript.isEditing = false;
}
