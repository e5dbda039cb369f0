// Placeholder for the namespace Kongregate, which the game's code imports but takes nothing from, so its using line resolves here.

namespace Kongregate
{
    internal static class NamespacePlaceholder
    {
    }
}
