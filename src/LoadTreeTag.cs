using Melmedex.Core.DataModel;
using Melmedex.ExternalLoad.Core.DataModel;

namespace Melmedex.ExternalLoad.GUI
{
    /// <summary>
    /// Tree tag of an external load file entry
    /// </summary>
    internal class LoadTreeTag : TreeTag
    {
        private FormatType formatType;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadTreeTag"/> class for a column.
        /// </summary>
        /// <param name="column">Outline column</param>
        public LoadTreeTag(FilesOutlineColumns column)
        {
            // The column field comes from the TreeTag base class.
            this.column = column;
            SetType();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadTreeTag"/> class with a format type.
        /// </summary>
        /// <param name="tagType">Tag type</param>
        /// <param name="formatType">Format type of the file</param>
        /// <param name="fileData">File data entity</param>
        /// <param name="column">Outline column</param>
        /// <param name="fileIdentifier">File identifier</param>
        /// <param name="expandable">Whether the tag is expandable</param>
        public LoadTreeTag(TreeTagType tagType, FormatType formatType, DataReference fileData, FilesOutlineColumns column, string fileIdentifier, bool expandable)
            : base(tagType, fileData, column, fileIdentifier, expandable)
        {
            this.formatType = formatType;
            SetType();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadTreeTag"/> class.
        /// </summary>
        /// <param name="tagType">Tag type</param>
        /// <param name="fileData">File data entity</param>
        /// <param name="column">Outline column</param>
        /// <param name="fileIdentifier">File identifier</param>
        /// <param name="expandable">Whether the tag is expandable</param>
        public LoadTreeTag(TreeTagType tagType, DataReference fileData, FilesOutlineColumns column, string fileIdentifier, bool expandable)
            : base(tagType, fileData, column, fileIdentifier, expandable)
        {
            SetType();
        }

        /// <summary>
        /// Gets the format type of the file
        /// </summary>
        public FormatType FormatType
        {
            get
            {
                // The column-only constructor leaves this at the default enum value.
                return formatType;
            }
        }

        private void SetType()
        {
            // PreviewModel only previews a selection when every tag has this type string, so every
            // constructor must set it.
            Type = "ExternalLoadTreeTagType";
        }
    }
}
