// Placeholder for the namespace MiniJSON, which the game's code imports but takes nothing from, so its using line resolves here.

namespace MiniJSON
{
    internal static class NamespacePlaceholder
    {
    }
}
