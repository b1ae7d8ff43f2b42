/*
 * Defines the resource names of the browse and delete images, with identical classes in two
 * namespaces.
 */
namespace Melmedex.ExternalLoad.GUI
{
    internal static class ImageConstants
    {
        internal const string BrowseImage = "Browse12x12";
        internal const string DeleteImage = "Delete16x16";
    }
}

namespace Melmedex.ExternalLoad.GUI.Common
{

    /// <summary>
    /// Code inside the Common namespace finds this class before the outer one when it writes
    /// ImageConstants unqualified.
    /// </summary>
    internal static class ImageConstants
    {
        internal const string BrowseImage = "Browse12x12";
        internal const string DeleteImage = "Delete16x16";
    }
}
