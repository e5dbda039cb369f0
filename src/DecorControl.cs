using UnityEngine;

/// <summary>
/// Marks a room's decor piece, so it is recorded and played back in replays like the room's
/// destructible pieces.
/// </summary>
public class DecorControl : MonoBehaviour
{
}
