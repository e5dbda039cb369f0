/*
 * Tints every tk2dSprite under this object with one colour and restores their earlier colours.
 * This can be done by direct calls or through a DebugHighliterSiEvent delivered by SiEventManager.
 * Start captures the sprite list and their colours once, and the handler is registered at the same
 * time. ShowColor and RemoveColor work only after Start has run.
 */
using UnityEngine;

public class DebugHighliter : MonoBehaviour {
    /// <summary>
    /// Guards Start so a second call neither captures colours again nor registers the handler
    /// twice.
    /// </summary>
    private bool _stared = false;
    private tk2dSprite[] spritesToHighlight = null;
    private Color[] _savedColors = null;
    //------------------------------------------------------------------------

    public void Start()
    {
        if (_stared)
        {
            return;
        }

        spritesToHighlight = gameObject.GetComponentsInChildren<tk2dSprite>();
        // _savedColors is parallel to spritesToHighlight, with one entry per sprite at the same
        // index.
        _savedColors = new Color[spritesToHighlight.Length];
        for (int i = 0; i < spritesToHighlight.Length; i++)
        {
            // Colours are saved only here, so RemoveColor returns to the Start colours, not to the
            // colours just before ShowColor.
            _savedColors[i] = spritesToHighlight[i].color;
        }

        Singleton.SiEventManager.RegisterEventHandler<DebugHighliterSiEvent>(OnDebugHighliterSiEvent);

        _stared = true;
    }
    //------------------------------------------------------------------------

    private void OnDebugHighliterSiEvent(DebugHighliterSiEvent siEvent)
    {
        switch (siEvent._action)
        {
            case DebugHighliterSiEvent.DebugHighliterAction.SHOW_COLOR:
                ShowColor(siEvent._color);
                break;
            case DebugHighliterSiEvent.DebugHighliterAction.REMOVE_COLOR:
                RemoveColor();
                break;
        }
    }
    //------------------------------------------------------------------------

    public void ShowColor(Color color)
    {
        // Until Start runs the array is null, so earlier calls do nothing.
        if (spritesToHighlight == null)
        {
            return;
        }

        for (int i = 0; i < spritesToHighlight.Length; i++)
        {
            spritesToHighlight[i].color = color;
        }
    }
    //------------------------------------------------------------------------

    public void RemoveColor()
    {
        if (spritesToHighlight == null)
        {
            return;
        }

        for (int i = 0; i < spritesToHighlight.Length; i++)
        {
            // Sprites added to the hierarchy after Start are neither tinted nor restored.
            spritesToHighlight[i].color = _savedColors[i];
        }
    }
    //------------------------------------------------------------------------

    private class DebugHighliterSiEvent
    {
        /// <summary>
        /// SHOW_COLOR uses _color; REMOVE_COLOR ignores it.
        /// </summary>
        public enum DebugHighliterAction { SHOW_COLOR = 0, REMOVE_COLOR }

        public DebugHighliterAction _action { get; private set; }
        public Color _color { get; private set; }

        public DebugHighliterSiEvent(DebugHighliterAction action, Color color)
        {
            _action = action;
            _color = color;
        }
    }
    //------------------------------------------------------------------------
}
