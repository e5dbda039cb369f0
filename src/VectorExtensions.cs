using UnityEngine;

/// <summary>
/// Extension methods for the engine's vector types.
/// </summary>
public static class VectorExtensions
{
    /// <summary>
    /// Drops z.
    /// </summary>
    public static Vector2 ToVector2(this Vector3 vector)
    {
        return new Vector2(vector.x, vector.y);
    }
}
