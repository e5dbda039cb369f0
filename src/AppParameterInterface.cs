/*
 * Abstract source of a launch parameter string, one subclass per platform.
 */
using UnityEngine;

public abstract class AppParameterInterface
{
    public abstract string GetParameter();
}
