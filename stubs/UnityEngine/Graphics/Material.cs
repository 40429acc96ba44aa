// Stand-in for the Unity engine: Material (only the members DrainPlan calls).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // A shader's name, the colour properties that shader declares, the values set on them and the enabled keywords.
    public class Material : Object
    {
        internal const string MainColorProperty = "_Color";

        internal string shaderName;
        public Vector2 mainTextureScale { get; set; } = new Vector2(1f, 1f);
        public Vector2 mainTextureOffset { get; set; }
        private readonly HashSet<string> declared = new HashSet<string>();
        private readonly Dictionary<string, Color> colours = new Dictionary<string, Color>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        // A material of the named shader, which declares these colour properties (each starting white).
        internal Material(string shaderName, params string[] colorProperties)
        {
            this.shaderName = shaderName ?? "";
            foreach (string property in colorProperties)
            {
                declared.Add(property);
                colours[property] = Color.white;
            }
        }

        public Material(Material source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException(nameof(source));
            }
            shaderName = source.shaderName;
            mainTextureScale = source.mainTextureScale;
            mainTextureOffset = source.mainTextureOffset;
            name = source.name;
            declared.UnionWith(source.declared);
            foreach (KeyValuePair<string, Color> pair in source.colours)
            {
                colours[pair.Key] = pair.Value;
            }
            keywords.UnionWith(source.keywords);
        }

        // The shader's main colour, "_Color".
        public Color color
        {
            get { return GetColor(MainColorProperty); }
            set { SetColor(MainColorProperty, value); }
        }

        public bool HasProperty(string name)
        {
            return name != null && declared.Contains(name);
        }

        // A property never declared nor set reads as (0, 0, 0, 0).
        public Color GetColor(string name)
        {
            Color value;
            if (name != null && colours.TryGetValue(name, out value))
            {
                return value;
            }
            return Color.clear;
        }

        public void SetColor(string name, Color value)
        {
            if (name != null)
            {
                colours[name] = value;
            }
        }

        public void EnableKeyword(string keyword)
        {
            if (keyword != null)
            {
                keywords.Add(keyword);
            }
        }
    }
}
