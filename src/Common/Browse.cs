using Melmedex.UI;
using Melmedex.UI.Attributes;
using Melmedex.UI.Interfaces;
using Melmedex.UI.Toolkit;

namespace Melmedex.ExternalLoad.GUI.Common
{
    /// <summary>
    /// GUI Operation of the "EditButton" menu of both files outlines: picks files through the file
    /// dialog and adds them (new row), replaces the row's file (file row), or adds or replaces the
    /// supporting file (supporting-file row).
    /// </summary>
    [VisibilityAttribute( AttributeOptions.InContextMenu )]
    [GuiOperation( "Browse...", ImageName = "Browse12x12" )]
    [ContextMenuEntry( Priority = 1.0f, IsDefault = false, MenuName = "EditButton" )]
    public class Browse : IGuiOperation, IGuiOperationContainer
    {
        /// <summary>
        /// External Data files have no format filter of their own.
        /// </summary>
        private const string AllFilesFilter = "All Files (*.*)|*.*";

        public void Invoke( GuiOperationContext context )
        {
            EditButtonArgs args = (EditButtonArgs)context.Data;

            // A cell without a tag, or a tag of the "add a file" row, adds files.
            bool isNewRow = args.IsNewRow || args.Tag == null || args.Tag.IsNewRow;
            if( args.ExternalModelTable != null )
            {
                BrowseExternalModel( args, isNewRow );
            }
            else
            {
                BrowseExternalData( args, isNewRow );
            }
        }

        public void GuiItemCallBack( GuiInformationContext context )
        {
            // Shown only for the edit button's menu of a files outline.
            context.Visible = context.Data is EditButtonArgs;
        }

        private static void BrowseExternalModel( EditButtonArgs args, bool isNewRow )
        {
            Melmedex.ExternalModel.GUI.FilesOutlineModel outline = args.ExternalModelTable;
            if( isNewRow )
            {
                string[] files;
                if( Utilities.SelectFiles( null, out files ) == DialogResult.OK )
                {
                    outline.AddDataFiles( files );
                    outline.TriggerUpdate();
                }
                return;
            }

            string file;
            if( Utilities.SelectFile( null, out file ) != DialogResult.OK )
            {
                return;
            }

            if( args.Tag.IsSupportFile )
            {
                outline.AddOrModifySupportFile( args.Tag, file );
            }
            else
            {
                outline.ChangeFileData( args.Tag.FileData, file );
            }
            outline.TriggerUpdate();
        }

        private static void BrowseExternalData( EditButtonArgs args, bool isNewRow )
        {
            FilesOutlineModel outline = args.ExternalLoadTable;
            string[] files;
            if( Utilities.SelectFiles( null, out files, AllFilesFilter ) != DialogResult.OK )
            {
                return;
            }

            if( isNewRow )
            {
                outline.AddDataFiles( files );
            }
            else if( args.Tag.IsSupportFile )
            {
                outline.AddOrModifySupportFile( args.Tag.FileData, files[ 0 ] );
            }
            else
            {
                FilesOutlineModel.ChangeFileData( args.Tag.FileData, files[ 0 ] );
            }
            outline.TriggerUpdate();
        }
    }
}
