/*
 * Provides file-selection helpers for external model import, plus empty read-only table cells. The
 * open dialogs start in LastUsedFolder with LastUsedExtensionIndex as the selected filter. After a
 * selection, RememberSettings stores the folder of the first chosen file and the filter index the
 * dialog returned, so the next dialog opens where the last one left off. These values are static
 * and shared by every caller in the process. GetSelectionFilter builds the dialog filter from the
 * registered parser nodes: one combined "all formats" entry followed by one entry per format.
 */
using Melmedex.Addins.Infrastructure.StaticHelpers;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataSpecs;
using Melmedex.Core.Locale;
using Melmedex.ExternalModel.Core;
using Melmedex.UI;
using Melmedex.UI.Toolkit;
using Melmedex.UI.Views;
using System;
using System.Linq;
using System.Text;

namespace Melmedex.ExternalLoad.GUI.Common
{
    /// <summary>
    /// Common utility functions and objects consumed by other classes. 
    /// </summary>
    internal static class Utilities
    {
        #region File selection helper fields and functions
        /// <summary>
        /// Null until RememberSettings first runs; an empty path sets it to an empty string.
        /// </summary>
        internal static string LastUsedFolder
        {
            get;
            set;
        }

        /// <summary>
        /// Starts at 0 and holds whatever index the last dialog reported.
        /// </summary>
        internal static int LastUsedExtensionIndex
        {
            get;
            set;
        }

        /// <summary>
        /// One shared instance is returned for every null tag, so those callers receive the same
        /// object.
        /// </summary>
        private static readonly TableCellInfo emptyReadonlyCell = new TableCellInfo( "", true );
        internal static TableCellInfo EmptyReadonlyCell
        {
            get
            {
                return Utilities.emptyReadonlyCell;
            }
        }

        /// <summary>
        /// A non-null tag gets its own new cell with a read-only string spec and empty text, so the
        /// tag never lands on the shared cell.
        /// </summary>
        internal static TableCellInfo NewEmptyReadOnlyCell( object tag )
        {
            if( tag == null )
            {
                return EmptyReadonlyCell;
            }

            var emptyCell = new TableCellInfo( new StringSpec
                                                   {
                                                       Access = SpecAccess.ReadOnly
                                                   },
                                               string.Empty )
            {
                Tag = tag
            };
            return emptyCell;
        }

        /// <summary>
        /// Same as the overload below, except that the caller supplies the filter instead of
        /// GetSelectionFilter.
        /// </summary>
        internal static DialogResult SelectFiles( Window parent, out string[] filePaths, string selectionFilter )
        {
            int lastUsedExtensionIdx = LastUsedExtensionIndex;
            string directory = LastUsedFolder;
            // The dialog's out argument overwrites lastUsedExtensionIdx with the filter index the
            // user ended on.
            DialogResult diagResult = FileDialog.ShowOpenFilesDialog( parent, directory, selectionFilter, lastUsedExtensionIdx, out filePaths, out lastUsedExtensionIdx, Message.Format( "Open File(s)" ), null );

            try
            {
                // Only the first file's folder is remembered; an empty array leaves the settings
                // as they were.
                if( filePaths.Length > 0 )
                {
                    RememberSettings( filePaths[ 0 ], lastUsedExtensionIdx );
                }
            }
            catch( Exception ex )
            {
                // The exception is traced and then rethrown unchanged, so callers still see it.
                System.Diagnostics.Trace.WriteLine( ex.ToString() );
                throw;
            }

            return diagResult;
        }

        internal static DialogResult SelectFiles( Window parent, out string[] filePaths )
        {
            int lastUsedExtensionIdx = LastUsedExtensionIndex;
            string directory = LastUsedFolder;
            string selectionFilter = GetSelectionFilter();
            DialogResult diagResult = FileDialog.ShowOpenFilesDialog( parent, directory, selectionFilter, lastUsedExtensionIdx, out filePaths, out lastUsedExtensionIdx, Message.Format( "Open File(s)" ), null );

            try
            {
                if( filePaths.Length > 0 )
                {
                    RememberSettings( filePaths[ 0 ], lastUsedExtensionIdx );
                }
            }
            catch( Exception ex )
            {
                System.Diagnostics.Trace.WriteLine( ex.ToString() );
                throw;
            }

            return diagResult;
        }

        internal static DialogResult SelectFile( Window parent, out string filePath )
        {
            int lastUsedExtensionIdx = LastUsedExtensionIndex;
            string directory = LastUsedFolder;
            string selectionFilter = GetSelectionFilter();
            // Single-file form; the filter always comes from GetSelectionFilter.
            DialogResult diagResult = FileDialog.ShowOpenDialog( parent, directory, selectionFilter, lastUsedExtensionIdx, out filePath, out lastUsedExtensionIdx );
            try
            {
                // A cancelled dialog leaves the remembered folder and filter as they were.
                if( !string.IsNullOrEmpty( filePath ) )
                {
                    RememberSettings( filePath, lastUsedExtensionIdx );
                }
            }
            catch( Exception ex )
            {
                System.Diagnostics.Trace.WriteLine( ex.ToString() );
                throw;
            }
            return diagResult;
        }

        /// <summary>
        /// Example: a node with Format "FmtA" and extensions ".X" and ".y", followed by a node
        /// "FmtB" with ".y", gives "All External Model Formats|*.x;*.y;|FmtA
        /// (*.x,*.y)|*.x;*.y;|FmtB (*.y)|*.y;"; extensions are lowercased and ".y" appears once in
        /// the combined entry.
        /// </summary>
        internal static string GetSelectionFilter()
        {
            StringBuilder filter = new StringBuilder();
            StringBuilder formatFilters = new StringBuilder();
            StringBuilder allFormatsPatterns = new StringBuilder();

            foreach( FEParserNode node in FEParserHelper.ParserNodes.Values )
            {
                var nodeExtensionFilter = new StringBuilder();
                var nodePatterns = new StringBuilder();

                var extensionCounter = 1;
                foreach( string extension in node.Extensions )
                {
                    var formattedExtension = extension.ToLowerInvariant();
                    // Commas go between display extensions but not after the last; a node with no
                    // extensions yields "Fmt ()||".
                    var extensionSeperator = extensionCounter == node.Extensions.Count ? string.Empty : ",";
                    extensionCounter++;
                    nodeExtensionFilter.Append( "*" + formattedExtension + extensionSeperator );
                    nodePatterns.Append( "*" + formattedExtension + ";" );

                    // The whole pattern is looked for, so an extension inside a longer one is kept.
                    if( !allFormatsPatterns.ToString().Contains( "*" + formattedExtension + ";" ) )
                    {
                        allFormatsPatterns.Append( "*" + formattedExtension + ";" );
                    }
                }

                // Each format adds a "label|patterns|" pair, so the accumulated string always ends
                // with one extra separator.
                formatFilters.Append( node.Format + " (" + nodeExtensionFilter + ")|" + nodePatterns + "|" );
            }

            filter.Append( Message.Format( "All External Model Formats" ) );
            filter.Append( "|" );
            filter.Append( allFormatsPatterns );
            filter.Append( "|" );
            // Trim drops that trailing separator; with no parser nodes the filter is the label
            // followed by "||".
            filter.Append( formatFilters.ToString().Trim( '|' ) );

            return filter.ToString();
        }

        /// <summary>
        /// A null or empty path resets the folder to an empty string; the extension index is stored
        /// in either case.
        /// </summary>
        internal static void RememberSettings( string filePath, int lastExtensionIndex )
        {
            if( string.IsNullOrEmpty( filePath ) )
            {
                LastUsedFolder = "";
            }
            else
            {
                LastUsedFolder = System.IO.Path.GetDirectoryName( filePath );
            }
            LastUsedExtensionIndex = lastExtensionIndex;
        }

        #endregion



    }
}
