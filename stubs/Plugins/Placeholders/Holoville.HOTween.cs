// Placeholder for the namespace Holoville.HOTween, which the game's code imports but takes nothing from, so its using line resolves here.

namespace Holoville.HOTween
{
    internal static class NamespacePlaceholder
    {
    }
}
