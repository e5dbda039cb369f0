// Stand-in for the Unity engine's Sprite, so the game's code runs here.
namespace UnityEngine
{
    /// <summary>A rectangle of a texture with a pivot; its bounds are its size in world units around the pivot.</summary>
    public class Sprite : Object
    {
        private Texture2D _texture;
        private Rect _rect;
        private Vector2 _pivot;
        private float _pixelsPerUnit = 100f;

        /// <summary>An empty sprite, the placeholder for missing art.</summary>
        public Sprite()
        {
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        /// <summary>pivot is given from 0 to 1 of the rectangle, as the engine takes it.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            Sprite sprite = new Sprite();
            sprite._texture = texture;
            sprite._rect = rect;
            sprite._pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            sprite._pixelsPerUnit = pixelsPerUnit;
            return sprite;
        }

        public Texture2D texture { get { return _texture; } }

        public Rect rect { get { return _rect; } }

        /// <summary>The pivot in pixels from the rectangle's bottom left.</summary>
        public Vector2 pivot { get { return _pivot; } }

        public float pixelsPerUnit { get { return _pixelsPerUnit; } }

        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(_rect.width / _pixelsPerUnit, _rect.height / _pixelsPerUnit, 0f);
                Vector3 center = new Vector3((_rect.width * 0.5f - _pivot.x) / _pixelsPerUnit, (_rect.height * 0.5f - _pivot.y) / _pixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }
    }
}
