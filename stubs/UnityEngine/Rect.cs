// Stand-in for the Unity engine: Rect, a 2D rectangle from a position and a size.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Rect
    {
        [SerializeField] private float _x;
        [SerializeField] private float _y;
        [SerializeField] private float _width;
        [SerializeField] private float _height;

        public Rect(float x, float y, float width, float height)
        {
            _x = x;
            _y = y;
            _width = width;
            _height = height;
        }

        public Rect(Vector2 position, Vector2 size)
        {
            _x = position.x;
            _y = position.y;
            _width = size.x;
            _height = size.y;
        }

        /// <summary>
        /// Read-only here, as are y, width and height, while Unity's Rect lets all four be set.
        /// </summary>
        public float x
        {
            get { return _x; }
        }

        public float y
        {
            get { return _y; }
        }

        public float width
        {
            get { return _width; }
        }

        public float height
        {
            get { return _height; }
        }

        public Vector2 position
        {
            get { return new Vector2(_x, _y); }
            set
            {
                _x = value.x;
                _y = value.y;
            }
        }

        public Vector2 size
        {
            get { return new Vector2(_width, _height); }
            set
            {
                _width = value.x;
                _height = value.y;
            }
        }

        public Vector2 center
        {
            get { return new Vector2(_x + _width / 2f, _y + _height / 2f); }
        }

        public Vector2 min
        {
            get { return new Vector2(xMin, yMin); }
        }

        public Vector2 max
        {
            get { return new Vector2(xMax, yMax); }
            set
            {
                xMax = value.x;
                yMax = value.y;
            }
        }

        public float xMin
        {
            get { return _x; }
            set
            {
                float oldMax = xMax;
                _x = value;
                _width = oldMax - _x;
            }
        }

        public float yMin
        {
            get { return _y; }
            set
            {
                float oldMax = yMax;
                _y = value;
                _height = oldMax - _y;
            }
        }

        public float xMax
        {
            get { return _width + _x; }
            set { _width = value - _x; }
        }

        public float yMax
        {
            get { return _height + _y; }
            set { _height = value - _y; }
        }

        public bool Overlaps(Rect other)
        {
            return other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", _x, _y, _width, _height);
        }
    }
}
