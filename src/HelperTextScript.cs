/*
 * Keeps a list of help rows, each a key icon beside an action text, built from HelpTextPrefab
 * under HelpTextParent and held in a private list. AddHelpText replaces every row shown, while
 * ClearHelpTexts removes them only while active is true. Highlighting finds rows by their icon
 * sprite, so all rows sharing one key change colour together, and a flash sets them back to
 * NormalColor after 0.3 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HelperTextScript : MonoBehaviour
{
    [Header("Key Icons")]
    public Sprite LeftMouseButton;
    public Sprite RightMouseButton;
    public Sprite DeleteKey;
    public Sprite EnterKey;
    public Sprite Pkey;
    public Sprite BKey;
    public Sprite tabKey;
    public Sprite SpaceBar;
    public Sprite RotateKey;
    public Sprite Duplicate;

    [Header("UI")]
    public GameObject HelpTextPrefab; // row: an Image for the key and a TextMeshProUGUI for the action
    public Transform HelpTextParent;
    public Color NormalColor = Color.white;
    public Color HighlightColor = Color.yellow;

    [Header("")]
    public bool active = true; // false while a tool holds its help texts: ClearHelpTexts leaves them

    private readonly List<GameObject> rows = new List<GameObject>();

    /// <summary>
    /// Destroys the rows already shown first, so each call leaves exactly the given texts in the
    /// given order; a call with no texts only clears.
    /// </summary>
    public void AddHelpText(params KeyValuePair<Sprite, string>[] texts)
    {
        RemoveRows();
        foreach (KeyValuePair<Sprite, string> text in texts)
        {
            GameObject row = Instantiate(HelpTextPrefab, HelpTextParent);
            Image icon = row.GetComponentInChildren<Image>();
            icon.sprite = text.Key;
            icon.color = NormalColor;
            row.GetComponentInChildren<TextMeshProUGUI>().text = text.Value;
            rows.Add(row);
        }
    }

    public void ClearHelpTexts()
    {
        if (active)
        {
            RemoveRows();
        }
    }

    // Highlights the rows of the given key; a flash goes off again by itself, otherwise it stays until UnHighlightAll.
    public void HighlightPrompt(Sprite key, bool flash)
    {
        ColourRows(key, HighlightColor);

        if (flash)
        {
            // The coroutine recolours by sprite when it runs, so if the rows were replaced in the
            // meantime, any new row with the same key is also set to NormalColor.
            StartCoroutine(UnHighlightAfter(key, 0.3f));
        }
    }

    public void UnHighlightAll()
    {
        foreach (GameObject row in rows)
        {
            row.GetComponentInChildren<Image>().color = NormalColor;
        }
    }

    private IEnumerator UnHighlightAfter(Sprite key, float seconds)
    {
        yield return new WaitForSeconds(seconds);
        ColourRows(key, NormalColor);
    }

    private void ColourRows(Sprite key, Color colour)
    {
        foreach (GameObject row in rows)
        {
            Image icon = row.GetComponentInChildren<Image>();
            if (icon.sprite == key)
            {
                icon.color = colour;
            }
        }
    }

    private void RemoveRows()
    {
        foreach (GameObject row in rows)
        {
            // Destroy only takes effect at the end of the frame, but the list is cleared at once,
            // so later colour calls never reach the removed rows.
            Destroy(row);
        }
        rows.Clear();
    }
}
