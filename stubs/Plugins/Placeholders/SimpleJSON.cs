// Placeholder for the namespace SimpleJSON, which the game's code imports but takes nothing from, so its using line resolves here.

namespace SimpleJSON
{
    internal static class NamespacePlaceholder
    {
    }
}
