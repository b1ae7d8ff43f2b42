/*
 * Float constants identifying two context menu items, with values 1 and 1.1.
 */
namespace Melmedex.ExternalLoad.GUI.Common
{
    internal static class ContextMenuItems
    {
        public const float Edit = 1f;
        public const float ScanForFileChanges = 1.1f;
    }
}
