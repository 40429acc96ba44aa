/*
 * Maps chamber-type names to sprites and tints the style buttons to mark the chosen type.
 * GetSprite searches the assigned sprites by name. When none matches, it returns a cached 1×1
 * placeholder named after the type, so repeated lookups of a missing type return the same object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChamberStyleManager : MonoBehaviour
{
    [Header("Style Sprites")]
    public List<Sprite> StyleSprites = new List<Sprite>();

    [Header("Style Buttons")]
    public List<Image> StyleButtons = new List<Image>(); // named by chamber type
    public Color HighlightColour = new Color(0.6f, 0.8f, 1f, 1f);

    private readonly Dictionary<string, Sprite> placeholders = new Dictionary<string, Sprite>();

    public Sprite Outfall => GetSprite("Outfall");
    public Sprite RectOpen => GetSprite("RectOpen");

    // The sprite of a chamber type; a blank one of that name when the art is missing.
    public Sprite GetSprite(string type)
    {
        foreach (Sprite sprite in StyleSprites)
        {
            if (sprite != null && sprite.name == type)
            {
                return sprite;
            }
        }
        // The cache holds one blank per missing name, so each missing type builds its texture only
        // once.
        if (!placeholders.TryGetValue(type, out Sprite blank))
        {
            blank = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            blank.name = type;
            placeholders[type] = blank;
        }
        return blank;
    }

    public void HighlightStyle(string type)
    {
        foreach (Image button in StyleButtons)
        {
            // Buttons are matched by GameObject name. A null type, as UnHighlightAll passes,
            // matches no button name, so they all turn white.
            button.color = button.gameObject.name == type ? HighlightColour : Color.white;
        }
    }

    public void UnHighlightAll()
    {
        HighlightStyle(null);
    }
}
