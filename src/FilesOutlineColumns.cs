/*
 * Numbers the columns of the files outline from zero, with None set to -1, outside that range.
 */
namespace Melmedex.ExternalLoad.GUI
{
    internal enum FilesOutlineColumns
    {
        None = -1,
        DataSourceColumn = 0,
        LocationColumn = 1,
        IdentifierColumn = 2,
        MasterColumn = 3,
        DescriptionColumn = 4
    }
}
