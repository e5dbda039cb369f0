// Stand-in for the Unity engine's SpriteRenderer, so the game's code runs here.
namespace UnityEngine
{
    /// <summary>Draws a sprite tinted by a colour; its bounds are the sprite's.</summary>
    public class SpriteRenderer : Renderer
    {
        private Sprite _sprite;
        private Color _color = Color.white;

        public Sprite sprite { get { return _sprite; } set { _sprite = value; } }

        public Color color { get { return _color; } set { _color = value; } }

        internal override bool TryGetLocalBounds(out Bounds local)
        {
            if (_sprite == null)
            {
                local = default(Bounds);
                return false;
            }
            local = _sprite.bounds;
            return true;
        }
    }
}
