/*
 * Distinguishes tree tags for a single file from those for a supporting file.
 */
namespace Melmedex.ExternalLoad.GUI
{
    internal enum TreeTagType
    {
        SingleFile,
        SupportingFile
    }
}
