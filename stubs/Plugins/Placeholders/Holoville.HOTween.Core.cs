// Placeholder for the namespace Holoville.HOTween.Core, which the game's code imports but takes nothing from, so its using line resolves here.

namespace Holoville.HOTween.Core
{
    internal static class NamespacePlaceholder
    {
    }
}
