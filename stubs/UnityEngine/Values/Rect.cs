// Stand-in for the Unity engine: Rect (only the members DrainPlan calls).
using System.Globalization;

namespace UnityEngine
{
    public struct Rect
    {
        private float xMinValue;
        private float yMinValue;
        private float widthValue;
        private float heightValue;

        public Rect(float x, float y, float width, float height)
        {
            xMinValue = x;
            yMinValue = y;
            widthValue = width;
            heightValue = height;
        }

        public float x
        {
            get { return xMinValue; }
            set { xMinValue = value; }
        }

        public float y
        {
            get { return yMinValue; }
            set { yMinValue = value; }
        }

        public float width
        {
            get { return widthValue; }
            set { widthValue = value; }
        }

        public float height
        {
            get { return heightValue; }
            set { heightValue = value; }
        }

        public Vector2 size
        {
            get { return new Vector2(widthValue, heightValue); }
            set
            {
                widthValue = value.x;
                heightValue = value.y;
            }
        }

        public Vector2 center
        {
            get { return new Vector2(xMinValue + widthValue / 2f, yMinValue + heightValue / 2f); }
            set
            {
                xMinValue = value.x - widthValue / 2f;
                yMinValue = value.y - heightValue / 2f;
            }
        }

        // Setting a min edge keeps the opposite edge where it was.
        public float xMin
        {
            get { return xMinValue; }
            set
            {
                float oldXMax = xMax;
                xMinValue = value;
                widthValue = oldXMax - xMinValue;
            }
        }

        public float yMin
        {
            get { return yMinValue; }
            set
            {
                float oldYMax = yMax;
                yMinValue = value;
                heightValue = oldYMax - yMinValue;
            }
        }

        public float xMax
        {
            get { return widthValue + xMinValue; }
            set { widthValue = value - xMinValue; }
        }

        public float yMax
        {
            get { return heightValue + yMinValue; }
            set { heightValue = value - yMinValue; }
        }

        // The min edges are inside, the max edges are not.
        public bool Contains(Vector2 point)
        {
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }

        public bool Contains(Vector3 point)
        {
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }

        public override bool Equals(object other)
        {
            if (!(other is Rect))
            {
                return false;
            }
            Rect r = (Rect)other;
            return x.Equals(r.x) && y.Equals(r.y) && width.Equals(r.width) && height.Equals(r.height);
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
        }
    }
}
