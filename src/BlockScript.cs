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
    private TitleBlockScript titleblockscript;

    public void Start()
    {
        this.titleblockscript = this.GetComponentInParent<TitleBlockScript>();
    }

    public void AddBlock(GameObject block)
    {
        if ((Object)block != (Object)null && this.titleblockscript.blocks.Count < 8)
            this.titleblockscript.AddBlock(block);
    }

    public void HideOtherPrompt(GameObject Prompt) => this.titleblockscript.HideAllExcept(Prompt);

    public void RemoveBlock(GameObject block)
    {
        if (this.titleblockscript.blocks.Count < 2 || this.titleblockscript.blocks.Count == 2 && this.titleblockscript.blocks.Any<GameObject>((System.Func<GameObject, bool>)(b => b.CompareTag("Legend"))))
            return;
        this.titleblockscript.blocks.Remove(block);
        this.titleblockscript.Repositionblocks();
        Object.Destroy((Object)block);
    }

    public void AdjustRow()
    {
        float num1 = this.ContentText.textComponent.GetPreferredValues().y + this.ContentText.textComponent.fontSize + 14f;
        float y = this.rect.sizeDelta.y;
        float num2 = Mathf.Max(num1, 30f);
        this.rect.sizeDelta = new Vector2(80f, num2);
        RectTransform component = ((Component)this.ContentText.textComponent).gameObject.GetComponent<RectTransform>();
        component.offsetMin = new Vector2(0.0f, 0.0f);
        component.offsetMax = new Vector2(0.0f, 0.0f);
        if ((double)y == (double)num2)
            return;
        TitleBlockScript componentInParent = this.GetComponentInParent<TitleBlockScript>();
        if (!((Object)componentInParent != (Object)null))
            return;
        componentInParent.Repositionblocks();
    }

    public void Update()
    {
        if ((Object)this.ContentText != (Object)null && (this.HeaderText.isFocused || this.ContentText.isFocused))
        {
            if (Input.GetKeyDown(KeyCode.Tab))
            {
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
                return;
            }
            else if (Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.Backspace))
                this.AdjustRow();
        }
        if (!((Object)this.ContentText != (Object)null) || !((Object)this.ContentText.placeholder != (Object)null))
            return;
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
        int index1 = this.titleblockscript.blocks.IndexOf(this.gameObject);
        int index2 = (index1 - 1 + this.titleblockscript.blocks.Count) % this.titleblockscript.blocks.Count;
        if (index1 == 0)
            index2 = this.titleblockscript.blocks.IndexOf(this.titleblockscript.blocks[this.titleblockscript.blocks.Count - 2]);
        Debug.Log((object)index1);
        BlockScript component = this.titleblockscript.blocks[index2].GetComponent<BlockScript>();
        if (!((Object)component != (Object)null))
            return;
        component.HeaderText.ActivateInputField();
    }

    public void PreviousBlockField()
    {
        this.HeaderText.DeactivateInputField(false);
        int index1 = this.titleblockscript.blocks.IndexOf(this.gameObject);
        int index2 = (index1 + 1 + this.titleblockscript.blocks.Count) % this.titleblockscript.blocks.Count;
        if (index1 == this.titleblockscript.blocks.IndexOf(this.titleblockscript.blocks[this.titleblockscript.blocks.Count - 2]))
            index2 = this.titleblockscript.blocks.IndexOf(this.titleblockscript.blocks[0]);
        Debug.Log((object)index1);
        BlockScript component = this.titleblockscript.blocks[index2].GetComponent<BlockScript>();
        if (!((Object)component != (Object)null))
            return;
        component.ContentText.ActivateInputField();
    }

    public void Select() => this.titleblockscript.isEditing = true;

    public void Deselect() => this.titleblockscript.isEditing = false;
}
