// Stand-in for the Unity engine: Sprite (only the members DrainPlan calls).
using System;

namespace UnityEngine
{
    public class Sprite : Object
    {
        private Texture2D spriteTexture;
        private Rect spriteRect;

        // Pivot in pixels from the rect's bottom-left corner, as Unity's Sprite.pivot.
        internal Vector2 pivot;
        internal float pixelsPerUnit;

        private Sprite()
        {
        }

        public Texture2D texture
        {
            get { return spriteTexture; }
        }

        public Rect rect
        {
            get { return spriteRect; }
        }

        // pivot is normalised (0..1) over the rect.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        internal static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null)
            {
                return null;
            }
            if (rect.x < 0f || rect.y < 0f || rect.xMax > texture.width || rect.yMax > texture.height)
            {
                throw new ArgumentException("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height
                    + ") from a " + texture.width + "x" + texture.height + " texture.");
            }
            if (pixelsPerUnit <= 0f)
            {
                throw new ArgumentException("Sprite.Create: pixelsPerUnit must be set to a positive non-zero value.");
            }
            Sprite sprite = new Sprite();
            sprite.spriteTexture = texture;
            sprite.spriteRect = rect;
            sprite.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            sprite.pixelsPerUnit = pixelsPerUnit;
            return sprite;
        }
    }
}
