/*
 * Declares the file-property rows for this format, including a length-unit row. The caller passes
 * in the master flags, and the base class uses them to choose, row by row, what a master file, a
 * non-master file next to a master, or a file in a master-less import lists.
 */
using System.Collections.Generic;
using Melmedex.Core.DataModel;
using Melmedex.ExternalLoad.Core.DataModel;

namespace Melmedex.ExternalLoad.GUI
{
    #region StorageStructure class

    public class CDBFormat : FileFormatType
    {
        #region constructer

        public CDBFormat(object fileDataProperty, bool hasMaster, bool masterSelected)
            : base(fileDataProperty, hasMaster, masterSelected)
        { }

        #endregion

        protected override Dictionary<FilePropertiesModel.FilePropertyRow, PropertyBehavior> GenerateFilePropertyRowsForType()
        {
            // ScaleZ uses the params constructor with a single Dimensions pair. This gives the
            // same one-entry dependency list as the name-and-value constructor. The row is listed
            // only when the file's Dimensions is _3D and the file is either the master or part of
            // an import without one. Title and FormatType, passed true, also show beside a master.
            return new Dictionary<FilePropertiesModel.FilePropertyRow, PropertyBehavior>
                   {
{FilePropertiesModel.FilePropertyRow.Title, new PropertyBehavior(true)},
{FilePropertiesModel.FilePropertyRow.Dimension, new PropertyBehavior()},
{FilePropertiesModel.FilePropertyRow.FormatType, new PropertyBehavior(true)},
{FilePropertiesModel.FilePropertyRow.LengthUnit, new PropertyBehavior()},
{FilePropertiesModel.FilePropertyRow.ScaleX, new PropertyBehavior()},
{FilePropertiesModel.FilePropertyRow.ScaleY, new PropertyBehavior()},
{FilePropertiesModel.FilePropertyRow.ScaleZ, new PropertyBehavior(false, 0, new KeyValuePair<string, object>("Dimensions", DimensionsType._3D))},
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
