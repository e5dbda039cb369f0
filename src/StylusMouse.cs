using UnityEngine;

/// <summary>
/// Debug class to simulate stylus pen actions with mouse
/// </summary>
public class StylusMouse : IStylusDevice
{
    private bool hasPendingEvent = false;
    private StylusAction _prevAction = StylusAction.HOVER_EXIT;

    /* IStylusDevice */
    public void Initialize()
    {
    }

    /* IStylusDevice */
    public bool HasPendingEvent()
    {
        return hasPendingEvent;
    }

    /* IStylusDevice */
    public StylusState GetStylusState()
    {
        // Reading the state consumes the pending flag.
        hasPendingEvent = false;
        return new StylusState(_prevAction, Input.mousePosition);
    }

    public void Update()
    {
        // Holding Left Shift simulates a pen hovering: EXIT, then ENTER, then MOVE on later
        // frames.
        if (Input.GetKey(KeyCode.LeftShift))
        {
            if (_prevAction == StylusAction.HOVER_EXIT)
            {
                _prevAction = StylusAction.HOVER_ENTER;
            }
            else if (_prevAction == StylusAction.HOVER_ENTER)
            {
                _prevAction = StylusAction.HOVER_MOVE;
            }

            hasPendingEvent = true;
        }
        else
        {
            // Releasing Shift raises exactly one EXIT event. Later frames stay quiet.
            if (_prevAction == StylusAction.HOVER_EXIT)
                return;

            // If shift is released and action is not already HOVER_EXIT
            _prevAction = StylusAction.HOVER_EXIT;
            hasPendingEvent = true;
        }
    }
}
