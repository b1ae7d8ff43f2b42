namespace Melmedex.ExternalLoad.GUI
{
    /// <summary>
    /// What a files outline passes to the "EditButton" context menu when a cell's edit button is clicked.
    /// </summary>
    internal class EditButtonArgs
    {
        /// <summary>
        /// True when the clicked cell carries no tag.
        /// </summary>
        public bool IsNewRow { get; set; }

        /// <summary>
        /// The clicked cell's tag (a LoadTreeTag or a ModelTreeTag).
        /// </summary>
        public TreeTag Tag { get; set; }

        /// <summary>
        /// The External Data outline that was clicked, if any.
        /// </summary>
        public FilesOutlineModel ExternalLoadTable { get; set; }

        /// <summary>
        /// The External Model outline that was clicked, if any.
        /// </summary>
        public Melmedex.ExternalModel.GUI.FilesOutlineModel ExternalModelTable { get; set; }

        public int RowIndex { get; set; }

        public int ColumnIndex { get; set; }
    }
}
