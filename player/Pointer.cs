// The player's pointer: the UI raycast of the event system and the pointer events (enter, exit, down, click, drag) it sends.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandIn;

namespace DrainPlanPlayer
{
    // Sits on the EventSystem object, made before any other script so that its Update comes first in a frame,
    // as Unity's input module does: it reads Input and sends the pointer events of the frame.
    public sealed class PointerInputModule : MonoBehaviour
    {
        /// <summary>
        /// Objects under the pointer last frame: the top hit and each of its ancestors. UpdateHover
        /// compares this set with the current one to send exits and enters.
        /// </summary>
        private readonly HashSet<GameObject> hovered = new HashSet<GameObject>();
        /// <summary>
        /// Per button (0 to 2), the top hit at the pointer down. It stays null while the button is
        /// up or when the press landed on nothing. Drags need it to be non-null, and Up passes it
        /// to Click.
        /// </summary>
        private readonly GameObject[] pressed = new GameObject[3];
        /// <summary>
        /// Where each button went down. Click copies it into the click's event data.
        /// </summary>
        private readonly Vector2[] pressPositions = new Vector2[3];
        // Per button: the object that took the pointer down (it gets the pointer up), the one a move drags, and whether it has.
        private readonly GameObject[] downHandlers = new GameObject[3];
        private readonly GameObject[] dragged = new GameObject[3];
        private readonly bool[] dragging = new bool[3];
        /// <summary>
        /// Pointer position in the last handled frame. A drag step is sent only when the position
        /// has changed since then.
        /// </summary>
        private Vector2 lastPosition;

        // The pointer is outside the window until the input first moves it.
        internal static bool InWindow { get; set; }

        /// <summary>
        /// Points the event system's raycaster at the same Raycast used here, so other callers see
        /// the same hits. Also puts the pointer outside the window again for the new run.
        /// </summary>
        internal static void Install()
        {
            EventSystem.Raycaster = (data, results) => results.AddRange(Raycast(data.position));
            InWindow = false;
        }

        /// <summary>
        /// Hover is updated first, then each button in turn: down, drag, up. A down and an up in
        /// the same frame both fire.
        /// </summary>
        private void Update()
        {
            EventSystem es = EventSystem.current;
            // Nothing is sent before the input first moves the pointer. lastPosition is not
            // updated either, so the first frame inside compares against the last stored position.
            if (es == null || !InWindow)
            {
                return;
            }
            Vector2 position = Input.mousePosition;
            List<RaycastResult> hits = Raycast(position);
            // The first hit is the topmost, because Raycast sorts its results topmost first.
            GameObject top = hits.Count > 0 ? hits[0].gameObject : null;
            UpdateHover(es, top, position);
            for (int b = 0; b < 3; b++)
            {
                if (Input.GetMouseButtonDown(b))
                {
                    Down(es, b, top, position);
                }
                // A drag step needs the button held, not pressed this frame, and the pointer
                // moved. Example: down at (10,10) in frame 1, then (20,10) in frame 2 gives
                // BeginDrag and Drag; an unmoved frame 3 sends nothing.
                if (pressed[b] != null && Input.GetMouseButton(b) && !Input.GetMouseButtonDown(b) && position != lastPosition)
                {
                    // The first move while held begins the drag of the object the pointer went down on.
                    if (dragged[b] != null && !dragging[b])
                    {
                        dragging[b] = true;
                        Fire(dragged[b], EventTriggerType.BeginDrag, Data(es, b, position, top));
                    }
                    // Null when the dragged object was chosen only for having an EventTrigger. In
                    // that case only the trigger's Drag entry runs.
                    IDragHandler drag = dragged[b] != null ? dragged[b].GetComponent<IDragHandler>() : null;
                    if (drag != null)
                    {
                        drag.OnDrag(Data(es, b, position, top));
                    }
                    Fire(dragged[b], EventTriggerType.Drag, Data(es, b, position, top));
                }
                // The release comes after this frame's drag step, so a move and a release in one
                // frame deliver the last drag before the end.
                if (Input.GetMouseButtonUp(b))
                {
                    Up(es, b, top, position);
                }
            }
            lastPosition = position;
        }

        private void UpdateHover(EventSystem es, GameObject top, Vector2 position)
        {
            HashSet<GameObject> now = new HashSet<GameObject>();
            // From the top hit up to its root. With no hit, the set stays empty and every hovered
            // object gets an exit.
            for (Transform t = top != null ? top.transform : null; t != null; t = t.parent)
            {
                now.Add(t.gameObject);
            }
            // Iterates over a copy because hovered is changed inside the loop. Every exit is sent
            // before any enter.
            foreach (GameObject gone in new List<GameObject>(hovered))
            {
                if (!now.Contains(gone))
                {
                    hovered.Remove(gone);
                    if (gone != null)
                    {
                        // Hover events carry button 0 whatever buttons are held.
                        Fire(gone, EventTriggerType.PointerExit, Data(es, 0, position, top));
                    }
                }
            }
            foreach (GameObject go in now)
            {
                if (hovered.Add(go))
                {
                    Fire(go, EventTriggerType.PointerEnter, Data(es, 0, position, top));
                }
            }
        }

        private void Down(EventSystem es, int button, GameObject top, Vector2 position)
        {
            pressed[button] = top;
            pressPositions[button] = position;
            // The drag target is fixed at the down. Later moves drag this object even after the
            // pointer has left it.
            dragged[button] = top != null ? Taker<IDragHandler>(top) : null;
            dragging[button] = false;
            // Only the left button changes the selection. A left press over nothing selects null
            // and clears it.
            if (button == 0)
            {
                // The selectable under the pointer is selected, or an object whose trigger takes Select or Deselect.
                Selectable selectable = top != null ? top.GetComponentInParent<Selectable>() : null;
                // A Selectable on the hit or an ancestor wins. Otherwise the nearest ancestor
                // whose trigger lists Select or Deselect is used.
                GameObject select = selectable != null ? selectable.gameObject : top != null ? Handler(top, EventTriggerType.Select, EventTriggerType.Deselect) : null;
                es.SetSelectedGameObject(select);
            }
            // The nearest ancestor with an EventTrigger or an IPointerDownHandler. Up later sends
            // PointerUp to this same object, even if the pointer has moved off it.
            downHandlers[button] = top != null ? Taker<IPointerDownHandler>(top) : null;
            IPointerDownHandler handler = downHandlers[button] != null ? downHandlers[button].GetComponent<IPointerDownHandler>() : null;
            if (handler != null)
            {
                handler.OnPointerDown(Data(es, button, position, top));
            }
            Fire(downHandlers[button], EventTriggerType.PointerDown, Data(es, button, position, top));
        }

        // Pointer up on the object that took the down, the click where the press began, then the end of a drag.
        private void Up(EventSystem es, int button, GameObject top, Vector2 position)
        {
            // The press is taken and cleared first, so no drag step follows in later frames.
            GameObject press = pressed[button];
            pressed[button] = null;
            Fire(downHandlers[button], EventTriggerType.PointerUp, Data(es, button, position, top));
            downHandlers[button] = null;
            // The click comes before EndDrag, and it still fires after a drag if the press and
            // release resolve to one target.
            Click(es, button, press, top, position);
            if (dragging[button] && dragged[button] != null)
            {
                Fire(dragged[button], EventTriggerType.EndDrag, Data(es, button, position, top));
            }
            dragged[button] = null;
            dragging[button] = false;
        }

        private void Click(EventSystem es, int button, GameObject press, GameObject top, Vector2 position)
        {
            GameObject target = top != null ? ClickTarget(top) : null;
            // Press and release must resolve to the same click target. Example: down on a button's
            // label and up on the button itself both resolve to the button, so it clicks. Down on
            // the button and up over empty space does not.
            if (press == null || target == null || ClickTarget(press) != target)
            {
                return;
            }
            PointerEventData data = Data(es, button, position, top);
            data.pressPosition = pressPositions[button];
            // Always 1: repeated clicks are not counted.
            data.clickCount = 1;
            // Button, Toggle and input-field activation happen only for the left button. Click
            // handlers and triggers run for every button.
            if (button == 0)
            {
                Button b = target.GetComponent<Button>();
                if (b != null)
                {
                    b.Press();
                }
                Toggle t = target.GetComponent<Toggle>();
                if (t != null)
                {
                    t.Press();
                }
                TMP_InputField field = target.GetComponent<TMP_InputField>();
                if (field != null)
                {
                    field.ActivateInputField();
                }
            }
            // Only components on the target itself, not on its children or parents.
            foreach (IPointerClickHandler h in All<IPointerClickHandler>(target))
            {
                h.OnPointerClick(data);
            }
            Fire(target, EventTriggerType.PointerClick, data);
        }

        // The object that takes a click on go: the nearest one up the hierarchy that handles clicks.
        private static GameObject ClickTarget(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                GameObject o = t.gameObject;
                // Any of these makes an object take clicks. The walk stops at the first one, so an
                // outer button never gets a click meant for an inner handler.
                if (o.GetComponent<Button>() != null || o.GetComponent<Toggle>() != null || o.GetComponent<TMP_InputField>() != null
                    || o.GetComponent<IPointerClickHandler>() != null || HasTrigger(o, EventTriggerType.PointerClick))
                {
                    return o;
                }
            }
            return null;
        }

        // The nearest object up the hierarchy that takes an event: one with an event trigger (it takes every kind, as in Unity)
        // or a handler of the kind.
        private static GameObject Taker<T>(GameObject go) where T : class
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                // Any EventTrigger stops the walk, even one with no entry for this kind.
                if (t.gameObject.GetComponent<EventTrigger>() != null || t.gameObject.GetComponent<T>() != null)
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        // The nearest object up the hierarchy whose trigger has an entry of one of the types.
        private static GameObject Handler(GameObject go, params EventTriggerType[] types)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                // Every type is checked at one level before moving up, so the nearest level wins
                // over the order of the types.
                foreach (EventTriggerType type in types)
                {
                    if (HasTrigger(t.gameObject, type))
                    {
                        return t.gameObject;
                    }
                }
            }
            return null;
        }

        private static bool HasTrigger(GameObject go, EventTriggerType type)
        {
            // Looks through every EventTrigger on the object and skips null entries.
            return All<EventTrigger>(go).Exists(trigger => trigger.triggers.Exists(e => e != null && e.eventID == type));
        }

        private static void Fire(GameObject go, EventTriggerType type, BaseEventData data)
        {
            if (go != null)
            {
                EventTrigger.FireOn(go, type, data);
            }
        }

        private static List<T> All<T>(GameObject go) where T : class
        {
            List<T> list = new List<T>();
            // Iterates a copy of the component list, so it is not read while it changes.
            foreach (Component c in go.components.ToArray())
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }
            return list;
        }

        private static PointerEventData Data(EventSystem es, int button, Vector2 position, GameObject top)
        {
            PointerEventData data = new PointerEventData(es);
            data.position = position;
            data.button = button;
            // The main camera is used even for graphics on the overlay canvas.
            data.pressEventCamera = Camera.main;
            data.pointerEnter = top;
            data.pointerCurrentRaycast = new RaycastResult { gameObject = top };
            return data;
        }

        // The graphics under a screen point that take raycasts, topmost first: those of the screen-space canvas above
        // those of the drawing under the camera; within each, the later in the hierarchy above the earlier.
        internal static List<RaycastResult> Raycast(Vector2 screen)
        {
            // Key is the sort rank; a larger key is nearer the top.
            List<KeyValuePair<int, GameObject>> found = new List<KeyValuePair<int, GameObject>>();
            Camera cam = Camera.main;
            // The world point is computed once for all graphics under the camera. Without a main
            // camera the screen point is used unchanged.
            Vector3 world = cam != null ? cam.ScreenToWorldPoint(new Vector3(screen.x, screen.y, 0f)) : new Vector3(screen.x, screen.y, 0f);
            int order = 0;
            foreach (GameObject go in Engine.objects.ToArray())
            {
                // Only root objects start a walk; Collect then visits their children.
                if (go.transform.parent == null && go.Findable)
                {
                    Collect(go, screen, world, cam, found, ref order);
                }
            }
            // Descending by key. For example, a world graphic at order 5 has key 5 and an overlay
            // graphic at order 3 has key 1000003, so the overlay one comes first.
            found.Sort((a, b) => b.Key.CompareTo(a.Key));
            List<RaycastResult> results = new List<RaycastResult>();
            for (int i = 0; i < found.Count; i++)
            {
                // Index is the rank after sorting, 0 for the topmost.
                results.Add(new RaycastResult { gameObject = found[i].Value, index = i });
            }
            return results;
        }

        private static void Collect(GameObject go, Vector2 screen, Vector3 world, Camera cam, List<KeyValuePair<int, GameObject>> found, ref int order)
        {
            // An inactive object hides its whole subtree and takes no order number.
            if (!go.activeSelf)
            {
                return;
            }
            // Numbers come in depth-first pre-order. A child therefore outranks its parent, and a
            // later sibling outranks the whole subtree of an earlier one.
            order++;
            Graphic g = go.GetComponent<Graphic>();
            RectTransform rt = go.transform as RectTransform;
            if (g != null && g.enabled && g.raycastTarget && rt != null)
            {
                // Overlay graphics are tested against the raw screen point, the others against the
                // world point.
                bool overlay = OnScreenCanvas(go);
                Vector3 point = overlay ? new Vector3(screen.x, screen.y, 0f) : world;
                Vector3 local = rt.InverseTransformPoint(point);
                ICanvasRaycastFilter filter = go.GetComponent<ICanvasRaycastFilter>();
                // Hit when the point falls inside the rect in local coordinates and any raycast
                // filter accepts it. The filter gets a null camera for overlay graphics.
                if (rt.rect.Contains(new Vector2(local.x, local.y)) && (filter == null || filter.IsRaycastLocationValid(screen, overlay ? null : cam)))
                {
                    found.Add(new KeyValuePair<int, GameObject>((overlay ? 1000000 : 0) + order, go));
                }
            }
            foreach (Transform child in go.transform)
            {
                Collect(child.gameObject, screen, world, cam, found, ref order);
            }
        }

        private static bool OnScreenCanvas(GameObject go)
        {
            Canvas root = null;
            // Walks up to the root and keeps the outermost Canvas found.
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                Canvas c = t.GetComponent<Canvas>();
                if (c != null)
                {
                    root = c;
                }
            }
            // True only when that outermost canvas is itself a root object in screen-space overlay
            // mode.
            return root != null && root.transform.parent == null && root.renderMode == RenderMode.ScreenSpaceOverlay;
        }
    }
}
