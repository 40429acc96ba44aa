// The prefabs the code instantiates, built in code (kept out of the scene): each with the components and children the code
// gets from its clones. A prefab is named after the field that holds it; fields of several scripts with one name share it.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityStandIn;

namespace DrainPlanPlayer
{
    /// <summary>
    /// Each prefab is built once per name and cached in built until Clear is called.
    /// </summary>
    internal static class Prefabs
    {
        // The scripts of the drawing (BlankDrawingPrefab): the drawing's own tools and managers. DrawingManager, SaveManager and
        // PanScript sit on the drawing's root, GridManager on "Grid", PenCanvas on "PenCanvas", each tool on a child named after
        // it. Scene scripts find them (FindFirstObjectByType) after each new drawing; a scene script's field of these types stays empty.
        internal static readonly Type[] DrawingScripts =
        {
            typeof(DrawingManager), typeof(SaveManager), typeof(PanScript),
            typeof(GridManager), typeof(PenCanvas), typeof(DrainageTool), typeof(DrainageFeature), typeof(GhostMH),
            typeof(ShapeTool), typeof(PlotTool), typeof(DimensionTool), typeof(AssetTool), typeof(RoadTool),
        };

        // The parents the drawing's objects go under, in drawing order (later on top), with the fields that name each.
        private static readonly string[][] DrawingParents =
        {
            new[] { "Roads", "SaveManager.RoadParent", "RoadTool.RoadParent" },
            new[] { "Plots", "SaveManager.PlotParent", "PlotTool.ParentPlots" },
            // LayerScript shows and hides the shapes and the foliage through these parents' common parent.
            new[] { "Shapes/Foliage", "SaveManager.FolageParent", "AssetTool.foliageParent" },
            new[] { "Shapes/Squares", "SaveManager.SquareParent", "ShapeTool.SquareParent" },
            new[] { "Shapes/Circles", "SaveManager.CircleParent", "ShapeTool.CircleParent" },
            new[] { "LineShapes", "SaveManager.LineShapeParent", "ShapeTool.LineParent" },
            new[] { "Lines", "SaveManager.LineParent", "DrainageTool.lineparent" },
            new[] { "Dots", "SaveManager.DotParent", "DrainageTool.dotparent" },
            new[] { "Defects", "SaveManager.DefectParent", "DrainageTool.DefectParent" },
            new[] { "Dimensions", "SaveManager.DimensionParent", "DimensionTool.DimensionParent" },
            new[] { "TextBoxes", "SaveManager.TextBoxParent", "ShapeTool.TextParent" },
        };

        // Prefab fields whose names do not say "prefab", and fields that name a prefab by another name.
        private static readonly Dictionary<string, string> PrefabFields = new Dictionary<string, string>
        {
            ["ShapeTool.PointPrefab"] = "LinePointPrefab",
            ["ExportModeManager.ExportOverlay"] = "ExportOverlay",
        };

        // Root components (and tag) of each prefab; the children come from the components' fields (Builder's rule)
        // and the places below.
        private static readonly Dictionary<string, Spec> Specs = new Dictionary<string, Spec>
        {
            // A chamber: its label (PropertiesScript, its two fields a level down) above the symbol, whose button selects it.
            // The label is hovered, dragged and clicked; its fields call it as they are selected, left and typed in.
            ["DotPrefab"] = new Spec("Chamber", typeof(ChamberProperties)).Child("ReferenceText", typeof(Image), typeof(PropertiesScript))
                .Place("ChamberProperties.ReferenceInputField", "ReferenceText/Fields/Ref").Place("PropertiesScript.RefInputField", "ReferenceText/Fields/Ref")
                .Place("ChamberProperties.ILInputField", "ReferenceText/Fields/IL").Place("PropertiesScript.ILInputField", "ReferenceText/Fields/IL")
                .Place("PropertiesScript.cmproperties", ".").Place("PropertiesScript.Selected", "TextSelected").Then(Chamber).Then(ChamberLabel),
            ["AcoPrefab"] = new Spec("Aco", typeof(DrainScript), typeof(Image)).Child("Point", typeof(ChamberProperties)).Then(Chamber),
            ["BlindPoint_Prefab"] = new Spec("Chamber", typeof(ChamberProperties)),
            // The pipe's labels lie above its overlay band, so a press on a label reaches the label.
            ["LinePrefab"] = new Spec(null, typeof(LineRenderer), typeof(lineController))
                .Then(p => p.GetComponent<lineController>().ReferenceParent.SetSiblingIndex(p.transform.childCount - 1)),
            // A pipe's label: its text is dragged within the label's area from a press; empty, it lets the pointer through.
            // A click edits it; its field fills it. The overlay: a thin band along the pipe, pressed and hovered.
            ["refprefab"] = new Spec(null, typeof(ReferenceScript)).Place("ReferenceScript.dragscript", "Reference").Place("DragScriptWorld.Area", "Area")
                .Place("ReferenceScript.PipeReference", "Reference/PipeReference").Then(p =>
            {
                ReferenceScript r = p.GetComponent<ReferenceScript>();
                Image field = r.PipeReference.GetComponent<Image>();
                // The field's own image is hidden and takes no raycast, so a press falls to the
                // Reference label behind it.
                field.enabled = false;
                field.raycastTarget = false;
                Stretch((RectTransform)r.PipeReference.transform);
                // The text starts at the text editor's global size (TextEditorScript.globalFontSize, 10px).
                r.PipeReference.textComponent.fontSize = 10f;
                GameObject label = r.Reference.gameObject;
                EventRelay.Bind(label, EventTriggerType.PointerClick, r, "OnClick");
                EventRelay.Bind(label, EventTriggerType.PointerEnter, r, "Hover");
                EventRelay.Bind(label, EventTriggerType.PointerExit, r, "HoverExit");
                // The drag starts on the press itself, through dragscript.BeginDrag, rather than
                // on BeginDrag after the first move.
                EventRelay.Bind(label, EventTriggerType.PointerDown, r.dragscript, "BeginDrag");
            }),
            ["OverlayPrefab"] = new Spec(null, typeof(OverlayLine)).On(EventTriggerType.PointerEnter, typeof(OverlayLine), "PipeHover")
                .On(EventTriggerType.PointerExit, typeof(OverlayLine), "ExitPipeHover").Then(Overlay),
            ["ArrowPrefab"] = new Spec(null, typeof(Image)).Then(p => p.GetComponent<Image>().raycastTarget = false),
            ["DefectPrefab"] = new Spec(null, typeof(DefectScript)),
            // ShapeScript.ApplySorting sets the sorting order of the shape's own Canvas.
            // A click selects the shape (on its body or its outline), a drag moves it; its handles scale it, the rotate handle turns it.
            ["SquarePrefab"] = new Spec("Shape", typeof(Image), typeof(Canvas), typeof(ShapeScript), typeof(ScalePointScaler), typeof(RotationScript))
                .On(EventTriggerType.PointerClick, typeof(ShapeScript), "Select").On(EventTriggerType.BeginDrag, typeof(ShapeScript), "Drag")
                .On(EventTriggerType.EndDrag, typeof(ShapeScript), "Drop").Then(Shape).Then(ScaleHandles),
            ["CirclePrefab"] = new Spec("Shape", typeof(Image), typeof(Canvas), typeof(ShapeScript), typeof(ScalePointScaler), typeof(RotationScript))
                .On(EventTriggerType.PointerClick, typeof(ShapeScript), "Select").On(EventTriggerType.BeginDrag, typeof(ShapeScript), "Drag")
                .On(EventTriggerType.EndDrag, typeof(ShapeScript), "Drop").Then(Shape).Then(ScaleHandles),
            ["LineBasePrefab"] = new Spec("LineShape", typeof(LineRenderer), typeof(LineDrawController)),
            // A press on a point selects it (a right press makes it a curve point); a drag moves it.
            ["LinePointPrefab"] = new Spec("LineShapePoint", typeof(Image), typeof(Button), typeof(LinePointScript))
                .On(EventTriggerType.PointerDown, typeof(LinePointScript), "Select").On(EventTriggerType.PointerEnter, typeof(LinePointScript), "Hover")
                .On(EventTriggerType.PointerExit, typeof(LinePointScript), "Exit").On(EventTriggerType.BeginDrag, typeof(LinePointScript), "Drag")
                .On(EventTriggerType.EndDrag, typeof(LinePointScript), "Drop").Then(Point),
            ["SegmentPrefab"] = new Spec("LineSegmentE", typeof(Image), typeof(Button), typeof(LineSegmentScript))
                .On(EventTriggerType.PointerClick, typeof(LineSegmentScript), "SelectLine").On(EventTriggerType.PointerEnter, typeof(LineSegmentScript), "Hover")
                .On(EventTriggerType.PointerExit, typeof(LineSegmentScript), "HoverExit").On(EventTriggerType.BeginDrag, typeof(LineSegmentScript), "BeginDrag")
                .On(EventTriggerType.EndDrag, typeof(LineSegmentScript), "EndDrag"),
            // A plot: its outline (LineRenderer), its sorting group, and the filled mesh's filter and renderer in a child.
            ["PlotBasePrefab"] = new Spec("Plot", typeof(LineRenderer), typeof(SortingGroup), typeof(LineGenerator), typeof(MeshClickHandler))
                .Child("Fill", typeof(MeshFilter), typeof(MeshRenderer)).Then(p => p.GetComponent<LineRenderer>().sharedMaterial = p.GetComponent<LineGenerator>().DefaultLine),
            ["PointPrefab"] = new Spec("PlotPoint", typeof(Image), typeof(Button), typeof(PlotPointScript), typeof(MoveWithGridScript))
                .On(EventTriggerType.PointerDown, typeof(PlotPointScript), "SelectPoint").On(EventTriggerType.PointerEnter, typeof(PlotPointScript), "Hover")
                .On(EventTriggerType.PointerExit, typeof(PlotPointScript), "Exit").On(EventTriggerType.BeginDrag, typeof(PlotPointScript), "Drag")
                .On(EventTriggerType.EndDrag, typeof(PlotPointScript), "Drop").On(EventTriggerType.PointerEnter, typeof(MoveWithGridScript), "Hover")
                .On(EventTriggerType.PointerExit, typeof(MoveWithGridScript), "HoverExit").On(EventTriggerType.BeginDrag, typeof(MoveWithGridScript), "Drag")
                .On(EventTriggerType.EndDrag, typeof(MoveWithGridScript), "Drop").Then(Point),
            // Opening a drawing clears the normal colour of the text box's own button.
            // A click in its field selects the box (field and box tagged "TextBox", as TextEditorScript looks for); handles scale it.
            ["TextBoxPrefab"] = new Spec("TextBox", typeof(Button), typeof(TextBoxScript), typeof(ScalePointScaler)).Then(p =>
            {
                TextBoxScript box = p.GetComponent<TextBoxScript>();
                // Only the field is tagged here; the root's "TextBox" tag comes from its Spec.
                box.TextBoxField.gameObject.tag = "TextBox";
                // No highlight: the field's image starts clear (a drawing opened with an unhighlighted box keeps it so).
                box.TextBoxField.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
                // The field fills the whole box.
                RectTransform field = (RectTransform)box.TextBoxField.transform;
                field.anchorMin = Vector2.zero;
                field.anchorMax = Vector2.one;
                field.sizeDelta = Vector2.zero;
                EventRelay.Bind(box.TextBoxField.gameObject, EventTriggerType.PointerClick, box, "TextBoxClick");
            }).Then(ScaleHandles),
            // A bush or tree: its image is the shape's infill.
            // A click selects it (Delete removes it), a drag moves it; its scale handle, at the top right corner, is held to scale it.
            ["AssetPrefab"] = new Spec("Asset", typeof(Image), typeof(Canvas), typeof(ShapeScript), typeof(ObjEditScript))
                .Place("ShapeScript.Infil", ".").On(EventTriggerType.PointerClick, typeof(ObjEditScript), "Select")
                .On(EventTriggerType.PointerEnter, typeof(ObjEditScript), "Hover").On(EventTriggerType.PointerExit, typeof(ObjEditScript), "HoverExit")
                .On(EventTriggerType.BeginDrag, typeof(ObjEditScript), "Drag").On(EventTriggerType.EndDrag, typeof(ObjEditScript), "Drop").Then(Shape).Then(p =>
                {
                    ObjEditScript asset = p.GetComponent<ObjEditScript>();
                    // The handle is anchored at (1, 1), the top right corner, with no offset.
                    GameObject handle = Handle(asset.ScalePoints, "ScaleHandle", new Vector2(1f, 1f), Vector2.zero);
                    // Scaling lasts from the pointer down on the handle until the pointer up.
                    EventRelay.Bind(handle, EventTriggerType.PointerDown, asset, "ScaleDrag");
                    EventRelay.Bind(handle, EventTriggerType.PointerUp, asset, "ScaleDrop");
                }),
            // A dimension's brackets and line let the pointer through to the points they end on.
            ["BracketPrefab"] = new Spec(null, typeof(Image)).Then(p => p.GetComponent<Image>().raycastTarget = false),
            // A dimension's label: its field and its mover on the root, tagged as SaveManager and TextEditorScript look for.
            // A drag moves it; selecting its field selects the dimension and hands the field to the text editor.
            ["TextPrefab_Dim"] = new Spec("Dimension", typeof(TextInputScript)).Place("TextInputScript.inputField", ".").Place("TextInputScript.moveobj", ".")
                .On(EventTriggerType.BeginDrag, typeof(MoveObject), "Drag", "true").On(EventTriggerType.EndDrag, typeof(MoveObject), "Drop").Then(p =>
                {
                    TextInputScript label = p.GetComponent<TextInputScript>();
                    // Both listeners are on onSelect and run in the order they are added: Select
                    // first, then SendToTextEditor.
                    EventRelay.Bind(label.inputField.onSelect, p, label, "Select");
                    EventRelay.Bind(label.inputField.onSelect, p, label, "SendToTextEditor");
                    EventRelay.Bind(label.inputField.onDeselect, p, label, "Deselect");
                }),
            // A legend key, a row of the legend's width (80 x 15), is hovered and dragged; its button lies behind its text, so the text can be clicked.
            // Its children fill it, but for its icon, which LegendScript sizes.
            ["KeyPrefab"] = new Spec(null, typeof(Image), typeof(Canvas), typeof(LegendKeyScript)).On(EventTriggerType.PointerEnter, typeof(LegendKeyScript), "Hover")
                .On(EventTriggerType.PointerExit, typeof(LegendKeyScript), "HoverExit").On(EventTriggerType.BeginDrag, typeof(LegendKeyScript), "Drag")
                .On(EventTriggerType.EndDrag, typeof(LegendKeyScript), "Drop").Then(p =>
                {
                    LegendKeyScript key = p.GetComponent<LegendKeyScript>();
                    ((RectTransform)p.transform).sizeDelta = new Vector2(80f, 15f);
                    // As the first child, the button is drawn behind its siblings. Raycast also
                    // ranks it below them, so a press on the text reaches the text.
                    key.ButtonImage.transform.SetSiblingIndex(0);
                    foreach (Transform child in p.transform)
                    {
                        // The icon keeps the size LegendScript gives it.
                        if (child != key.Icon.transform)
                        {
                            Stretch((RectTransform)child);
                        }
                    }
                }),
            ["RDFieldPrefab"] = new Spec(null, typeof(Image), typeof(Button), typeof(RDFieldBttn)),
            ["HelpTextPrefab"] = new Spec(null).Child("Icon", typeof(Image)).Child("Text", typeof(TextMeshProUGUI)),
            // A title block row, 80 x 30: its header field over its content field.
            ["BlockPrefab"] = new Spec(null, typeof(BlockScript)).Then(p =>
            {
                BlockScript row = p.GetComponent<BlockScript>();
                // The header is 14 high with its centre 8 up; the content is 16 high with its
                // centre 7 down. With centred pivots they span y 1..15 and -15..1, so together
                // they fill the 30-high row without overlapping.
                row.rect.sizeDelta = new Vector2(80f, 30f);
                row.HeaderText.GetComponent<RectTransform>().sizeDelta = new Vector2(80f, 14f);
                row.HeaderText.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 8f);
                row.ContentText.GetComponent<RectTransform>().sizeDelta = new Vector2(80f, 16f);
                row.ContentText.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -7f);
                // Editing a row's fields marks the title block as being edited.
                foreach (TMP_InputField field in new[] { row.HeaderText, row.ContentText })
                {
                    EventRelay.Bind(field.onSelect, p, row, "Select");
                    EventRelay.Bind(field.onDeselect, p, row, "Deselect");
                }
            }),
            ["ExportOverlay"] = new Spec(null, typeof(Image)),
        };

        // Where a prefab component's field points inside its prefab ("." the prefab's root, "a/b" under it).
        internal static readonly Dictionary<string, string> Places = new Dictionary<string, string>
        {
            ["DrawingManager.Drawing"] = ".",
            ["DrawingManager.overlayImage"] = "ReferenceImage",
            ["GridManager.overlayImage"] = "ReferenceImage",
            ["GridManager.cursor"] = "Cursor",
            ["GridManager.mshrenderer"] = "Grid",
            // The ACO's chamber sits on its connection point.
            ["DrainScript.Point"] = "Point",
            ["DrainScript.Dot"] = "Point",
            ["lineController.ThisLineRenderer"] = ".",
            ["LineDrawController.lr"] = ".",
            ["LineGenerator.LR"] = ".",
            ["LinePointScript.bttn"] = ".",
            ["PlotPointScript.bttn"] = ".",
            ["LineSegmentScript.Image"] = ".",
            // OverlayLine.Start takes its button from OverlayGlow.
            ["OverlayLine.OverlayGlow"] = "OverlayGlow",
            ["OverlayLine.OverlayBttn"] = "OverlayGlow",
            ["MeshClickHandler.lineGenerator"] = ".",
            ["BlockScript.rect"] = ".",
        };

        /// <summary>
        /// Cache by prefab name; an entry is stored before the prefab is filled in.
        /// </summary>
        private static readonly Dictionary<string, GameObject> built = new Dictionary<string, GameObject>();

        internal static void Clear()
        {
            built.Clear();
        }

        internal static bool InDrawing(Type t)
        {
            foreach (Type d in DrawingScripts)
            {
                // This is also true when t is a base type or interface of a drawing script.
                if (t.IsAssignableFrom(d))
                {
                    return true;
                }
            }
            return false;
        }

        // Asked of a field with no place (Builder looks the places up first): every GameObject field of RoadTool is a prefab
        // (its road pieces; its RoadParent is a place).
        internal static bool IsPrefabField(string key, string name)
        {
            // The "prefab" match ignores case, so a field named "dotPREFAB" counts too.
            return key.StartsWith("RoadTool.", StringComparison.Ordinal) || PrefabFields.ContainsKey(key)
                || name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        internal static string NameFor(string key, string name)
        {
            string mapped;
            return PrefabFields.TryGetValue(key, out mapped) ? mapped : name;
        }

        // The prefab of that name, built the first time it is asked for.
        internal static GameObject Get(string name)
        {
            GameObject prefab;
            if (built.TryGetValue(name, out prefab))
            {
                return prefab;
            }
            // The entry is cached before building. A field that names the prefab being built gets
            // this same object back instead of starting another build.
            prefab = Engine.NewUIObject(name);
            Engine.MakePrefab(prefab);
            built[name] = prefab;
            // The drawing is built by its own method: it uses no Spec and skips PointerOnBody.
            if (name == "BlankDrawingPrefab")
            {
                BuildDrawing(prefab);
                return prefab;
            }
            Spec spec;
            if (!Specs.TryGetValue(name, out spec))
            {
                // RoadTool's pieces (Straight_Road_D, Bend_90_Road_T, …) are roads; other prefabs are plain objects.
                spec = name.Contains("_Road_") ? new Spec("Road", typeof(Image), typeof(RoadScript)) : new Spec(null);
            }
            if (spec.Tag != null)
            {
                prefab.tag = spec.Tag;
            }
            Dictionary<Type, Component> local = new Dictionary<Type, Component>();
            // The spec's places are laid over a copy, so they apply only to this prefab.
            Dictionary<string, string> places = new Dictionary<string, string>(Places);
            foreach (KeyValuePair<string, string> place in spec.Places)
            {
                places[place.Key] = place.Value;
            }
            Builder b = new Builder(prefab, true, local, places);
            List<Component> made = new List<Component>();
            foreach (Type t in spec.Components)
            {
                Component c = prefab.AddComponentInternal(t);
                // Only the game's own scripts, from MenuManager's assembly, are recorded; Unity
                // components are not.
                if (t.Assembly == typeof(MenuManager).Assembly)
                {
                    // A field of a script type the prefab's root holds names that script.
                    local[t] = c;
                }
                made.Add(c);
            }
            // Children are made after the root components, and Fill runs only once everything
            // exists. A field can therefore resolve to a script on the root or on any child.
            foreach (KeyValuePair<string, Type[]> child in spec.Children)
            {
                GameObject go = b.At(child.Key);
                foreach (Type t in child.Value)
                {
                    made.Add(b.Add(go, t, 0));
                }
            }
            foreach (Component c in made)
            {
                if (c.GetType().Assembly == typeof(MenuManager).Assembly)
                {
                    b.Fill(c, 0);
                }
            }
            foreach ((EventTriggerType type, Type script, string method, string argument) in spec.Events)
            {
                // The script must be on the root, because GetComponentOfType looks only there.
                EventRelay.Bind(prefab, type, prefab.GetComponentOfType(script), method, argument);
            }
            // The Then steps run after the events are bound. PointerOnBody runs last, so a graphic
            // that a Then step gave an EventTrigger keeps taking raycasts.
            spec.Done?.Invoke(prefab);
            PointerOnBody(prefab);
            return prefab;
        }

        // The pointer hits a drawn object's body (its root), its controls and what its event triggers bind; the decorations
        // inside let it through.
        private static void PointerOnBody(GameObject prefab)
        {
            foreach (Graphic g in prefab.GetComponentsInChildrenAll<Graphic>())
            {
                // The root's graphic is left as it is, including any raycastTarget a Then step
                // switched off. This only turns raycasts off and never back on.
                if (g.gameObject != prefab && g.GetComponent<Selectable>() == null && g.GetComponent<EventTrigger>() == null)
                {
                    g.raycastTarget = false;
                }
            }
        }

        // A chamber's symbol takes the pointer and the click; its label sits above it.
        private static void Chamber(GameObject prefab)
        {
            ChamberProperties c = prefab.GetComponentInChildren<ChamberProperties>();
            // The symbol's own Button calls Click through a persistent listener.
            c.Chamber.GetComponent<Button>().onClick.AddPersistentListener(c.Click);
            EventRelay.Bind(c.Chamber, EventTriggerType.PointerEnter, c, "Hover");
            EventRelay.Bind(c.Chamber, EventTriggerType.PointerExit, c, "ExitHover");
            // Only DotPrefab's label holds a PropertiesScript; for AcoPrefab the label setup is
            // skipped.
            if (c.ReferenceText.GetComponent<PropertiesScript>() != null)
            {
                ((RectTransform)c.ReferenceText.transform).anchoredPosition = new Vector2(0f, 75f);
                // The label sits 75 units above the symbol.
                c.ReferenceInputField.gameObject.tag = c.ILInputField.gameObject.tag = "ChamberText";
                ((TMP_Text)c.ReferenceInputField.placeholder).text = "Ref";
                ((TMP_Text)c.ILInputField.placeholder).text = "IL";
                c.ReferenceInputField.textComponent.textWrappingMode = c.ILInputField.textComponent.textWrappingMode = TextWrappingModes.NoWrap;
            }
            // The pipes of tanks and rectangular chambers join at their sides.
            ((RectTransform)c.AttachPointA.transform).anchoredPosition = new Vector2(-40f, 0f);
            ((RectTransform)c.AttachPointB.transform).anchoredPosition = new Vector2(40f, 0f);
        }

        // The overlay's glow fills its thin band; a press on it goes to OverlayLine.Click.
        private static void Overlay(GameObject prefab)
        {
            OverlayLine o = prefab.GetComponent<OverlayLine>();
            ((RectTransform)prefab.transform).sizeDelta = new Vector2(100f, 12f);
            RectTransform glow = (RectTransform)o.OverlayGlow.transform;
            glow.anchorMin = Vector2.zero;
            glow.anchorMax = Vector2.one;
            glow.sizeDelta = Vector2.zero;
            EventRelay.Bind(prefab, EventTriggerType.PointerDown, o, "Click");
        }

        // A point of a line or plot, 20 units wide.
        private static void Point(GameObject prefab)
        {
            ((RectTransform)prefab.transform).sizeDelta = new Vector2(20f, 20f);
        }

        // A shape's outline and handles stretch with it; a click on the outline selects it.
        private static void Shape(GameObject prefab)
        {
            ShapeScript shape = prefab.GetComponent<ShapeScript>();
            Stretch(shape.outline.rectTransform);
            Stretch((RectTransform)shape.ScalePoints.transform);
            // The outline's OnClick is a plain event, bound through the relay kept on the root.
            EventRelay.Bind(shape.outline.OnClick, prefab, shape, "Select");
        }

        private static void Stretch(RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.sizeDelta = Vector2.zero;
        }

        // The eight scale handles of ScalePointScaler at the corners and edges (held to scale, with the cursor's angle while
        // hovered), and the rotate handle above the top edge where the object turns (RotationScript).
        private static void ScaleHandles(GameObject prefab)
        {
            ScalePointScaler scaler = prefab.GetComponent<ScalePointScaler>();
            ShapeScript shape = prefab.GetComponent<ShapeScript>();
            // The prefab must hold either a ShapeScript or a TextBoxScript; TextBoxPrefab has only
            // the latter.
            GameObject points = shape != null ? shape.ScalePoints : prefab.GetComponent<TextBoxScript>().ScalePoints;
            // Each handle's angle is the cursor direction passed to Hover. Opposite corners share
            // an angle (TopLeft and BottomRight 135, TopRight and BottomLeft 45), top and bottom
            // edges use 90, and left and right edges use 0.
            foreach ((string name, float x, float y, int angle) in new[]
            {
                ("TopLeft", 0f, 1f, 135), ("Top", 0.5f, 1f, 90), ("TopRight", 1f, 1f, 45), ("Right", 1f, 0.5f, 0),
                ("BottomRight", 1f, 0f, 135), ("Bottom", 0.5f, 0f, 90), ("BottomLeft", 0f, 0f, 45), ("Left", 0f, 0.5f, 0),
            })
            {
                GameObject handle = Handle(points, name, new Vector2(x, y), Vector2.zero);
                // The handler name is built from the handle's name, for example "OnTopLeftDrag",
                // so ScalePointScaler must have a method of that exact name.
                EventRelay.Bind(handle, EventTriggerType.PointerDown, scaler, "On" + name + "Drag");
                EventRelay.Bind(handle, EventTriggerType.PointerUp, scaler, "StopDrag");
                EventRelay.Bind(handle, EventTriggerType.PointerEnter, scaler, "Hover", angle.ToString());
                EventRelay.Bind(handle, EventTriggerType.PointerExit, scaler, "ExitHover");
            }
            RotationScript rotation = prefab.GetComponent<RotationScript>();
            if (rotation != null)
            {
                // The rotate handle sits at the top centre, 20 units above the edge.
                EventRelay.Bind(Handle(points, "Rotate", new Vector2(0.5f, 1f), new Vector2(0f, 20f)), EventTriggerType.PointerDown, rotation, "EnableRotate");
            }
        }

        // A handle, 8 units square, at an anchor of its parent: an empty image that takes the pointer.
        private static GameObject Handle(GameObject parent, string name, Vector2 anchor, Vector2 offset)
        {
            GameObject handle = Engine.NewUIObject(name, parent.transform);
            RectTransform rt = (RectTransform)handle.transform;
            rt.anchorMin = rt.anchorMax = anchor;
            rt.sizeDelta = new Vector2(8f, 8f);
            rt.anchoredPosition = offset;
            // The image is clear, so the handle is invisible yet still a Graphic that can take
            // raycasts. Its trigger keeps it out of PointerOnBody's switch-off.
            handle.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
            return handle;
        }

        // The chamber label's bindings: hovered, pressed, dragged, released (after a click or a drag), clicked and deselected, and its two fields.
        private static void ChamberLabel(GameObject prefab)
        {
            PropertiesScript label = prefab.GetComponentInChildren<PropertiesScript>();
            // Labels without a PropertiesScript, such as those of BlindPoint_Prefab and AcoPrefab,
            // get none of these bindings.
            if (label == null)
            {
                return;
            }
            GameObject go = label.gameObject;
            foreach ((EventTriggerType type, string method) in new[]
            {
                (EventTriggerType.PointerEnter, "Hover"), (EventTriggerType.PointerExit, "ExitHover"), (EventTriggerType.PointerDown, "PotentialDragEvent"),
                (EventTriggerType.BeginDrag, "Drag"), (EventTriggerType.PointerUp, "Drop"), (EventTriggerType.PointerClick, "BoxClick"),
                (EventTriggerType.PointerClick, "SelectReferences"), (EventTriggerType.Deselect, "BoxDeselect"),
            })
            {
                EventRelay.Bind(go, type, label, method);
            }
            EventRelay.Bind(label.RefInputField.onSelect, go, label, "RefInputSelect");
            EventRelay.Bind(label.RefInputField.onDeselect, go, label, "RefInputDeselect");
            EventRelay.Bind(label.RefInputField.onValueChanged, go, label, "SetChamberObjName");
            EventRelay.Bind(label.ILInputField.onSelect, go, label, "ILInputSelect");
            EventRelay.Bind(label.ILInputField.onDeselect, go, label, "ILInputDeselect");
        }

        // BlankDrawingPrefab: a 2000 x 2000 drawing, 10 units in front of the camera it is made under.
        private static void BuildDrawing(GameObject root)
        {
            // A world-space canvas (RenderMode 2): the drawn objects' own canvases nest in it.
            ((Canvas)root.AddComponentInternal(typeof(Canvas))).renderMode = (RenderMode)2;
            // The root is a 2000 by 2000 canvas, placed at local z 10.
            RectTransform rt = (RectTransform)root.transform;
            rt.sizeDelta = new Vector2(2000f, 2000f);
            rt.localPosition = new Vector3(0f, 0f, 10f);

            Dictionary<Type, Component> local = new Dictionary<Type, Component>();
            Dictionary<string, string> places = new Dictionary<string, string>(Places);
            foreach (string[] row in DrawingParents)
            {
                for (int i = 1; i < row.Length; i++)
                {
                    // Every field in a row points to the parent named in that row's first column.
                    places[row[i]] = row[0];
                }
            }
            Builder b = new Builder(root, true, local, places);

            // The grid: a quad as large as the drawing, behind everything.
            GameObject grid = new GameObject("Grid");
            grid.transform.SetParent(root.transform, false);
            // Scaled 2000 by 2000, the grid matches the canvas size.
            grid.transform.localScale = new Vector3(2000f, 2000f, 1f);
            grid.AddComponentInternal(typeof(MeshRenderer));
            ((Renderer)grid.GetComponentOfType(typeof(Renderer))).sharedMaterial = Assets.NewMaterial("Grid");

            // The empty canvas: takes the pointer where no drawn object does (its event trigger calls Hover/HoverExit).
            GameObject pen = b.At("PenCanvas");
            ((RectTransform)pen.transform).sizeDelta = new Vector2(2000f, 2000f);
            // The Image is what makes the empty canvas take the pointer.
            b.Add(pen, typeof(Image), 0);

            // Above the canvas, taking the pointer only while edited (OverlaySettings.EditOverlayMode): hovered and dragged there.
            GameObject image = b.At("ReferenceImage");
            ((RectTransform)image.transform).sizeDelta = new Vector2(2000f, 2000f);
            ((RawImage)b.Add(image, typeof(RawImage), 0)).raycastTarget = false;
            // Drags and zooms the reference image in the overlay editor (OverlaySettings finds it there).
            Component input = b.Add(image, typeof(RawImageInput), 0);
            EventRelay.Bind(image, EventTriggerType.PointerEnter, input, "OnHover");
            EventRelay.Bind(image, EventTriggerType.PointerExit, input, "OnHoverExit");
            EventRelay.Bind(image, EventTriggerType.BeginDrag, input, "OnBeginDrag");
            EventRelay.Bind(image, EventTriggerType.EndDrag, input, "OnEndDrag");
            // While the image is inactive, Raycast skips it and everything under it.
            image.SetActive(false);

            // The parents are asked for after PenCanvas and ReferenceImage. Coming later in the
            // hierarchy, drawn objects rank above both in Raycast, and each row ranks above the
            // rows before it.
            foreach (string[] row in DrawingParents)
            {
                b.At(row[0]);
            }

            List<Component> made = new List<Component>();
            foreach (Type t in DrawingScripts)
            {
                // The grid and pen scripts go on those objects; DrawingManager, SaveManager and
                // PanScript go on the root; every other tool goes on a child named after its type.
                GameObject at = t == typeof(GridManager) ? grid : t == typeof(PenCanvas) ? pen
                    : t == typeof(DrawingManager) || t == typeof(SaveManager) || t == typeof(PanScript) ? root : b.At(t.Name);
                Component c = at.AddComponentInternal(t);
                local[t] = c;
                made.Add(c);
            }
            // PenCanvas is looked up in local, so these bindings must come after the loop above.
            EventRelay.Bind(pen, EventTriggerType.PointerEnter, local[typeof(PenCanvas)], "Hover");
            EventRelay.Bind(pen, EventTriggerType.PointerExit, local[typeof(PenCanvas)], "HoverExit");

            // Fill runs only after all scripts are added, so any drawing script's field can name
            // any other drawing script.
            foreach (Component c in made)
            {
                b.Fill(c, 0);
            }
        }

        private sealed class Spec
        {
            internal readonly string Tag;
            internal readonly Type[] Components;
            internal readonly List<KeyValuePair<string, Type[]>> Children = new List<KeyValuePair<string, Type[]>>();
            internal readonly Dictionary<string, string> Places = new Dictionary<string, string>();

            internal Spec(string tag, params Type[] components)
            {
                Tag = tag;
                Components = components;
            }

            // Where a field points in this prefab, over the common places.
            internal Spec Place(string field, string path)
            {
                Places[field] = path;
                return this;
            }

            internal Spec Child(string path, params Type[] components)
            {
                Children.Add(new KeyValuePair<string, Type[]>(path, components));
                return this;
            }

            // An event trigger on the root calling a handler of one of its scripts.
            internal readonly List<(EventTriggerType, Type, string, string)> Events = new List<(EventTriggerType, Type, string, string)>();

            // What the editor set by hand on the prefab, done once it is built.
            internal Action<GameObject> Done;

            internal Spec Then(Action<GameObject> done)
            {
                // Then steps add up and run in the order they were added.
                Done += done;
                return this;
            }

            internal Spec On(EventTriggerType type, Type script, string method, string argument = null)
            {
                Events.Add((type, script, method, argument));
                return this;
            }
        }
    }

    internal static class HierarchyExtensions
    {
        // Every component of the type in the hierarchy, active or not (a prefab's objects are out of the scene).
        internal static List<T> GetComponentsInChildrenAll<T>(this GameObject go) where T : class
        {
            List<T> list = new List<T>();
            foreach (Component c in go.components)
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }
            foreach (Transform child in go.transform)
            {
                list.AddRange(child.gameObject.GetComponentsInChildrenAll<T>());
            }
            return list;
        }
    }

    // An event's persistent call, as the editor stores one: the handler (and its argument) is named, so that a clone calls
    // its own copy.
    public class EventRelay : MonoBehaviour
    {
        public Component target;
        public string method;
        public string argument;

        // An event trigger's entry.
        internal static void Bind(GameObject go, EventTriggerType type, Component target, string method, string argument = null)
        {
            // A single EventTrigger on each object holds all of that object's entries.
            EventTrigger trigger = go.GetComponent<EventTrigger>() ?? go.AddComponent<EventTrigger>();
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = type;
            // Each entry gets its own relay, kept on go next to the trigger.
            entry.callback.AddPersistentListener(New(go, target, method, argument).Call);
            trigger.triggers.Add(entry);
        }

        // An input field's event (On Select, On Deselect, On Value Changed), the relay kept on go.
        internal static void Bind(UnityEvent<string> fieldEvent, GameObject go, Component target, string method)
        {
            fieldEvent.AddPersistentListener(New(go, target, method, null).Call);
        }

        // A plain event (a graphic's On Click), the relay kept on go.
        internal static void Bind(UnityEvent plainEvent, GameObject go, Component target, string method)
        {
            plainEvent.AddPersistentListener(New(go, target, method, null).Call);
        }

        private static EventRelay New(GameObject go, Component target, string method, string argument)
        {
            EventRelay relay = go.AddComponent<EventRelay>();
            relay.target = target;
            relay.method = method;
            relay.argument = argument;
            return relay;
        }

        public void Call()
        {
            // A relay with no target does nothing.
            if (target != null)
            {
                Player.Invoke(target, method, argument);
            }
        }

        /// <summary>
        /// The event data is ignored; the handler is called with the stored argument only.
        /// </summary>
        public void Call(BaseEventData data)
        {
            Call();
        }

        /// <summary>
        /// The field's text is ignored as well.
        /// </summary>
        public void Call(string text)
        {
            Call();
        }
    }
}
