/*
 * Builds and maintains the legend of keys for the drainage drawing. ConfigureLegend scans the
 * drainage tool's lines, the chambers on each line and the asset tool's foliage. It adds a key
 * through AddKey for each line style and colour, chamber style or asset sprite not yet tracked in
 * LineTypes, Styles or Assets, then removes keys whose tracked name no longer occurs. LegendList
 * holds the keys in display order and is shared with each LegendKeyScript, which reorders it on
 * drop and calls AdjustContentSizeBox when deleting a key. Every add or remove grows or shrinks
 * contentRect and the legend's own RectTransform by the key's height.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.UI;
using System.Linq;

public class LegendScript : MonoBehaviour
{
    public GameObject TitleBlock;
    public TitleBlockScript TitleBockScript;
    public GameObject IconPicker;
    /// <summary>
    /// Keys in display order. LegendKeyScript.Drop reorders this list and copies the order to
    /// LegendParent's children.
    /// </summary>
    public List<GameObject> LegendList;
    /// <summary>
    /// Strings from GetKeyForLineStyle, one for each line sprite and colour pair that has a key.
    /// </summary>
    public List<string> LineTypes = new List<string>();
    /// <summary>
    /// Chamber sprite names that have a key; a name's index here gives the default "Style N" label.
    /// </summary>
    public List<string> Styles = new List<string>();
    /// <summary>
    /// Foliage sprite names that have a key.
    /// </summary>
    public List<string> Assets = new List<string>();

    [Header("")]
    public GameObject KeyPrefab;
    /// <summary>
    /// Parent of every key; LegendKeyScript expects its children to match LegendList.
    /// </summary>
    public Transform LegendParent;
    [Header("")]
    public RectTransform contentRect;
    [Header("")]
    public LineOptions lineoptions;

    [Header("Lines")]
    public Sprite DefaultLine;
    public Sprite DashedLine;
    public Sprite DottedLine;
    public Sprite DashDottedLine;

    [Header("Styles")]
    public Sprite AcoIcon;
    public Sprite SinkGullyIcon;
    public Sprite HydroBrakeIcon;
    public Sprite SepticTankIcon;
    public Sprite InterceptorIcon;
    public Sprite SoakawayIcon;

    [Header("")]
    public Sprite CustomIcon;

    private DrainageTool DrainTool;
    private AssetTool AssetTool;
    private RoadTool RoadTool;

    /// <summary>
    /// Colour of the last line scanned in ConfigureLegend, passed to RemoveLineTypeFromString.
    /// </summary>
    private Color Line_Color;


    /// <summary>
    /// The colour is formatted to three decimals and the dots are removed. Example: "DashedLine"
    /// with opaque red gives "DashedLine-Line_1.000_0.000_0.000_1.000", which becomes
    /// "DashedLine-Line_1000_0000_0000_1000".
    /// </summary>
    public string GetKeyForLineStyle(string style, Color color)
    {
        // Generate a unique key based on the style and color
        return $"{style}-Line_{color.r:0.000}_{color.g:0.000}_{color.b:0.000}_{color.a:0.000}".Replace(".", "");
    }


    public void ConfigureLegend()
    {
        

        // The save manager's line clean-up runs first, so the scan below sees the lines that
        // remain after it.
        SaveManager saveManager = FindFirstObjectByType<SaveManager>();
        
        if (saveManager != null)
        {
            saveManager.CleanUpLines();
        }



        DrainTool = FindFirstObjectByType<DrainageTool>();
        AssetTool = FindFirstObjectByType<AssetTool>();
        RoadTool = FindFirstObjectByType<RoadTool>();


        // StartCoroutine needs an active object, so the refresh is skipped while the legend is
        // hidden.
        if (gameObject.activeInHierarchy) 
        {
            StartCoroutine(RefreshVisual());
        }

        


        // Nothing is scanned unless both the drainage tool and lineoptions exist; the chamber and
        // asset scans are inside this block too.
        if (DrainTool != null && lineoptions != null)
        {
            List<string> currentLines = new List<string>();


            foreach (Transform child in DrainTool.lineparent.transform)
            {

                // Each child of lineparent must carry a LineRenderer and a lineController; its
                // start colour becomes the key colour.
                Color color = child.GetComponent<LineRenderer>().startColor;

                var lineScript = child.gameObject.GetComponent<lineController>();


                Sprite lineSprite = DefaultLine;

                string lineletter = "";




                // Label precedence is Foul, then Storm, then Combined; a line with none of these
                // gets an empty label.
                if (lineScript.Foul)
                {
                    lineletter = "Foul";
                }else if (lineScript.Storm)
                {
                    lineletter = "Storm";
                }else if (lineScript.Combined)
                {
                    lineletter = "Combined";
                }



                if (lineScript != null)
                {
                    // The flags are checked in order and each later one overrides the earlier, so
                    // a line flagged both dashed and dot-dash gets DashDottedLine. With no flag
                    // set, the line keeps DefaultLine.
                    if (lineScript.isDefault)
                    {
                        lineSprite = DefaultLine;
                    }

                    if (lineScript.isDashed) 
                    {
                        lineSprite = DashedLine;
                    }

                    if(lineScript.isDotted)
                    {
                        lineSprite = DottedLine;
                    }

                    if(lineScript.isDashDot)
                    {
                        lineSprite = DashDottedLine;
                    }
                }
                Line_Color = color;
                // Lines with the same sprite and colour share one key, added by the first of them.
                // AddKey replaces the size 15 with 18 by 15 when the sprite name contains "Line".
                string key = GetKeyForLineStyle(lineSprite.name,color);
                currentLines.Add(key);
                if (!LineTypes.Contains(key))
                {
                    LineTypes.Add(key);
                    AddKey(lineSprite, color, lineletter, 15);
                }
 
            }


            


            
            // Line keys whose sprite and colour no longer occur on any line are dropped. ToList
            // copies the lazy Except result before LineTypes is modified inside the loop.
            var itemsNotInListB = LineTypes.Except(currentLines).ToList();
            foreach (string item in itemsNotInListB)
            {
                LineTypes.Remove(item);
                RemoveLineTypeFromString(item,Line_Color);
            }
            
            
            
            
            
            
            List<string> CurrentStyles = new List<string>();
            
            foreach (Transform child in DrainTool.lineparent.transform)
            {
                // Every chamber's sprite name is recorded, even kinds that never get a key, before
                // the filter below decides whether to add one.
                foreach (ChamberProperties Chamber in child.GetComponent<lineController>().dots)
                {
                    if (Chamber != null)
                    {
                        var ChamberName = Chamber.Chamber.GetComponent<Image>().sprite.name;
                        
                        CurrentStyles.Add(Chamber.Chamber.GetComponent<Image>().sprite.name);
                        Sprite sprite = Chamber.Chamber.GetComponent<Image>().sprite;
                        float iconsize = 8;
                        
                        // Blind, bend, "none" and point chambers get no key; any other sprite name
                        // gets one key the first time it is seen.
                        if (!Styles.Contains(ChamberName) && !Chamber.ChamberBlind && !Chamber.isBend && !Chamber.none_style && !Chamber.Point_Style)
                        {
                            Color color = Chamber.Chamber.GetComponent<Button>().colors.normalColor;
                            Styles.Add(ChamberName);
                            // IndexOf returns the position just added, so the first new style is
                            // labelled "Style 0" and the third "Style 2".
                            string text = "Style " + Styles.IndexOf(ChamberName);

                            // The style checks run in order and the last true one sets the text,
                            // size and sprite. The Aco tag check comes last, so it overrides all
                            // others. The sprite is replaced only for the named icons; otherwise
                            // the chamber's own sprite is shown.
                            if (Chamber.FMH_Square_Style || Chamber.FMH_Triangle_Style || Chamber.FMH_Circle_Style)
                            {
                                text = "FMH";
                                iconsize = 9;
                            }

                            if (Chamber.FIC_Square_Style)
                            {
                                text = "FIC";
                                iconsize = 5;
                            }
                            if (Chamber.FIC_Circle_Style)
                            {
                                text = "FIC";
                                iconsize = 5;
                            }

                            if (Chamber.SMH_Square_Style || Chamber.SMH_Triangle_Style || Chamber.SMH_Circle_Style)
                            {
                                text = "SMH";
                                iconsize = 9;
                            }
                            if (Chamber.SIC_Square_Style)
                            {
                                text = "SIC";
                                iconsize = 5;
                            }
                            if (Chamber.SIC_Circle_Style)
                            {
                                text = "SIC";
                                iconsize = 5;
                            }
                            if (Chamber.SVP_Style)
                            {
                                text = "SVP";
                            }
                            if (Chamber.Node_Style)
                            {
                                text = "Node";
                            }
                            if (Chamber.RWP_Style)
                            {
                                text = "RWP";
                            }
                            if (Chamber.gully_style)
                            {
                                text = "Gully";
                                iconsize = 8;
                            }
                            if (Chamber.outfall_style)
                            {
                                text = "Outfall";
                                iconsize = 10;
                            }
                            if (Chamber.SinkGully_Style)
                            {
                                text = "Sink Gully";
                                sprite = SinkGullyIcon;
                                iconsize = 10;
                            }
                            if (Chamber.HydroBrake_Style)
                            {
                                text = "Hydro-Brake";
                                sprite = HydroBrakeIcon;
                                iconsize = 10;

                            }
                            if (Chamber.SepticTank_Style)
                            {
                                text = "Septic-Tank";
                                sprite = SepticTankIcon;
                                iconsize = 14;
                            }
                            if (Chamber.Interceptor_Style)
                            {
                                text = "Interceptor";
                                sprite = InterceptorIcon;
                                iconsize = 8;
                            }
                            if (Chamber.Soakaway_Style)
                            {
                                text = "Soakaway";
                                sprite = SoakawayIcon;
                                iconsize = 14;
                            }
                            if (Chamber.gameObject.tag == "Aco")
                            {
                                sprite = AcoIcon;
                                iconsize = 16;
                                text = "Aco";
                            }
                            
                            
                            AddKey(sprite, color, text, iconsize);
                            LegendList[LegendList.Count - 1].name = ChamberName; // the key goes with its style, whatever icon it shows
                            
                        }
                    }
                }
            }

            
            
            // Stale chamber styles are removed by matching key names against the style name.
            var itemsNotInStyleList = Styles.Except(CurrentStyles).ToList();
            foreach (string item in itemsNotInStyleList)
            {
                Styles.Remove(item);
                removeUsingSprite(item);
            }
            
            
            
            List<string> currentAssets = new List<string>();
            
            // Assets are keyed by sprite name only, so the colour of the first child with a given
            // sprite is used and later colours are ignored.
            foreach (Transform child in AssetTool.foliageParent.transform)
            {
                currentAssets.Add(child.GetComponent<Image>().sprite.name);
                var assetname = child.GetComponent<Image>().sprite.name;
                string assettext = "Asset";
                
                var assetcolor = child.GetComponent<Image>().color;
                
                        
                if (!Assets.Contains(assetname))
                {
                    
                    if (assetname == "Bush")
                    {
                        assettext = "Bush";
                    }
                    Assets.Add(assetname);
                    AddKey(child.GetComponent<Image>().sprite, assetcolor, assettext, 8);
                }
            }

            
            
            var itemsNotInAssetList = Assets.Except(currentAssets).ToList();
            foreach (string item in itemsNotInAssetList)
            {
                Assets.Remove(item);
                removeUsingSprite(item);
            }
            
            
            

            

        }
    }


    /// <summary>
    /// Runs across frames, so the keys that ConfigureLegend adds after starting it already exist
    /// when the content is shown again.
    /// </summary>
    IEnumerator RefreshVisual()
    {
        contentRect.gameObject.SetActive(false);

        yield return new WaitForSeconds(0.4f);

        contentRect.gameObject.SetActive(true);

    }

    public void AddCustomkey() 
    {
        // The custom key is not added to LineTypes, Styles or Assets; its "Custom" text makes
        // LegendKeyScript.Hover show the change-icon button.
        AddKey(CustomIcon, Color.black, "Custom");
    }
    
    private void AddKey(Sprite Icon, Color IconColor, string Text, float IconSize = 8)
    {
        // Each new key is appended both to LegendList and to the end of LegendParent, so list
        // order and sibling order agree. Its name starts as the sprite name, which
        // removeUsingSprite matches on.
        GameObject newKey = Instantiate(KeyPrefab, Vector3.zero, Quaternion.identity, LegendParent.transform);
        Vector3 localPosition = new Vector3(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y, 0); // Set Z to 0
        newKey.transform.localPosition = localPosition;
        LegendList.Add(newKey);
        newKey.gameObject.name = Icon.name;
        LegendKeyScript legendKeyScript = newKey.GetComponent<LegendKeyScript>();

        legendKeyScript.Icon.gameObject.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(IconSize, IconSize);

        // Sprites whose name contains "Line" get a fixed 18 by 15 box; all others get a square of
        // IconSize, for example 9 for FMH styles.
        if (Icon.name.Contains("Line"))
        {
            legendKeyScript.Icon.gameObject.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(18, 15);    
        }
        else
        {
            legendKeyScript.Icon.gameObject.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(IconSize, IconSize);    
        }
        
        
        
        legendKeyScript.Icon.sprite = Icon;
        legendKeyScript.Icon.color = IconColor;
        // Only a key named exactly "DashedLine" has its aspect ratio freed, so that icon stretches
        // to fill the box.
        if (newKey.gameObject.name == "DashedLine")
        {
            legendKeyScript.Icon.preserveAspect = false;
        }

        legendKeyScript.KeyText.text = Text;

        // The content grows by the new key's height while its width is clamped to 0..80, and the
        // legend is set 20 taller than the content. Example: content 40 high plus a 20-high key
        // gives 60, so the legend becomes 80 high.
        float legendListHeight = contentRect.sizeDelta.y + newKey.gameObject.GetComponent<RectTransform>().sizeDelta.y;
        float clampedWidth = Mathf.Clamp(contentRect.sizeDelta.x, 0, 80);
        contentRect.sizeDelta = new Vector2(clampedWidth, legendListHeight);


        float legendWidth = Mathf.Clamp(gameObject.GetComponent<RectTransform>().sizeDelta.x, 0, 80);
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2( legendWidth, legendListHeight + 20);
    }

    /// <summary>
    /// Matches keys by GameObject name: the sprite name, or for chamber styles the chamber sprite
    /// name set in ConfigureLegend. Matches are collected first and deleted afterwards, because
    /// DeleteKey changes LegendList. The width resets to 80 and the legend is set 45 taller than
    /// the content.
    /// </summary>
    void removeUsingSprite(string sprite)
    {
        Debug.Log("Sprite to Find [" + sprite + "]");
        List<GameObject> KeysToRemove = new List<GameObject>();
        float totalheightadjustMentU = 0;
        foreach (GameObject item in LegendList)
        {
            if (item.name == sprite)
            {
                KeysToRemove.Add(item);
                totalheightadjustMentU += item.GetComponent<RectTransform>().sizeDelta.y;
            }
        }

        foreach (GameObject item in KeysToRemove)
        {
            // Destroy the found GameObject
            DeleteKey(item);
        }
        



        float legendListHeightU = contentRect.sizeDelta.y - totalheightadjustMentU;
        contentRect.sizeDelta = new Vector3(80, legendListHeightU);
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(80, legendListHeightU + 45);

    }

    /// <summary>
    /// Recomputes each key's line string from its icon sprite name and colour and deletes the keys
    /// equal to linetype. Every entry in LegendList must carry a LegendKeyScript.
    /// </summary>
    void RemoveLineTypeFromString(string linetype, Color linecol)
    {
        Debug.Log("Sprite to Find [" + linetype + "]");
        List<GameObject> KeysToRemove = new List<GameObject>();
        float totalheightadjustMentU = 0;
        foreach (GameObject item in LegendList)
        {
            LegendKeyScript legendKeyscript = item.GetComponent<LegendKeyScript>();
            
            
            string sprite = GetKeyForLineStyle(legendKeyscript.Icon.sprite.name, legendKeyscript.Icon.color);
            
            if (sprite == linetype)
            {
                KeysToRemove.Add(item);
                totalheightadjustMentU += item.GetComponent<RectTransform>().sizeDelta.y;
            }
        }

        foreach (GameObject item in KeysToRemove)
        {
            // Destroy the found GameObject
            DeleteKey(item);
        }
        



        float legendListHeightU = contentRect.sizeDelta.y - totalheightadjustMentU;
        contentRect.sizeDelta = new Vector3(80, legendListHeightU);
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(80, legendListHeightU + 45);

    }

    /// <summary>
    /// The key leaves the list before Destroy, so later scans of LegendList never see it.
    /// </summary>
    private void DeleteKey(GameObject key) 
    {
        LegendList.Remove(key);
        Destroy(key);
    }

    /// <summary>
    /// Shrinks by one key's height. LegendKeyScript.RemoveKey calls it before destroying the key;
    /// here the legend ends 20 taller than the content, as in AddKey.
    /// </summary>
    public void AdjustContentSizeBox(GameObject key) 
    {
        float totalheightadjustMentU = 0;
        totalheightadjustMentU += key.GetComponent<RectTransform>().sizeDelta.y;


        float legendListHeightU = contentRect.sizeDelta.y - totalheightadjustMentU;
        contentRect.sizeDelta = new Vector3(80, legendListHeightU);
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(80, legendListHeightU + 20);
    }

    /// <summary>
    /// Clearing the tracking lists means the next ConfigureLegend adds a key again for every line
    /// style, chamber style and asset still present.
    /// </summary>
    public void ClearLegend()
    {
        foreach (var item in LegendList)
        {
            Destroy(item);
        }

        // Clear the LegendList
        LegendList.Clear();

        // Reset the legend content size
        contentRect.sizeDelta = new Vector2(80, 0);
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(80, 45);

        // Reset the tracked line types, styles and assets
        LineTypes.Clear();
        Styles.Clear();
        Assets.Clear();
        Debug.Log("Legend has been cleared and reset.");
    }
    
    
    
}
