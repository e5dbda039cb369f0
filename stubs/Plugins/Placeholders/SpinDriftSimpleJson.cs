// Placeholder for the namespace SpinDriftSimpleJson, which the game's code imports but takes nothing from, so its using line resolves here.

namespace SpinDriftSimpleJson
{
    internal static class NamespacePlaceholder
    {
    }
}
