// The scene, built in code as the Unity editor's scene file would hold it: one object per scene-level script under a
// screen-space canvas, the objects their inspector fields name (one generic rule, see Builder), and a short table of what
// the code then reads from particular objects.
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandIn;

namespace DrainPlanPlayer
{
    internal static class Scene
    {
        // The scene-level scripts: those the code finds with FindFirstObjectByType and does not make from a prefab.
        // Each row is one GameObject under the canvas (named after its first script); scripts that reach each other
        // with GetComponent share a row. Start comes in this order: first the scripts whose Start MenuManager's Start
        // relies on (Toolbar's lookups, used when it creates the drawing), then MenuManager, then those whose Start
        // looks up the drawing's tools.
        internal static readonly Type[][] Scripts =
        {
            new[] { typeof(MessagePromptScript) },
            new[] { typeof(HelperTextScript) },
            new[] { typeof(CursorManager) },
            new[] { typeof(SortingManager) },
            new[] { typeof(ChambersManager) },
            new[] { typeof(QuickPromptScript) },
            new[] { typeof(ChamberStyleManager) },
            new[] { typeof(ChamberPropertiesManager) },
            new[] { typeof(Toolbar), typeof(ActionManager), typeof(MapManager), typeof(PlotManager) },
            new[] { typeof(SelectionManager) },
            new[] { typeof(SelectModeScript) },
            new[] { typeof(LayerScript) },
            new[] { typeof(MenuScript) },
            new[] { typeof(NewDrawingManager) },
            new[] { typeof(RecentDrawingScript) },
            new[] { typeof(SaveCheckScript) },
            new[] { typeof(AutoSaveManager) },
            new[] { typeof(MenuManager) },
            new[] { typeof(OverlayManager), typeof(OverlaySettings) },
            new[] { typeof(GridSettings) },
            new[] { typeof(ObjectSelectManager) },
            new[] { typeof(TextEditorScript), typeof(ShapeEditorScript), typeof(StyleEditor) },
            new[] { typeof(PropertiesScript) },
            new[] { typeof(LinePropertiesManager) },
            new[] { typeof(ZoomSlider) },
            new[] { typeof(InputTabNavigation) },
            new[] { typeof(RealTimeResizeHandler) },
            new[] { typeof(TitleBlockScript) },
            new[] { typeof(LegendScript) },
            new[] { typeof(ExportModeManager) },
            new[] { typeof(PDFExporter) },
            new[] { typeof(GoogleMapsScript) },
            new[] { typeof(ProgressPrompt) },
            new[] { typeof(LicenseManager) },
            new[] { typeof(UpdateManager) },
        };

        // Where a field's object lives when it is not a new child of its owner ("@Type/..." = under a scene-level
        // script's object, "x/y" = under the canvas). Fields of several scripts that name one object point at the same place.
        internal static readonly Dictionary<string, string> Places = new Dictionary<string, string>
        {
            // CreateBlankDrawing: ToolSelection.GetComponentInParent<SelectionManager>().
            ["MenuManager.ToolSelection"] = "@SelectionManager/ToolSelection",
            ["MenuScript.FileMenu"] = "@MenuManager/FileMenu",
            ["SelectModeScript.DrainTools"] = "@Toolbar/DrainTools",
            ["SelectModeScript.Environmenttools"] = "@Toolbar/EnvironmentTools",
            // The new-drawing dialog is NewDrawingManager's object: Return creates a drawing only while the dialog is open.
            ["SelectModeScript.CreateDrawingMenu"] = "@NewDrawingManager",
            ["MenuManager.NewDrawingUI"] = "@NewDrawingManager",
            ["OverlaySettings.MainToolsContent"] = "@MenuManager/MainToolsContent",
            ["RealTimeResizeHandler.contextTitle"] = "@MenuManager/contextTitle",
            ["LegendScript.TitleBlock"] = "@MenuManager/TittleBlock",
            // The legend is the title block's last row; its keys' parent lays them out.
            ["TitleBlockScript.LegendBlock"] = "@LegendScript",
            ["ExportModeManager.legendGLG"] = "@LegendScript/LegendParent",
            // The legend's content rect, which grows by a key's height for each key, is the keys' parent.
            ["LegendScript.contentRect"] = "@LegendScript/LegendParent",
            // The line type options are buttons holding their label or preview (ShapeEditorScript reads label.parent's Button).
            ["ShapeEditorScript.NoLineText"] = "@ShapeEditorScript/no_Line_type/NoLineText",
            ["ShapeEditorScript.DefaultLineImage"] = "@ShapeEditorScript/default_line_type/DefaultLineImage",
            ["ShapeEditorScript.DashedImage"] = "@ShapeEditorScript/dashed_line_type/DashedImage",
            ["ShapeEditorScript.DottedImage"] = "@ShapeEditorScript/dotted_line_type/DottedImage",
            ["TextEditorScript.BoldOption"] = "@TextEditorScript/Content/Bold/BoldOption",
            ["TextEditorScript.ItalicOption"] = "@TextEditorScript/Content/Italic/ItalicOption",
            ["TextEditorScript.UnderlineOption"] = "@TextEditorScript/Content/Underline/UnderlineOption",
            ["TextEditorScript.HighlightOption"] = "@TextEditorScript/Content/Highlight/HighlightOption",
            // The line properties' line type preview (a part of the panel, though its name says "current").
            ["LineTypeScript.CurrentLineType"] = "@LinePropertiesManager/LineProperiesUI/CurrentLineType",
            // The activation menu is the key prompt: the key field is in it, and Return validates while it shows.
            ["LicenseManager.LicenseKeyPrompt"] = "@LicenseManager/ActivateMenu",
            ["LicenseManager.licenseKeyInput"] = "@LicenseManager/ActivateMenu/licenseKeyInput",
            // The licence check's answer is a part of the checking prompt: the code writes it and shows the prompt, never the text.
            ["LicenseManager.CheckResponse"] = "@LicenseManager/CheckingLicensePrompt/CheckResponse",
            // The recent drawings' rows are a part of the File menu: they show while it is open.
            ["RecentDrawingScript.LogParent"] = "@MenuManager/FileMenu/LogParent",
        };

        // Components the code reads from particular objects, beyond the field's own type (for the scene and the prefabs).
        internal static readonly Dictionary<string, Type[]> Extras = new Dictionary<string, Type[]>
        {
            // MenuManager.Start and the template choice read the buttons' Outline.
            ["MenuManager.BlankSelectButton"] = new[] { typeof(Outline) },
            ["MenuManager.MapSelectButton"] = new[] { typeof(Outline) },
            ["MenuManager.overlaySelectButton"] = new[] { typeof(Outline) },
            ["SelectModeScript.DrainToolOutline"] = new[] { typeof(Button) },
            ["SelectModeScript.EnvironmentOutline"] = new[] { typeof(Button) },
            ["GridSettings.Normalsize"] = new[] { typeof(Button) },
            ["GridSettings.FineSize"] = new[] { typeof(Button) },
            ["GridSettings.SquareType"] = new[] { typeof(Button) },
            ["GridSettings.DotType"] = new[] { typeof(Button) },
            ["GridSettings.GridTabToggle"] = new[] { typeof(CustomOutline) },
            ["OverlayManager.MapTabToggle"] = new[] { typeof(CustomOutline) },
            ["PlotManager.LockPlotOption"] = new[] { typeof(Button) },
            ["UpdateManager.gearIcon"] = new[] { typeof(Animator), typeof(Button) },
            ["GridManager.GridLines"] = new[] { typeof(MeshRenderer) },
            // CursorManager.SetGridCursor shows its texture on the grid cursor; MouseScaler sizes it with the zoom.
            ["GridManager.cursor"] = new[] { typeof(RawImage), typeof(MouseScaler) },
            ["OverlayLine.OverlayGlow"] = new[] { typeof(Image), typeof(Button) },
            ["ChamberProperties.Chamber"] = new[] { typeof(Image), typeof(Button) },
            ["ChamberProperties.TextSelected"] = new[] { typeof(Image) },
            ["ChamberProperties.AttachPointA"] = new[] { typeof(Image) },
            ["ChamberProperties.AttachPointB"] = new[] { typeof(Image) },
            ["DefectScript.TextBoxFill"] = new[] { typeof(Image) },
            ["DefectScript.Textbox"] = new[] { typeof(TMP_InputField) },
            ["DimensionScript.Area"] = new[] { typeof(Image) },
            ["ShapeScript.Infil"] = new[] { typeof(Image) },
            ["ReferenceScript.Reference"] = new[] { typeof(Image) },
            ["LegendKeyScript.ButtonImage"] = new[] { typeof(Button) },
            ["LegendKeyScript.Area"] = new[] { typeof(GridLayoutGroup) },
            ["ShapeEditorScript.no_Line_type"] = new[] { typeof(Button) },
            ["ShapeEditorScript.default_line_type"] = new[] { typeof(Button) },
            ["ShapeEditorScript.dashed_line_type"] = new[] { typeof(Button) },
            ["ShapeEditorScript.dotted_line_type"] = new[] { typeof(Button) },
        };

        // Children the code reaches by index (GetChild), in order, with their components.
        internal static readonly Dictionary<string, (string, Type)[]> Children = new Dictionary<string, (string, Type)[]>
        {
            // The tick boxes: child 0 "on", child 1 "off" (GridSettings, SaveManager.setGridSettings).
            ["GridSettings.GridShowToggle"] = new[] { ("On", (Type)null), ("Off", (Type)null) },
            ["GridSettings.GridsnapToggle"] = new[] { ("On", (Type)null), ("Off", (Type)null) },
            ["GridSettings.GridGuideToggle"] = new[] { ("On", (Type)null), ("Off", (Type)null) },
            ["TextEditorScript.Highlightcol"] = new[] { ("Colour", typeof(Image)) },
            // The text style options are buttons holding their label (TextEditorScript.SetOption reads the label's parent Button).
            ["TextEditorScript.Content"] = new[] { ("Bold", typeof(Button)), ("Italic", typeof(Button)), ("Underline", typeof(Button)), ("Highlight", typeof(Button)) },
            // The pipe properties' line type options, named as LineTypeScript.SetLineType tells them apart.
            ["LinePropertiesManager.LineProperiesUI"] = new[]
            {
                ("Default.Line", typeof(Image)), ("Dashed.Line", typeof(Image)), ("Dotted.Line", typeof(Image)), ("DashDot.Line", typeof(Image)),
            },
            // The outline thickness options, named by their thickness (ShapeEditorScript parses the names).
            ["ShapeEditorScript.lineThicknessOptions"] = new[]
            {
                ("1", typeof(Button)), ("2", typeof(Button)), ("3", typeof(Button)), ("4", typeof(Button)), ("5", typeof(Button)),
            },
        };

        // Texts the scene's fields start with.
        internal static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
        {
            // The text editor's size field shows the default size (TextEditorScript.globalFontSize).
            ["TextEditorScript.TextSize"] = "10px",
        };

        // Names of the art the code tells apart by name (placeholders are named after their field otherwise).
        internal static readonly Dictionary<string, string> AssetNames = new Dictionary<string, string>
        {
            // A saved bush or tree is its sprite's name, and opening a drawing looks for "Bush" and "Tree".
            ["SaveManager.BushSprite"] = "Bush",
            ["SaveManager.TreeSprite"] = "Tree",
            // The plot outline's materials, as ShapeEditorScript tells them apart (sic).
            ["LineGenerator.DefaultLine"] = "DeafultLine",
        };

        // Objects that show something but let the pointer through (the cursor that follows it).
        internal static readonly HashSet<string> NoRaycast = new HashSet<string>
        {
            "GridManager.cursor",
        };

        // Objects the scene holds hidden until the code shows them.
        internal static readonly HashSet<string> Hidden = new HashSet<string>
        {
            "SaveCheckScript.SavePrompt",
            "ProgressPrompt.Panel",
            "Toolbar.ImageEditor",
            // The colour pickers of the chamber and pipe properties open on their colour buttons.
            "ChamberPropertiesManager.colorSelector",
            "LinePropertiesManager.colorSelector",
            // A chamber's label highlight and border show only when set or selected.
            "ChamberProperties.TextSelected",
            "ChamberProperties.Borders",
            "MenuManager.ExportModeMenu",
            // The Edit, View and Help menus open on their menu buttons (MenuScript), as the File menu does.
            "MenuScript.EditMenu",
            "MenuScript.ViewMenu",
            "MenuScript.HelpMenuUI",
            // The licence check's no-internet notice, its retry button and the loading icon show only while the code shows them.
            "LicenseManager.NoInternetUI",
            "LicenseManager.NIresponse",
            "LicenseManager.CheckButton",
            "LicenseManager.LoadingIcon",
            // The update menu shows only when a newer version is found.
            "UpdateManager.UpdateMenu",
            // A legend key's drop marks and its icon button show while it is dragged or hovered.
            "LegendKeyScript.AbovePrompt",
            "LegendKeyScript.BelowPrompt",
            "LegendKeyScript.ChangeIconButton",
        };

        internal static Camera MainCamera { get; private set; }

        // The objects of the scene-level scripts, by script type.
        internal static readonly Dictionary<Type, Component> Objects = new Dictionary<Type, Component>();

        internal static void Build()
        {
            Objects.Clear();
            Prefabs.Clear();

            // The event system first: its input module's Update opens every frame.
            GameObject events = new GameObject("EventSystem");
            events.AddComponent<PointerInputModule>();
            events.AddComponent<EventSystem>();
            PointerInputModule.Install();

            GameObject camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0f, 0f, -10f);
            MainCamera = camera.AddComponent<Camera>();
            MainCamera.orthographicSize = 300f;
            MainCamera.backgroundColor = Color.white;

            GameObject canvas = Engine.NewUIObject("Canvas");
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<GraphicRaycaster>();

            List<Component> made = new List<Component>();
            foreach (Type[] row in Scripts)
            {
                GameObject go = Engine.NewUIObject(row[0].Name, canvas.transform);
                foreach (Type t in row)
                {
                    Component c = go.AddComponentInternal(t);
                    Objects[t] = c;
                    made.Add(c);
                }
            }

            Builder scene = new Builder(canvas, false);
            foreach (Component c in made)
            {
                scene.Fill(c, 0);
            }

            // The overlay editor's sliders (range, On Value Changed) and the map image's size, as the inspector sets them.
            OverlayManager overlay = (OverlayManager)Objects[typeof(OverlayManager)];
            overlay.ImageScaleSlider.minValue = 0.1f;
            overlay.ImageScaleSlider.maxValue = 5f;
            overlay.ImageScaleSlider.SetValueWithoutNotify(1f);
            overlay.ImageOpacitySlider.SetValueWithoutNotify(overlay.ImageOpacity = 1f);
            overlay.ImageScaleSlider.onValueChanged.AddListener(v => ((OverlaySettings)Objects[typeof(OverlaySettings)]).SetScale(overlay.ImageScaleSlider));
            overlay.ImageOpacitySlider.onValueChanged.AddListener(v => overlay.UpdateImageOpacity(overlay.ImageOpacitySlider));
            ((GoogleMapsScript)Objects[typeof(GoogleMapsScript)]).Display.rectTransform.sizeDelta = new Vector2(1440f, 1440f);
            // The title block is a part of the export menu, at the page's bottom right; the legend is its last row, tagged
            // "Legend". The export menu's page shapes: A4 landscape, A4 portrait.
            MenuManager menu = (MenuManager)Objects[typeof(MenuManager)];
            TitleBlockScript titleBlock = (TitleBlockScript)Objects[typeof(TitleBlockScript)];
            titleBlock.transform.SetParent(menu.ExportModeMenu.transform, false);
            ((RectTransform)titleBlock.transform).anchoredPosition = new Vector2(800f, -400f);
            Objects[typeof(LegendScript)].gameObject.tag = "Legend";
            Objects[typeof(LegendScript)].transform.SetParent(titleBlock.TitleblockParent.transform, false);
            // The legend grows upward from its row as keys are added.
            ((RectTransform)Objects[typeof(LegendScript)].transform).pivot = new Vector2(0.5f, 0f);
            menu.exportMenuOptions1.AspectRatios.AddRange(new[] { new Vector2(297f, 210f), new Vector2(210f, 297f) });
            // Tab and Shift+Tab go between the custom grid size's fields.
            GridSettings grid = (GridSettings)Objects[typeof(GridSettings)];
            ((InputTabNavigation)Objects[typeof(InputTabNavigation)]).inputFields = new[] { grid.Height, grid.Width };
            // Each layer toggle's On Value Changed calls the LayerScript handler for it.
            LayerScript layers = (LayerScript)Objects[typeof(LayerScript)];
            foreach (string pair in new[] { "DrainageToggle ToggleAllDrainage", "ChamberToggle ToggleChambers", "LineToggle ToggleLines",
                "EnvironmentToggle ToggleAllEnvironment", "PlotsToggle TogglePlots", "RoadsToggle ToggleRoads", "ShapesToggle ToggleShapes",
                "LinesShapeToggle ToggleShapeLines", "BackgroundRefToggle ToggleReferenceImage", "TextToggle ToggleAllText",
                "ChamberReferencesToggle ToggleChamberRefs", "LineReferencesToggle ToggleLineRefs", "LineLabelsToggle ToggleLineLabels",
                "TextBoxToggle TextBox", "DimensionToggle Dimensions" })
            {
                string[] names = pair.Split(' ');
                ((Toggle)typeof(LayerScript).GetField(names[0]).GetValue(layers)).onValueChanged.AddListener(on => Player.Invoke(layers, names[1], null));
            }
            // Each colour picker takes its hex field's text at the end of the edit and its opacity slider's value.
            foreach (ColorSelector picker in canvas.GetComponentsInChildrenAll<ColorSelector>())
            {
                picker.HexInput.onEndEdit.AddPersistentListener(picker.OnHexInput);
                picker.OpacitySlider.onValueChanged.AddPersistentListener(picker.OnOpacityChanged);
            }
            // A size typed into the text editor goes to the edited text at the end of the edit.
            TextEditorScript textEditor = (TextEditorScript)Objects[typeof(TextEditorScript)];
            textEditor.TextSize.onEndEdit.AddPersistentListener(text => textEditor.OnSizeTextInput());
            // The licence key is formatted XXXX-XXXX-XXXX-XXXX as it is typed. The handler sets the field's text, which calls it
            // once more; that call finds the text formatted and leaves it, so the calls end there.
            LicenseManager licence = (LicenseManager)Objects[typeof(LicenseManager)];
            licence.licenseKeyInput.onValueChanged.AddPersistentListener(text => licence.HandleLicenseKeyInputFormat());
            // The licence panels shown over the program: while one is up, an update asks nothing about saving.
            ((UpdateManager)Objects[typeof(UpdateManager)]).LicenseOverlays = new[] { licence.ActivateMenu, licence.NoInternetUI };
            // The map tab: a location field (LAT,LON, taken at the end of the edit) and the map's opacity slider.
            GoogleMapsScript maps = (GoogleMapsScript)Objects[typeof(GoogleMapsScript)];
            MapManager mapManager = (MapManager)Objects[typeof(MapManager)];
            GameObject location = scene.At("@Toolbar/GoogleMapsTab/LocationInput");
            ((TMP_InputField)scene.Add(location, typeof(TMP_InputField), 0)).onEndEdit.AddPersistentListener(maps.SetLocation);
            mapManager.OpacitySlider.onValueChanged.AddPersistentListener(maps.SetMapOpacity);
            // The overlay panel's grid slider sets the grid's opacity.
            overlay.GridSlider.onValueChanged.AddPersistentListener(v => overlay.UpdateGridOpacity());
            // The map lies in the drawing under the empty canvas, the reference image and the drawn objects, and moves with it.
            maps.gameObject.AddComponent<MapUnderDrawing>().map = maps.Display.transform;
            // The zoom slider, 200 x 20 at the bottom right of the window, runs from PanScript's MinZoom to its MaxZoom (the
            // camera's size: right is further away). While the pointer is over it, its value sets the zoom.
            ZoomSlider zoom = (ZoomSlider)Objects[typeof(ZoomSlider)];
            RectTransform zoomArea = (RectTransform)zoom.transform;
            zoomArea.anchorMin = Vector2.zero;
            zoomArea.anchorMax = Vector2.one;
            zoomArea.sizeDelta = Vector2.zero;
            RectTransform zoomRect = (RectTransform)zoom.Zoomslider.transform;
            zoomRect.anchorMin = zoomRect.anchorMax = zoomRect.pivot = new Vector2(1f, 0f);
            zoomRect.sizeDelta = new Vector2(200f, 20f);
            zoomRect.anchoredPosition = new Vector2(-40f, 20f);
            zoom.Zoomslider.minValue = 50f;
            zoom.Zoomslider.maxValue = 2000f;
            zoom.Zoomslider.SetValueWithoutNotify(300f);
            EventRelay.Bind(zoom.Zoomslider.gameObject, EventTriggerType.PointerEnter, zoom, "Hover");
            EventRelay.Bind(zoom.Zoomslider.gameObject, EventTriggerType.PointerExit, zoom, "Exit");
            zoom.Zoomslider.onValueChanged.AddPersistentListener(v => zoom.Update());
            // Left of the slider, the exit-menu button: the pointer entering it closes the toolbar's open menus.
            GameObject exitMenu = scene.At("@ZoomSlider/ExitMenuButton");
            scene.Add(exitMenu, typeof(Button), 0);
            RectTransform exitRect = (RectTransform)exitMenu.transform;
            exitRect.anchorMin = exitRect.anchorMax = exitRect.pivot = new Vector2(1f, 0f);
            exitRect.sizeDelta = new Vector2(20f, 20f);
            exitRect.anchoredPosition = new Vector2(-250f, 20f);
            EventRelay.Bind(exitMenu, EventTriggerType.PointerEnter, zoom, "CallExitMenu");
        }
    }

    // Beside GoogleMapsScript (on its object, always active): keeps the map image (Display, a scene object, shown or hidden)
    // in the current drawing, just under its empty canvas (and the reference image), so that it moves with the drawing and the drawn
    // objects and the empty canvas take the pointer over it. A drawing is replaced in a handler, before this runs in the
    // frame, so the map leaves it before it is destroyed; while there is no drawing (or it is being destroyed) the map waits here.
    internal sealed class MapUnderDrawing : MonoBehaviour
    {
        internal Transform map;

        private void LateUpdate()
        {
            GameObject drawing = ((MenuManager)Scene.Objects[typeof(MenuManager)]).CurrentDrawing;
            if (drawing == null || drawing.destroyPending)
            {
                if (map.parent != transform)
                {
                    map.SetParent(transform, false);
                }
                return;
            }
            if (map.parent != drawing.transform)
            {
                map.SetParent(drawing.transform, false);
                map.SetSiblingIndex(drawing.GetComponentInChildren<PenCanvas>().transform.GetSiblingIndex());
            }
        }
    }

    // The generic rule for inspector fields, for the scene and for each prefab (one Builder per root):
    // - a field already set is left alone; lists and arrays are empty, strings "", events and [Serializable] values new;
    // - a field of a scene-level script's type names that script's object (in the scene only: a prefab cannot name scene objects);
    //   one of a type in the drawing names the drawing's object (in the drawing only);
    // - a prefab field names the shared prefab of that name (Prefabs);
    // - an asset field (sprite, texture, material) gets a blank placeholder;
    // - fields that hold what the user is working on (current/selected/last… objects) stay empty;
    // - any other GameObject field gets a new child named after the field, a Transform field that child's transform, and a
    //   Component field a new child carrying that component; components made so get the same rule (to a bounded depth).
    internal sealed class Builder
    {
        private const int MaxDepth = 4;

        // Field names starting so hold what the user is working on, not a part of the scene.
        private static readonly string[] StateWords =
        {
            "current", "selected", "last", "old", "previous", "continue", "destroyed", "binded", "interacting", "target",
            "placing", "focused", "temp", "core",
        };

        // Fields that hold runtime state though their names do not say so.
        private static readonly HashSet<string> StateFields = new HashSet<string>
        {
            "Toolbar.TheCurrentChamber",
            "PropertiesScript.cmproperties",
            "lineController.dot1",
            "lineController.dot2",
            "ReferenceScript.dot1",
            "ReferenceScript.dot2",
            "OverlayLine.blindPoint_",
            "MenuManager.CurrentDrawing",
            // Set from the parent a point or a label is made under.
            "PlotPointScript.linegen",
            "DefectScript.Drainline",
            // A pipe line's arrows: none in the scene.
            "Toolbar.ALR",
        };

        private readonly GameObject root;
        private readonly bool inPrefab;
        private readonly Dictionary<Type, Component> local;
        private readonly Dictionary<string, string> places;

        internal Builder(GameObject root, bool inPrefab, Dictionary<Type, Component> local = null, Dictionary<string, string> places = null)
        {
            this.root = root;
            this.inPrefab = inPrefab;
            this.local = local ?? new Dictionary<Type, Component>();
            this.places = places ?? Scene.Places;
        }

        internal void Fill(Component c, int depth)
        {
            for (Type t = c.GetType(); t != null && t.Assembly == typeof(MenuManager).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!Serialized(f))
                    {
                        continue;
                    }
                    string key = t.Name + "." + f.Name;
                    object value = f.GetValue(c);
                    Type ft = f.FieldType;
                    if (!typeof(UnityEngine.Object).IsAssignableFrom(ft))
                    {
                        if (value == null)
                        {
                            object made = NewValue(ft);
                            if (made != null)
                            {
                                f.SetValue(c, made);
                            }
                        }
                        continue;
                    }
                    if ((UnityEngine.Object)value != null || f.IsDefined(typeof(HideInInspector), false) || (IsState(key, f.Name) && !places.ContainsKey(key)))
                    {
                        continue;
                    }
                    UnityEngine.Object resolved = Resolve(c, key, f.Name, ft, depth);
                    if (resolved != null)
                    {
                        f.SetValue(c, resolved);
                    }
                }
            }
        }

        private static bool Serialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
            {
                return false;
            }
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        private static bool IsState(string key, string name)
        {
            if (StateFields.Contains(key))
            {
                return true;
            }
            string lower = name.ToLowerInvariant();
            foreach (string word in StateWords)
            {
                if (lower.StartsWith(word, StringComparison.Ordinal) || lower.StartsWith("the" + word, StringComparison.Ordinal))
                {
                    return true;
                }
            }
            return false;
        }

        // What Unity's serializer gives a field of a plain type: empty lists and arrays, "", new events and [Serializable] classes.
        private static object NewValue(Type ft)
        {
            if (ft == typeof(string))
            {
                return "";
            }
            if (ft.IsArray)
            {
                return Array.CreateInstance(ft.GetElementType(), 0);
            }
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(ft);
            }
            if (typeof(UnityEngine.Events.UnityEvent).IsAssignableFrom(ft) && !ft.IsAbstract)
            {
                return Activator.CreateInstance(ft, true);
            }
            if (ft.IsClass && !ft.IsAbstract && ft.Assembly == typeof(MenuManager).Assembly && ft.IsDefined(typeof(SerializableAttribute), false)
                && ft.GetConstructor(Type.EmptyTypes) != null)
            {
                return Activator.CreateInstance(ft);
            }
            return null;
        }

        private UnityEngine.Object Resolve(Component owner, string key, string name, Type ft, int depth)
        {
            string path;
            if (places.TryGetValue(key, out path))
            {
                GameObject at = At(path);
                if (at == null)
                {
                    return null;
                }
                UnityEngine.Object placed = As(at, ft, depth);
                Dress(at, key);
                return placed;
            }
            if (ft == typeof(GameObject) && Prefabs.IsPrefabField(key, name))
            {
                return Prefabs.Get(Prefabs.NameFor(key, name));
            }
            if (Assets.IsAsset(ft))
            {
                string assetName;
                return Assets.Placeholder(ft, Scene.AssetNames.TryGetValue(key, out assetName) ? assetName : name);
            }
            if (ft == typeof(Camera))
            {
                return inPrefab ? null : Scene.MainCamera;
            }
            if (typeof(Component).IsAssignableFrom(ft) && ft != typeof(Transform) && ft != typeof(RectTransform))
            {
                Component shared = Shared(ft);
                if (shared != null || IsShared(ft))
                {
                    return shared;
                }
            }
            if (ft != typeof(GameObject) && !typeof(Component).IsAssignableFrom(ft))
            {
                return null;
            }
            GameObject child = ChildNamed(owner.gameObject, name) ?? NewChild(owner.gameObject, name);
            UnityEngine.Object made = As(child, ft, depth);
            Dress(child, key);
            return made;
        }

        // A scene-level script (from the scene) or one of the drawing's own (from inside the drawing).
        private Component Shared(Type ft)
        {
            foreach (KeyValuePair<Type, Component> pair in local)
            {
                if (ft.IsAssignableFrom(pair.Key))
                {
                    return pair.Value;
                }
            }
            if (!inPrefab)
            {
                foreach (KeyValuePair<Type, Component> pair in Scene.Objects)
                {
                    if (ft.IsAssignableFrom(pair.Key))
                    {
                        return pair.Value;
                    }
                }
            }
            return null;
        }

        private static bool IsShared(Type ft)
        {
            foreach (Type[] row in Scene.Scripts)
            {
                foreach (Type t in row)
                {
                    if (ft.IsAssignableFrom(t))
                    {
                        return true;
                    }
                }
            }
            return Prefabs.InDrawing(ft);
        }

        private UnityEngine.Object As(GameObject go, Type ft, int depth)
        {
            if (ft == typeof(GameObject))
            {
                return go;
            }
            if (ft == typeof(Transform) || ft == typeof(RectTransform))
            {
                return go.transform;
            }
            return Add(go, ft, depth);
        }

        // The component of type t on go, added (with what its kind needs) if missing.
        internal Component Add(GameObject go, Type t, int depth)
        {
            Component c = go.GetComponentOfType(t);
            if (c != null)
            {
                return c;
            }
            c = go.AddComponentInternal(Concrete(t));
            Complete(go, c, depth);
            return c;
        }

        private static Type Concrete(Type t)
        {
            if (t == typeof(Renderer))
            {
                return typeof(MeshRenderer);
            }
            if (t == typeof(Graphic) || t == typeof(MaskableGraphic))
            {
                return typeof(Image);
            }
            if (t == typeof(TMP_Text))
            {
                return typeof(TextMeshProUGUI);
            }
            if (t == typeof(Selectable))
            {
                return typeof(Button);
            }
            if (t == typeof(Shadow))
            {
                return typeof(Outline);
            }
            return t;
        }

        // What a control made in the editor comes with: a graphic behind a selectable, a label in a button, the text and
        // placeholder of an input field, a material on a renderer; the program's own scripts get their fields filled.
        private void Complete(GameObject go, Component c, int depth)
        {
            if (c is Selectable && go.GetComponentOfType(typeof(Graphic)) == null)
            {
                go.AddComponentInternal(typeof(Image));
            }
            if (c is Button && go.GetComponentInChildren<TextMeshProUGUI>() == null)
            {
                NewChild(go, "Text").AddComponentInternal(typeof(TextMeshProUGUI));
            }
            if (c is TMP_InputField field)
            {
                GameObject area = NewChild(go, "Text Area");
                field.textViewport = (RectTransform)area.transform;
                field.placeholder = (Graphic)NewChild(area, "Placeholder").AddComponentInternal(typeof(TextMeshProUGUI));
                field.textComponent = (TMP_Text)NewChild(area, "Text").AddComponentInternal(typeof(TextMeshProUGUI));
            }
            if (c is ScrollRect scroll)
            {
                GameObject viewport = NewChild(go, "Viewport");
                scroll.viewport = (RectTransform)viewport.transform;
                scroll.content = (RectTransform)NewChild(viewport, "Content").transform;
            }
            if (c is Renderer renderer && ReferenceEquals(renderer.sharedMaterial, null))
            {
                renderer.sharedMaterial = Assets.NewMaterial(go.name);
            }
            if (c is MonoBehaviour && c.GetType().Assembly == typeof(MenuManager).Assembly && depth < MaxDepth)
            {
                Fill(c, depth + 1);
            }
        }

        private void Dress(GameObject go, string key)
        {
            Type[] more;
            if (Scene.Extras.TryGetValue(key, out more))
            {
                foreach (Type t in more)
                {
                    Add(go, t, 0);
                }
            }
            string text;
            if (Scene.Texts.TryGetValue(key, out text))
            {
                TMP_InputField field = go.GetComponent<TMP_InputField>();
                if (field != null)
                {
                    field.SetTextWithoutNotify(text);
                }
            }
            (string, Type)[] children;
            if (Scene.Children.TryGetValue(key, out children))
            {
                foreach ((string name, Type type) in children)
                {
                    GameObject child = ChildNamed(go, name) ?? NewChild(go, name);
                    if (type != null)
                    {
                        Add(child, type, 0);
                    }
                }
            }
            if (Scene.NoRaycast.Contains(key))
            {
                foreach (Component c in go.components)
                {
                    if (c is Graphic g)
                    {
                        g.raycastTarget = false;
                    }
                }
            }
            if (Scene.Hidden.Contains(key))
            {
                go.SetActive(false);
            }
        }

        // A path: "." the root, "@Type/a/b" under a scene-level script's object, "a/b" under the root; missing parts are made.
        internal GameObject At(string path)
        {
            GameObject at = root;
            string[] parts = path.Split('/');
            int i = 0;
            if (parts[0].StartsWith("@", StringComparison.Ordinal))
            {
                at = null;
                foreach (KeyValuePair<Type, Component> pair in Scene.Objects)
                {
                    if (pair.Key.Name == parts[0].Substring(1))
                    {
                        at = pair.Value.gameObject;
                    }
                }
                if (at == null || inPrefab)
                {
                    return null;
                }
                i = 1;
            }
            for (; i < parts.Length; i++)
            {
                if (parts[i] == "." || parts[i].Length == 0)
                {
                    continue;
                }
                at = ChildNamed(at, parts[i]) ?? NewChild(at, parts[i]);
            }
            return at;
        }

        internal static GameObject ChildNamed(GameObject parent, string name)
        {
            foreach (Transform child in parent.transform)
            {
                if (child.gameObject.name == name)
                {
                    return child.gameObject;
                }
            }
            return null;
        }

        // Not laid out: the scene's panels and their parts take no room, so the pointer reaches the drawing wherever they are.
        internal GameObject NewChild(GameObject parent, string name)
        {
            if (parent.transform is RectTransform)
            {
                GameObject ui = Engine.NewUIObject(name, parent.transform);
                if (!inPrefab)
                {
                    ((RectTransform)ui.transform).sizeDelta = Vector2.zero;
                }
                return ui;
            }
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }
    }

    // Blank placeholders for the art the scene names (sprites, textures, materials): nothing is drawn.
    internal static class Assets
    {
        internal static bool IsAsset(Type t)
        {
            return typeof(Sprite).IsAssignableFrom(t) || typeof(Texture).IsAssignableFrom(t) || typeof(Material).IsAssignableFrom(t);
        }

        internal static UnityEngine.Object Placeholder(Type t, string name)
        {
            UnityEngine.Object asset;
            if (t == typeof(Sprite))
            {
                Texture2D texture = new Texture2D(4, 4);
                texture.name = name;
                asset = Sprite.Create(texture, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
            }
            else if (t == typeof(RenderTexture))
            {
                asset = new RenderTexture(Screen.width, Screen.height, 24);
            }
            else if (typeof(Texture).IsAssignableFrom(t))
            {
                asset = new Texture2D(4, 4);
            }
            else
            {
                asset = NewMaterial(name);
            }
            asset.name = name;
            return asset;
        }

        internal static Material NewMaterial(string name)
        {
            Material m = new Material("Standard", "_Color", "_EmissionColor");
            m.name = name;
            return m;
        }
    }
}
