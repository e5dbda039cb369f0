// Stand-in for the Unity engine's Rect, so the game's code runs here.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        private float _xMin;
        private float _yMin;
        private float _width;
        private float _height;

        public Rect(float x, float y, float width, float height)
        {
            _xMin = x;
            _yMin = y;
            _width = width;
            _height = height;
        }

        public Rect(Vector2 position, Vector2 size)
            : this(position.x, position.y, size.x, size.y)
        {
        }

        public Rect(Rect source)
            : this(source._xMin, source._yMin, source._width, source._height)
        {
        }

        public static Rect zero { get { return new Rect(0f, 0f, 0f, 0f); } }

        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax)
        {
            return new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
        }

        public void Set(float x, float y, float width, float height)
        {
            _xMin = x;
            _yMin = y;
            _width = width;
            _height = height;
        }

        public float x { get { return _xMin; } set { _xMin = value; } }
        public float y { get { return _yMin; } set { _yMin = value; } }
        public float width { get { return _width; } set { _width = value; } }
        public float height { get { return _height; } set { _height = value; } }

        public Vector2 position
        {
            get { return new Vector2(_xMin, _yMin); }
            set
            {
                _xMin = value.x;
                _yMin = value.y;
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
            get { return new Vector2(_xMin + _width / 2f, _yMin + _height / 2f); }
            set
            {
                _xMin = value.x - _width / 2f;
                _yMin = value.y - _height / 2f;
            }
        }

        public Vector2 min
        {
            get { return new Vector2(xMin, yMin); }
            set
            {
                xMin = value.x;
                yMin = value.y;
            }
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

        /// <summary>Setting a min edge keeps the opposite edge where it is, as the engine does.</summary>
        public float xMin
        {
            // With a negative width this gives the smaller of the two edges, so a flipped rect
            // still reports its left edge; Unity's xMin returns the stored x as it is, whatever
            // the sign of width.
            get { return Math.Min(_xMin, _xMin + _width); }
            set
            {
                float oldMax = xMax;
                _xMin = value;
                _width = oldMax - _xMin;
            }
        }

        public float yMin
        {
            // As with xMin, a negative height makes this the smaller edge, where Unity returns the
            // stored y unchanged.
            get { return Math.Min(_yMin, _yMin + _height); }
            set
            {
                float oldMax = yMax;
                _yMin = value;
                _height = oldMax - _yMin;
            }
        }

        public float xMax
        {
            // Unity's xMax is simply x plus width, so with width -4 at x 10 Unity gives 6 while
            // this stub gives 10.
            get { return Math.Max(_xMin, _xMin + _width); }
            set { _width = value - _xMin; }
        }

        public float yMax
        {
            get { return Math.Max(_yMin, _yMin + _height); }
            set { _height = value - _yMin; }
        }

        public bool Contains(Vector2 point)
        {
            // Because xMin and xMax here are ordered, a rect with a negative width or height can
            // still contain points, while in Unity it contains none unless the allowInverse
            // overload, absent from this stub, is used.
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }

        public bool Contains(Vector3 point)
        {
            return Contains(new Vector2(point.x, point.y));
        }

        public bool Overlaps(Rect other)
        {
            return other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;
        }

        public static bool operator ==(Rect lhs, Rect rhs)
        {
            return lhs._xMin == rhs._xMin && lhs._yMin == rhs._yMin && lhs._width == rhs._width && lhs._height == rhs._height;
        }

        public static bool operator !=(Rect lhs, Rect rhs) { return !(lhs == rhs); }

        public bool Equals(Rect other) { return this == other; }
        public override bool Equals(object other) { return other is Rect r && Equals(r); }
        public override int GetHashCode() { return HashCode.Combine(_xMin, _yMin, _width, _height); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", _xMin, _yMin, _width, _height);
        }
    }
}
