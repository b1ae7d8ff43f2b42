/*
 * Gives a fixed set of eight file-property rows for a format that is always treated as having no
 * master. Each behaviour is default: no dependency, no display delegate and a false master flag.
 * As a result, the base class lists every row, whatever the file's values.
 */
using System.Collections.Generic;
using Melmedex.Core.DataModel;
using Melmedex.ExternalLoad.Core.DataModel;

namespace Melmedex.ExternalLoad.GUI
{
    #region StorageStructure class

    public class BRDFormat : FileFormatType
    {
        #region constructer

        /// <summary>
        /// Both master flags are false, so GetFilePropertyRowForType uses its no-master branch for
        /// every row.
        /// </summary>
        public BRDFormat(object fileDataProperty) 
            : base(fileDataProperty, false, false)
        { }

        #endregion

        protected override Dictionary<FilePropertiesModel.FilePropertyRow, PropertyBehavior> GenerateFilePropertyRowsForType()
        {
            return new Dictionary<FilePropertiesModel.FilePropertyRow, PropertyBehavior>
                   {
{FilePropertiesModel.FilePropertyRow.Title, new PropertyBehavior()},
{FilePropertiesModel.FilePropertyRow.FormatType, new PropertyBehavior()},
{FilePropertiesModel.FilePropertyRow.OriginX, new PropertyBehavior()},
{FilePropertiesModel.FilePropertyRow.OriginY, new PropertyBehavior()},
{FilePropertiesModel.FilePropertyRow.OriginZ, new PropertyBehavior()},
{FilePropertiesModel.FilePropertyRow.ThetaXy, new PropertyBehavior()},
{FilePropertiesModel.FilePropertyRow.ThetaYz, new PropertyBehavior()},
{FilePropertiesModel.FilePropertyRow.ThetaZx, new PropertyBehavior()},
                   };
        }
    }

    #endregion
}
