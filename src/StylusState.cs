/*
 * Snapshot of a stylus action and screen position, set only by its constructors; the parameterless
 * one gives HOVER_EXIT at Vector2.zero.
 */
using System;

using UnityEngine;

public class StylusState
{
    public StylusState()
    {
        this.Action = StylusAction.HOVER_EXIT;
        this.XY = Vector2.zero;
    }

    public StylusState( StylusAction act, Vector2 pos )
    {
        this.Action = act;
        this.XY = pos;
    }

    public Vector2     XY { get; private set; }
    public StylusAction Action { get; private set; }
}
