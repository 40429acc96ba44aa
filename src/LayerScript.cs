/*
 * Drives a layers panel for a drawing scene. Each master toggle (drainage, environment, text)
 * switches its section's child toggles and the matching scene containers on or off, and each child
 * toggle switches only its own container. Handlers look up the tool components with
 * FindFirstObjectByType on every call instead of keeping references, so they act on whatever tools
 * exist at that moment. They skip the scene changes whose tools are missing, though the toggle
 * states still change. On start the three tab panels are sized from their visible rows and stacked
 * vertically, with a background covering all three.
 */
using UnityEngine;
using UnityEngine.UI;

public class LayerScript : MonoBehaviour
{
    /// <summary>
    /// AutoArrangeTabs stacks these panels top to bottom in the order drainage, environment, text,
    /// and resizes StackBg to their combined height.
    /// </summary>
    [Header("Layers/Tabs")]
    public RectTransform DrainageLayers;
    public RectTransform EnvironmentLayers;
    public RectTransform TextLayers;
    public RectTransform StackBg;

    /// <summary>
    /// DrainageToggle, EnvironmentToggle and TextToggle are the masters of their sections: whenever
    /// a master's handler runs, it forces every child toggle in that section to its own value.
    /// </summary>
    [Header("Drainage")]
    public Toggle DrainageToggle;
    public Toggle ChamberToggle;
    public Toggle LineToggle;

    [Header("Environment")]
    public Toggle EnvironmentToggle;
    public Toggle PlotsToggle;
    public Toggle RoadsToggle;
    public Toggle ShapesToggle;
    public Toggle LinesShapeToggle;
    public Toggle BackgroundRefToggle;

    [Header("Text")]
    public Toggle TextToggle;
    public Toggle ChamberReferencesToggle;
    public Toggle LineReferencesToggle;
    public Toggle LineLabelsToggle;
    public Toggle TextBoxToggle;
    /// <summary>
    /// Not set in ResetLayerToggles itself, but ToggleAllText turns it on there because TextToggle
    /// is on by then.
    /// </summary>
    public Toggle DimensionToggle;

    // Drain
    DrainageTool draintool;
    // Drawings
    DrawingManager drawingManager;
    // Dimension Tool
    DimensionTool dimensionTool;
    // Shape Tool
    ShapeTool shapetool;
    // Plot Tool
    PlotTool plotTool;
    // Asset
    AssetTool assetTool;
    // Road
    RoadTool roadtool;
    /// <summary>
    /// Runs once before the first frame, so the layout reflects whichever rows are active at that
    /// time; call AutoArrangeTabs again after showing or hiding rows.
    /// </summary>
    public void Start()
    {
        AutoArrangeTabs();
    }

    /// <summary>
    /// Turns every layer back on and then replays the three master handlers so the scene containers
    /// match the toggles. Unity raises onValueChanged only when isOn actually changes, so handlers
    /// attached in the editor may or may not run during these assignments; the explicit calls at
    /// the end make the result the same either way.
    /// </summary>
    public void ResetLayerToggles()
    {
        // Reset Layer Toggles
        DrainageToggle.isOn = true;
        ChamberToggle.isOn = true;
        LineToggle.isOn = true;
        EnvironmentToggle.isOn = true;
        PlotsToggle.isOn = true;
        RoadsToggle.isOn = true;
        ShapesToggle.isOn = true;
        LinesShapeToggle.isOn = true;
        BackgroundRefToggle.isOn = true;
        TextToggle.isOn= true;
        ChamberReferencesToggle.isOn= true;
        LineReferencesToggle.isOn = true;
        LineLabelsToggle.isOn= true;
        TextBoxToggle.isOn= true;
        // Call All toggles that have children
        ToggleAllDrainage();
        ToggleAllEnvironment();
        ToggleAllText();
    }
    /// <summary>
    /// Restores only the drainage section, leaving environment and text layers as they are.
    /// </summary>
    public void ResetDrainageToggle()
    {
        DrainageToggle.isOn = true;
        ToggleAllDrainage();
    }
    /// <summary>
    /// Automatically aligns the layer tabs.
    /// </summary>
    public void AutoArrangeTabs()
    {
        // Heights must be computed first, because the vertical offsets below are read back from
        // each panel's sizeDelta.y.
        SetHeightBasedOnChildren(DrainageLayers);
        SetHeightBasedOnChildren(EnvironmentLayers);
        SetHeightBasedOnChildren(TextLayers);
        // The drainage panel's parent supplies the width for all three panels.
        RectTransform parentRectTransform = DrainageLayers.transform.parent.GetComponent<RectTransform>();
        DrainageLayers.transform.localPosition = new Vector2(0, 0);
        DrainageLayers.sizeDelta = new Vector2(parentRectTransform.rect.width, DrainageLayers.sizeDelta.y);
        float drainageLayerWidth = DrainageLayers.sizeDelta.x;
        // Since the width was just set to the parent's width, this x expression evaluates to 0,
        // keeping the panel flush with the parent's left edge.
        DrainageLayers.localPosition = new Vector2(-(parentRectTransform.rect.width - drainageLayerWidth), 0);


        float drainageHeight = DrainageLayers.sizeDelta.y;
        EnvironmentLayers.sizeDelta = new Vector2(parentRectTransform.rect.width, EnvironmentLayers.sizeDelta.y);

        // Environment sits directly below drainage. For example, a drainage panel 90 tall puts it
        // at y = -90.
        EnvironmentLayers.localPosition = new Vector2(-(parentRectTransform.rect.width - EnvironmentLayers.sizeDelta.x), -drainageHeight);

        float environmentHeight = EnvironmentLayers.sizeDelta.y;
        TextLayers.sizeDelta = new Vector2(parentRectTransform.rect.width, TextLayers.sizeDelta.y);
        // Text sits below both. With heights 90, 120 and 60, it goes to y = -210, and StackBg is
        // then made 270 tall.
        TextLayers.localPosition = new Vector2(-(parentRectTransform.rect.width - TextLayers.sizeDelta.x), -(drainageHeight + environmentHeight));
        // Adjust Whole Layer Tab
        StackBg.sizeDelta = new Vector2(StackBg.sizeDelta.x, DrainageLayers.sizeDelta.y+ EnvironmentLayers.sizeDelta.y + TextLayers.sizeDelta.y);

    }
    /// <summary>
    /// Setting appopriate height for each layer tab based on the no. of children underneath
    /// </summary>
    /// <param name="layer"></param>
    private void SetHeightBasedOnChildren(RectTransform layer)
    {
        // Starts at 0, so a panel with no active rows collapses to zero height.
        float totalHeight = 0; 

        // Iterates only direct children, and each must be a RectTransform for this cast to
        // succeed.
        foreach (RectTransform child in layer.transform)
        {
            // activeSelf reads the child's own flag, so a row hidden only through an inactive
            // ancestor would still be counted.
            if(child.gameObject.activeSelf)
            totalHeight += child.rect.height; 
        }

        // Only the height changes; the width is left for AutoArrangeTabs to set.
        layer.sizeDelta = new Vector2(layer.sizeDelta.x, totalHeight); 
    }
    public void ToggleAllDrainage()
    {
        // Looked up fresh on every call, so a drainage tool created or destroyed after start is
        // still handled correctly.
        draintool = FindFirstObjectByType<DrainageTool>();
        // Disables the dots and lines of the draintool if the toggle is false
        if (DrainageToggle.isOn)
        {
            // Child toggles follow the master even when no drainage tool exists in the scene.
            ChamberToggle.isOn = true;
            LineToggle.isOn = true;
            if (draintool != null)
            {
                draintool.dotparent.gameObject.SetActive(true);
                draintool.lineparent.gameObject.SetActive(true);
                // Every direct child of the line container is visited, and children without a
                // lineController are skipped.
                foreach (Transform go in draintool.lineparent.transform)
                {
                    lineController lc = go.gameObject.GetComponent<lineController>();
                    if (lc != null)
                    {
                        lc.RebuildOverlays(); // Automatic render reset to sync the dimensions and color of the text
                    }
                }
            }

        }
        else
        {
            // Turning the master off hides both containers outright; the lines' overlays are
            // rebuilt only when they are shown again.
            ChamberToggle.isOn = false;
            LineToggle.isOn = false;
            if (draintool != null)
            {
                draintool.dotparent.gameObject.SetActive(false);
                draintool.lineparent.gameObject.SetActive(false);
            }
        }

    }
    /// <summary>
    /// Shows or hides the chamber (dot) container independently of the lines; it has no effect when
    /// no drainage tool is found.
    /// </summary>
    public void ToggleChambers()
    {
        // Disables the dots of the draintool if the toggle is false
        if (ChamberToggle.isOn)
        {
            draintool = FindFirstObjectByType<DrainageTool>();
            if (draintool != null)
            {
                draintool.dotparent.gameObject.SetActive(true);
            }
        }
        else
        {
            draintool = FindFirstObjectByType<DrainageTool>();
            if (draintool != null)
            {
                draintool.dotparent.gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Like ToggleChambers, but for the line container. Showing the lines also rebuilds each line's
    /// overlay, matching what ToggleAllDrainage does when switched on.
    /// </summary>
    public void ToggleLines()
    {
        // Disables the lines of the draintool if the toggle is false
        if (LineToggle.isOn)
        {
            draintool = FindFirstObjectByType<DrainageTool>();
            if (draintool != null)
            {
                draintool.lineparent.gameObject.SetActive(true);
                foreach (Transform go in draintool.lineparent.transform)
                {
                    lineController lc = go.gameObject.GetComponent<lineController>();
                    if (lc != null)
                    {
                        lc.RebuildOverlays();// Automatic render reset to sync the dimensions and color of the text
                    }
                }
            }
        }
        else
        {
            draintool = FindFirstObjectByType<DrainageTool>();
            if (draintool != null)
            {
                draintool.lineparent.gameObject.SetActive(false);
            }
        }
    }
    // Enables or disables Environment on Items inside
    public void ToggleAllEnvironment() {
        // Find Tools 
        shapetool = FindFirstObjectByType<ShapeTool>();
        // All four tools are looked up together, because the master handler touches each of their
        // containers.
        plotTool = FindFirstObjectByType<PlotTool>();
        assetTool = FindFirstObjectByType<AssetTool>();
        drawingManager = FindFirstObjectByType<DrawingManager>();
        // EnvironmentToggle's value is copied to all five child toggles before any container is
        // touched.
        if (EnvironmentToggle.isOn)
        {
            PlotsToggle.isOn = true;
            // RoadsToggle is set here, but the road container itself is shown or hidden only by
            // ToggleRoads.
            RoadsToggle.isOn = true;
            ShapesToggle.isOn = true;
            LinesShapeToggle.isOn = true;
            BackgroundRefToggle.isOn = true;
            // Showing requires all four tools; if any one is missing, nothing in the scene is
            // shown, though the child toggles are already on.
            if (shapetool != null && plotTool != null && assetTool != null && drawingManager != null)
            {
                // The shapes are toggled through SquareParent's parent rather than SquareParent
                // itself, the same object ToggleShapes uses.
                shapetool.SquareParent.transform.parent.gameObject.SetActive(true);
                shapetool.LineParent.gameObject.SetActive(true);

                plotTool.ParentPlots.gameObject.SetActive(true);
                assetTool.foliageParent.transform.parent.gameObject.SetActive(true);
                // The background reference image is shown only once it has a texture, so an empty
                // overlay never appears.
                if(drawingManager.overlayImage.texture != null)
                drawingManager.overlayImage.gameObject.SetActive(true);
            }
        }
        else {
            PlotsToggle.isOn = false;
            RoadsToggle.isOn = false;
            ShapesToggle.isOn = false;
            LinesShapeToggle.isOn = false;
            BackgroundRefToggle.isOn = false;
            // Hiding needs only the shape, plot and asset tools; the drawing manager is checked
            // separately below, so a missing one does not block the rest.
            if (shapetool != null && plotTool != null && assetTool != null)
            {
                shapetool.SquareParent.transform.parent.gameObject.SetActive(false);
                shapetool.LineParent.gameObject.SetActive(false);

                plotTool.ParentPlots.gameObject.SetActive(false);

                assetTool.foliageParent.transform.parent.gameObject.SetActive(false);
                if(drawingManager != null)
                drawingManager.overlayImage.gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Shows or hides the plot container to match PlotsToggle; it does nothing when no PlotTool
    /// exists.
    /// </summary>
    public void TogglePlots()
    {
        plotTool = FindFirstObjectByType<PlotTool>();
        if (plotTool != null)
        {
            if (PlotsToggle.isOn)
            {

                plotTool.ParentPlots.gameObject.SetActive(true);
            }
            else
            {
                plotTool.ParentPlots.gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// The only handler in this file that touches the road container, which it looks up through
    /// RoadTool.
    /// </summary>
    public void ToggleRoads() {
        roadtool = FindFirstObjectByType<RoadTool>();
        if (roadtool != null)
        {
            if (RoadsToggle.isOn)
            {
                roadtool.RoadParent.gameObject.SetActive(true);
            }
            else
            {
                roadtool.RoadParent.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Acts on SquareParent's parent, the same container ToggleAllEnvironment switches, so the two
    /// handlers stay consistent.
    /// </summary>
    public void ToggleShapes()
    {
        shapetool = FindFirstObjectByType<ShapeTool>();
        if (shapetool != null)
        {
            if (ShapesToggle.isOn)
            {
                shapetool.SquareParent.transform.parent.gameObject.SetActive(true);
            }
            else
            {

                shapetool.SquareParent.transform.parent.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Switches only the shape tool's LineParent, leaving the shapes container as it is.
    /// </summary>
    public void ToggleShapeLines()
    {
        shapetool = FindFirstObjectByType<ShapeTool>();
        if (shapetool != null)
        {
            if (LinesShapeToggle.isOn)
            {
                shapetool.LineParent.gameObject.SetActive(true);
            }
            else
            {

                shapetool.LineParent.gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// As in ToggleAllEnvironment, the image is shown only when it has a texture, while hiding
    /// needs only the drawing manager.
    /// </summary>
    public void ToggleReferenceImage()
    {
        drawingManager = FindFirstObjectByType<DrawingManager>();
        if (BackgroundRefToggle.isOn)
        {
            if(drawingManager != null && drawingManager.overlayImage.texture != null)
            drawingManager.overlayImage.gameObject.SetActive(true);
        }
        else
        {
            if(drawingManager != null)
            drawingManager.overlayImage.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// The three tools are looked up on each call; every scene change below requires all three to
    /// exist.
    /// </summary>
    public void ToggleAllText()
    {
        draintool = FindFirstObjectByType<DrainageTool>();
        shapetool = FindFirstObjectByType<ShapeTool>();
        dimensionTool = FindFirstObjectByType<DimensionTool>();
        // Check if text is on or not
        if (TextToggle.isOn)
        {
            // Set Inner toggles on
            ChamberReferencesToggle.isOn = true;
            LineReferencesToggle.isOn = true;
            LineLabelsToggle.isOn = true;
            TextBoxToggle.isOn = true;
            DimensionToggle.isOn = true;
            // Turn the references on that have text
            if (shapetool != null && draintool != null && dimensionTool != null)
            {
                // Chamber and Aco markers both live under the drainage tool's dot container and
                // are told apart by their tag.
                foreach (Transform go in draintool.dotparent.transform)
                {
                    if (go != null)
                    {
                        if (go.gameObject.tag == "Chamber")
                        {
                            // For a "Chamber" object the properties sit on the object itself.
                            ChamberProperties cp = go.GetComponent<ChamberProperties>();
                            if (cp != null)
                            {
                                if (cp.ReferenceText != null)
                                {
                                    // A reference label is shown only when its reference or IL
                                    // field holds text, so chambers with neither stay unlabelled.
                                    // For example, a chamber with an IL value but no reference
                                    // name still shows its label.
                                    if (cp.ReferenceInputField.text != string.Empty || cp.ILInputField.text != string.Empty)
                                    {
                                        cp.ReferenceText.gameObject.SetActive(true);
                                    }
                                }
                            }
                            
                        }
                        if (go.gameObject.tag == "Aco")
                        {
                            // For an "Aco" object the properties are searched on it and its
                            // descendants, taking the first ChamberProperties found.
                            ChamberProperties cp = go.GetComponentInChildren<ChamberProperties>();
                            if (cp != null)
                            {
                                if (cp.ReferenceInputField.text != string.Empty || cp.ILInputField.text != string.Empty)
                                {
                                    cp.ReferenceText.gameObject.SetActive(true);
                                }
                            }
                        }
                    }
                }
                // Each line's reference group is shown regardless of its contents, unlike the
                // chamber labels above.
                foreach (Transform go in draintool.lineparent.transform)
                {
                    if (go != null)
                    {
                        lineController lc = go.GetComponent<lineController>();
                        if (lc != null)
                        {
                            lc.ReferenceParent.gameObject.SetActive(true);
                        }
                    }
                }
                // DefectParent is the same container ToggleLineLabels switches on its own.
                draintool.DefectParent.gameObject.SetActive(true);
                shapetool.TextParent.gameObject.SetActive(true);
                dimensionTool.DimensionParent.gameObject.SetActive(true);
            }
        }
        else { // Turn them down
            ChamberReferencesToggle.isOn = false;
            LineReferencesToggle.isOn = false;
            LineLabelsToggle.isOn = false;
            TextBoxToggle.isOn = false;
            DimensionToggle.isOn = false;
            // Hiding needs the same three tools as showing. Every chamber label is hidden,
            // whatever text it holds, so turning text on again re-applies the empty-field rule.
            if (shapetool != null && draintool != null && dimensionTool != null)
            {
                foreach (Transform go in draintool.dotparent.transform)
                {
                    if (go != null)
                    {
                        if (go.gameObject.tag == "Chamber")
                        {
                            ChamberProperties cp = go.GetComponent<ChamberProperties>();
                            if (cp != null)
                            {
                                if (cp.ReferenceText != null)
                                {
                                    cp.ReferenceText.gameObject.SetActive(false);
                                }
                            }
                        }
                        if (go.gameObject.tag == "Aco")
                        {
                            ChamberProperties cp = go.GetComponentInChildren<ChamberProperties>();
                            if (cp != null)
                            {
                                // The Aco branch reaches ReferenceText directly, without the null
                                // check the Chamber branch makes.
                                cp.ReferenceText.gameObject.SetActive(false);
                            }
                        }

                    }
                }
                foreach (Transform go in draintool.lineparent.transform)
                {
                    if (go != null)
                    {
                        lineController lc = go.GetComponent<lineController>();
                        if (lc != null)
                        {
                            lc.ReferenceParent.gameObject.SetActive(false);
                        }
                    }
                }
                draintool.DefectParent.gameObject.SetActive(false);
                shapetool.TextParent.gameObject.SetActive(false);
                dimensionTool.DimensionParent.gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Applies the same per-chamber rules as ToggleAllText, but needs only the drainage tool and
    /// touches nothing besides chamber reference labels.
    /// </summary>
    public void ToggleChamberRefs() {
        draintool = FindFirstObjectByType<DrainageTool>();
        // Check if text is on or not
        if (ChamberReferencesToggle.isOn)
        {
            // Turn the references on that have text
            if ( draintool != null)
            {
                foreach (Transform go in draintool.dotparent.transform)
                {
                    if (go != null && go.gameObject.tag == "Chamber")
                    {
                        ChamberProperties cp = go.GetComponent<ChamberProperties>();
                        if (cp != null)
                        {
                            if (cp.ReferenceText != null)
                            {
                                if (cp.ReferenceInputField.text != string.Empty || cp.ILInputField.text != string.Empty)
                                {

                                    cp.ReferenceText.gameObject.SetActive(true);
                                }
                            }
                        }

                    }
                    // This tag check is separate from the Chamber check above, so an object is
                    // tested against both tags.
                    if (go.gameObject.tag == "Aco")
                    {
                        ChamberProperties cp = go.GetComponentInChildren<ChamberProperties>();
                        if (cp != null)
                        {
                            if (cp.ReferenceInputField.text != string.Empty || cp.ILInputField.text != string.Empty)
                            {
                                cp.ReferenceText.gameObject.SetActive(true);
                            }
                        }
                    }
                }
            }
        }
        else
        { // Turn them down
            if (draintool != null)
            {
                foreach (Transform go in draintool.dotparent.transform)
                {
                    if (go != null)
                    {
                        if (go.gameObject.tag == "Chamber")
                        {
                            ChamberProperties cp = go.GetComponent<ChamberProperties>();
                            if (cp != null)
                            {
                                if (cp.ReferenceText != null)
                                {
                                    cp.ReferenceText.gameObject.SetActive(false);
                                }
                            }
                        }
                        if (go.gameObject.tag == "Aco")
                        {
                            ChamberProperties cp = go.GetComponentInChildren<ChamberProperties>();
                            if (cp != null)
                            {
                                cp.ReferenceText.gameObject.SetActive(false);
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Shows or hides every line's reference group under the drainage tool's line container; it
    /// does nothing without a drainage tool.
    /// </summary>
    public void ToggleLineRefs() {
        draintool = FindFirstObjectByType<DrainageTool>();
        // Check if text is on or not
        if (LineReferencesToggle.isOn)
        {
            // Turn the references on that have text
            if (draintool != null)
            {
                foreach (Transform go in draintool.lineparent.transform)
                {
                    if (go != null)
                    {
                        lineController lc = go.GetComponent<lineController>();
                        if (lc != null)
                        {
                            lc.ReferenceParent.gameObject.SetActive(true);
                        }
                    }
                }
            }
        }
        else
        {
            if (draintool != null)
            {
                foreach (Transform go in draintool.lineparent.transform)
                {
                    if (go != null)
                    {
                        lineController lc = go.GetComponent<lineController>();
                        if (lc != null)
                        {
                            lc.ReferenceParent.gameObject.SetActive(false);
                        }
                    }
                }
            }
        }

    }
    /// <summary>
    /// LineLabelsToggle controls the drainage tool's DefectParent container.
    /// </summary>
    public void ToggleLineLabels() {
        draintool = FindFirstObjectByType<DrainageTool>();
        if (LineLabelsToggle.isOn)
        {
            if (draintool != null)
            {
                draintool.DefectParent.gameObject.SetActive(true);
            }
        }
        else
        {
            if (draintool != null)
            {
                draintool.DefectParent.gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// TextBoxToggle controls the shape tool's text container, the same one ToggleAllText switches.
    /// </summary>
    public void TextBox() {
        shapetool = FindFirstObjectByType<ShapeTool>();
        if (TextBoxToggle.isOn)
        {
            if (shapetool != null)
            {
                shapetool.TextParent.gameObject.SetActive(true);
            }
        }
        else
        {
            if (shapetool != null)
            {
                shapetool.TextParent.gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// DimensionToggle controls the dimension tool's container; it does nothing when no
    /// DimensionTool is in the scene.
    /// </summary>
    public void Dimensions() {
        dimensionTool = FindFirstObjectByType<DimensionTool>();
        if (DimensionToggle.isOn)
        {
            if(dimensionTool != null)
            {
                dimensionTool.DimensionParent.gameObject.SetActive(true);
            }
        }
        else
        {
            if (dimensionTool != null)
            {
                dimensionTool.DimensionParent.gameObject.SetActive(false);
            }
        }
    }
}
