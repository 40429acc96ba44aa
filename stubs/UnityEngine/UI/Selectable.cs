// Stand-in for the Unity engine: UnityEngine.UI controls and components (ColorBlock, Selectable, Button, Toggle, Slider, InputField, ScrollRect, Shadow, Outline, GridLayoutGroup, GraphicRaycaster; only the members DrainPlan calls).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor { get; set; }

        public Color highlightedColor { get; set; }

        public Color pressedColor { get; set; }

        public Color selectedColor { get; set; }

        public Color disabledColor { get; set; }

        internal float colorMultiplier { get; set; }

        internal float fadeDuration { get; set; }

        internal static ColorBlock defaultColorBlock
        {
            get
            {
                ColorBlock block = new ColorBlock();
                block.normalColor = new Color(1f, 1f, 1f, 1f);
                block.highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f);
                block.pressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 1f);
                block.selectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f);
                block.disabledColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 0.5019608f);
                block.colorMultiplier = 1f;
                block.fadeDuration = 0.1f;
                return block;
            }
        }
    }

    public class Selectable : UIBehaviour
    {
        private Graphic m_TargetGraphic;
        private bool targetGraphicSet;

        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

        public bool interactable { get; set; } = true;

        // The graphic the colours apply to; like a control made in the editor, it defaults to the object's own graphic.
        internal Graphic targetGraphic
        {
            get
            {
                if (!targetGraphicSet)
                {
                    m_TargetGraphic = GetComponent<Graphic>();
                    targetGraphicSet = m_TargetGraphic != null;
                }
                return m_TargetGraphic;
            }
            set
            {
                m_TargetGraphic = value;
                targetGraphicSet = true;
            }
        }

        public Image image
        {
            get
            {
                return targetGraphic as Image;
            }
            set
            {
                targetGraphic = value;
            }
        }

        // Interactable, enabled and on an active object.
        internal bool IsInteractable()
        {
            // Unity's IsInteractable checks only the interactable flag and parent CanvasGroups,
            // not whether the object is active; this stub skips CanvasGroups and adds the active
            // check.
            return interactable && IsActiveUI();
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
            internal ButtonClickedEvent()
            {
            }
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        // A click: runs onClick if the button can be used.
        internal void Press()
        {
            if (IsInteractable())
                onClick?.Invoke();
        }
    }

    public class Toggle : Selectable
    {
        private bool m_IsOn;

        internal UnityEvent<bool> onValueChanged { get; set; } = new UnityEvent<bool>();

        public bool isOn
        {
            get
            {
                return m_IsOn;
            }
            set
            {
                Set(value, true);
            }
        }

        internal void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        private void Set(bool value, bool notify)
        {
            if (m_IsOn == value)
                return;
            m_IsOn = value;
            if (notify)
                onValueChanged?.Invoke(m_IsOn);
        }

        // A click: flips isOn if the toggle can be used.
        internal void Press()
        {
            if (IsInteractable())
                isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        private float m_MinValue;
        private float m_MaxValue = 1f;
        private float m_Value;

        internal UnityEvent<float> onValueChanged { get; set; } = new UnityEvent<float>();

        public float minValue
        {
            get
            {
                return m_MinValue;
            }
            set
            {
                if (m_MinValue == value)
                    return;
                m_MinValue = value;
                Set(m_Value, true);
            }
        }

        public float maxValue
        {
            get
            {
                return m_MaxValue;
            }
            set
            {
                if (m_MaxValue == value)
                    return;
                m_MaxValue = value;
                Set(m_Value, true);
            }
        }

        public float value
        {
            get
            {
                return m_Value;
            }
            set
            {
                Set(value, true);
            }
        }

        public void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private void Set(float input, bool notify)
        {
            float v = ClampValue(input);
            if (m_Value == v)
                return;
            m_Value = v;
            if (notify)
                onValueChanged?.Invoke(v);
        }

        /// <summary>
        /// Reversed bounds are swapped before clamping here, unlike Unity's Mathf.Clamp. With
        /// minValue 1 and maxValue 0, an input of 0.5 stays 0.5 here but becomes 1 in Unity. Unity
        /// also rounds the value when wholeNumbers is on, which this stub does not do.
        /// </summary>
        private float ClampValue(float input)
        {
            float lo = System.Math.Min(m_MinValue, m_MaxValue);
            float hi = System.Math.Max(m_MinValue, m_MaxValue);
            float v = input < lo ? lo : (input > hi ? hi : input);
            return v;
        }
    }

    public class InputField : Selectable
    {
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }

        internal RectTransform viewport { get; set; }
    }

    /// <summary>
    /// No mesh is changed here, whereas in Unity a Shadow is a mesh effect that adds offset copies
    /// of the graphic's vertices in effectColor.
    /// </summary>
    public class Shadow : UIBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);

        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }

    public class Outline : Shadow
    {
    }

    // While enabled, lays its active children out at the end of each frame as the legend's keys are laid out: one column
    // from the top of its rect, each child below the one before, at its middle, in sibling order.
    [RequireComponent(typeof(RectTransform))]
    public class GridLayoutGroup : UIBehaviour
    {
        private void LateUpdate()
        {
            // Unity's GridLayoutGroup instead fills rows and columns by cellSize, spacing, padding
            // and constraint, and resizes each child to cellSize; here no child's size is changed.
            Rect area = ((RectTransform)transform).rect;
            float top = area.yMax;
            foreach (Transform child in transform)
            {
                if (!(child is RectTransform cell) || !child.gameObject.activeSelf)
                    continue;
                Rect r = cell.rect;
                Vector3 place = new Vector3(area.center.x - r.center.x, top - r.yMax, cell.localPosition.z);
                if (cell.localPosition != place)
                    cell.localPosition = place;
                top -= r.height;
            }
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
    }
}
