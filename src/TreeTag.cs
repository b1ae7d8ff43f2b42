using Melmedex.Core.DataModel;
using Melmedex.UI.Views;

namespace Melmedex.ExternalLoad.GUI
{
    #region TreeTag
    /// <summary>
    /// Represents the tree view Tag
    /// </summary>
    internal class TreeTag
    {
        /// <summary>
        /// Control the sort order of the TreeTags
        /// </summary>
        protected TreeTagType tagType;

        /// <summary>
        /// Represents the tag (stored in cells and rows) data
        /// </summary>
        protected DataReference fileData;

        /// <summary>
        /// Stores the file identifier data
        /// </summary>
        protected string fileIdentifier;

        /// <summary>
        /// We want to control expanding/collapse manually so that we are able to handle many rowsnicely
        /// </summary>
        protected bool expandable;

        /// <summary>
        /// We will set the tagged rows Expanded property to false after using it
        /// </summary>
        protected bool newRow;

        /// <summary>
        /// External model Type
        /// </summary>
        public string Type = "";

        /// <summary>
        /// Indicates the column in which the tag reside if any
        /// </summary>
        protected FilesOutlineColumns column = FilesOutlineColumns.None;

        /// <summary>
        /// Primary Constructor
        /// </summary>
        public TreeTag()
        {
            // Only this constructor marks the row as new. The other constructors leave newRow
            // false.
            this.newRow = true;
        }

        /// <summary>
        /// 2nd constructor
        /// </summary>
        /// <param name="tagType">Tag type</param>
        /// <param name="fileData">File data</param>
        public TreeTag( TreeTagType tagType, DataReference fileData, FilesOutlineColumns column, bool expandable )
        {
            this.tagType = tagType;
            this.fileData = fileData;
            this.expandable = expandable;
            this.column = column;
        }

        /// <summary>
        /// 3rd constructor
        /// </summary>
        /// <param name="tagType">Tag type</param>
        /// <param name="fileData">File data</param>
        public TreeTag( TreeTagType tagType, DataReference fileData, FilesOutlineColumns column, string fileIdentifier, bool expandable )
        {
            this.tagType = tagType;
            this.fileData = fileData;
            this.expandable = expandable;
            this.column = column;
            this.fileIdentifier = fileIdentifier;
        }

        /// <summary>
        /// Gets Tag type
        /// </summary>
        public TreeTagType TagType
        {
            get
            {
                return tagType;
            }
        }

        /// <summary>
        /// File data
        /// </summary>
        public DataReference FileData
        {
            get
            {
                return fileData;
            }
        }

        /// <summary>
        /// Indicates wheter the item is expandable or not
        /// </summary>
        public bool Expandable
        {
            get
            {
                return expandable;
            }
        }

        /// <summary>
        /// True if we are dealing with a support file
        /// </summary>
        public bool IsSupportFile
        {
            get
            {
                // Any tag type other than the enum default counts as a support file.
                if( tagType != default( TreeTagType ) )
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// INdicates wheter a row is the first row in the tree view
        /// </summary>
        public bool IsNewRow
        {
            get
            {
                return newRow;
            }
        }

        /// <summary>
        /// Indicates whether the cell has been marked with a file identifier
        /// </summary>
        public bool IsSet
        {
            get
            {
                // Null means the tag has not been marked. An empty string still counts as set.
                return this.fileIdentifier != null;
            }
        }

        /// <summary>
        /// Gets or sets a file identifier set by the user
        /// </summary>
        public string FileIdentifier
        {
            get
            {
                return this.fileIdentifier;
            }
            set
            {
                this.fileIdentifier = value;
            }
        }

        /// <summary>
        /// File outline column
        /// </summary>
        public FilesOutlineColumns Column
        {
            get
            {
                return this.column;
            }
            set
            {
                this.column = value;
            }
        }
    }
    #endregion
}
