/*
 * Declares the file-property rows for delimited-text import files, covering delimiter, start-line,
 * unit, coordinate-system and material settings. It adds a VariableConversion row whose visibility
 * comes from a query into the project's data model. While building the displayed row list, the
 * base class calls GenerateFilePropertyRowsForType and then AllowDisplay. AllowDisplay reads the
 * enclosing import's file list to find the master file and checks that file's format.
 */
using System.Collections.Generic;
using System.Linq;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.ExternalLoad.Core.DataModel;
using Melmedex.Addins.Infrastructure.StaticHelpers;
using Melmedex.Utilities;

namespace Melmedex.ExternalLoad.GUI
{
    #region StorageStructure class

    public class DelimitedFormat : FileFormatType
    {
        #region constructer

        public DelimitedFormat(object fileDataProperty, bool hasMaster, bool masterSelected) 
            : base(fileDataProperty, hasMaster, masterSelected)
        { }

        #endregion

        protected override Dictionary<FilePropertiesModel.FilePropertyRow, PropertyBehavior> GenerateFilePropertyRowsForType()
        {
            // Title, StartImportAtLine, FormatType, DelimiterType, DelimiterChar and
            // VariableConversion are passed true, so only these can show for a non-master file
            // when a master exists. ScaleZ is listed only when Dimensions is _3D.
            // VariableConversion gets a null dependency name, so only the master flags and its
            // delegate decide whether it shows.
            return new Dictionary<FilePropertiesModel.FilePropertyRow, PropertyBehavior>
                   {
{FilePropertiesModel.FilePropertyRow.Title, new PropertyBehavior(true)},
{FilePropertiesModel.FilePropertyRow.Dimension, new PropertyBehavior()},
{FilePropertiesModel.FilePropertyRow.StartImportAtLine, new PropertyBehavior(true)},
{FilePropertiesModel.FilePropertyRow.FormatType, new PropertyBehavior(true)},
{FilePropertiesModel.FilePropertyRow.DelimiterType, new PropertyBehavior(true)},
{FilePropertiesModel.FilePropertyRow.DelimiterChar, new PropertyBehavior(true)},
{FilePropertiesModel.FilePropertyRow.LengthUnit, new PropertyBehavior()},
{FilePropertiesModel.FilePropertyRow.CoordinationSystemType, new PropertyBehavior()},
{FilePropertiesModel.FilePropertyRow.MaterialFieldData, new PropertyBehavior()},
{FilePropertiesModel.FilePropertyRow.ScaleX, new PropertyBehavior()},
{FilePropertiesModel.FilePropertyRow.ScaleY, new PropertyBehavior()},
{FilePropertiesModel.FilePropertyRow.ScaleZ, new PropertyBehavior(false, 0, "Dimensions", DimensionsType._3D)},
{FilePropertiesModel.FilePropertyRow.OriginX, new PropertyBehavior()},
{FilePropertiesModel.FilePropertyRow.OriginY, new PropertyBehavior()},
{FilePropertiesModel.FilePropertyRow.OriginZ, new PropertyBehavior()},
{FilePropertiesModel.FilePropertyRow.ThetaXy, new PropertyBehavior()},
{FilePropertiesModel.FilePropertyRow.ThetaYz, new PropertyBehavior()},
{FilePropertiesModel.FilePropertyRow.ThetaZx, new PropertyBehavior()},
{FilePropertiesModel.FilePropertyRow.VariableConversion,
new PropertyBehavior(true,-1,null, null, new DelegateAllowDisplay(AllowDisplay))},
                   };
        }

        /// <summary>
        /// Display check for VariableConversion. It returns true only for a non-master file in an
        /// import that has a master, and only when that master's FormatType is UserDefinedFormat. A
        /// null reference gives false; the base class passes null when the file data is not a
        /// DataReference.
        /// </summary>
        private bool AllowDisplay(DataReference fileDataPropertyRef)
        {
            if (fileDataPropertyRef == null)
                return false;
            if (!HasMaster || InMasterMode)
                return false;
            var context = CurrentContext.AsQueryContext;
            DataReference externalLoadDataRef = null;
            // The container read lock is held while the project is searched for the first
            // ExternalLoadData reference in this file's container.
            using (context.ContainerReadLock(fileDataPropertyRef.Container))
            {
                externalLoadDataRef = context.Project.GetDataReferencesByType(fileDataPropertyRef.Container, "ExternalLoadData")
                        .TryFirst();
            }
            var fileDataRefs = DataModelHelper.GetProperty<List<DataReference>>(context, externalLoadDataRef, "FilesData");
            // Takes the first file in FilesData whose Master flag is true; if no file is flagged,
            // the method falls through and returns false.
            var fileDataMasterRef = fileDataRefs.FirstOrDefault(fileData => DataModelHelper.GetProperty<bool>(context, fileData, "Master"));
            if (fileDataMasterRef != null)
            {
                var masterProperties = DataModelHelper.GetProperty<DataReference>(context, fileDataMasterRef, "FileDataProperty");
                var masterFormatType = DataModelHelper.GetProperty<FormatType>(CurrentContext.AsQueryContext, masterProperties, "FormatType");
                return (masterFormatType == FormatType.UserDefinedFormat);
            }
            return false;
        }
    }

    #endregion
}
