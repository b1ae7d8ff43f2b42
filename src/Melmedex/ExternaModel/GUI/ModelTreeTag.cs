/*
 * Specializes TreeTag so that each instance carries the type string ExternalModelTreeTagType;
 * every constructor assigns it after base initialisation. The other overloads pass the tag type,
 * file data, column, optional file identifier and expandable flag to the base.
 */
namespace Melmedex.ExternaModel.GUI
{
    using Melmedex.Core.DataModel;
    using Melmedex.ExternalLoad.GUI;
    using System;

    internal class ModelTreeTag : TreeTag
    {
        private void SetType()
        {
            this.Type = "ExternalModelTreeTagType";
        }

        /// <summary>
        /// This overload runs the parameterless base constructor, so it stores the column field
        /// itself.
        /// </summary>
        public ModelTreeTag(FilesOutlineColumns column)
        {
            this.column = column;
            this.SetType();
        }
        public ModelTreeTag(TreeTagType tagType, DataReference fileData, FilesOutlineColumns column, bool expandable)
            : base(tagType, fileData, column, expandable)
        {
            this.SetType();
        }

        public ModelTreeTag(TreeTagType tagType, DataReference fileData, FilesOutlineColumns column, string fileIdentifier, bool expandable)
            : base(tagType, fileData, column, fileIdentifier, expandable)
        {
            this.SetType();
        }
    }
}
