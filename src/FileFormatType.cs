/*
 * Base class for per-format descriptions of which rows an import file's property grid lists. A
 * subclass supplies a map from row to PropertyBehavior. GetFilePropertyRowForType filters that map
 * using the two master flags, each behaviour's optional AllowDisplay delegate and its dependency
 * list. CompareProperties checks the dependency list against the file's current values, which it
 * reads through GetPropertyValue. The file data can be either a data-model reference or a plain
 * name-to-value dictionary.
 */
using System;
using System.Collections.Generic;
using Melmedex.Addins.Infrastructure.StaticHelpers;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.Units.Commands;
using Melmedex.ExternalLoad.Core.DataModel;
using Melmedex.UI.Toolkit.PropertyGrid;
using Melmedex.Utilities;

namespace Melmedex.ExternalLoad.GUI
{
    #region FileFormatType class

    public abstract class FileFormatType
    {
        /// <summary>
        /// These fields are set once by the protected constructor. A subclass built with the
        /// parameterless constructor keeps both flags false and a null file data object.
        /// </summary>
        private readonly bool masterSelected;
        private readonly bool hasMaster;
        /// <summary>
        /// Either a DataReference or a Dictionary&lt;string, object&gt;; GetPropertyValue reads
        /// only these two kinds and returns null for anything else.
        /// </summary>
        private object fileDataProperty;

        protected FileFormatType() { }

        /// <summary>
        /// hasMaster tells whether the import has a master file; masterSelected tells whether this
        /// file is that master.
        /// </summary>
        protected FileFormatType(object fileDataProperty, bool hasMaster, bool masterSelected)
        {
            this.fileDataProperty = fileDataProperty;
            this.hasMaster = hasMaster;
            this.masterSelected = masterSelected;
        }

        public object FileDataProperty
        {
            get { return fileDataProperty; }
        }

        public bool InMasterMode
        {
            get { return masterSelected; }
        }

        public bool HasMaster
        {
            get { return hasMaster; }
        }
            
        /// <summary>
        /// Rebuilds the map and returns a new list on every read. Example for AXDTFormat: as the
        /// master, every row whose dependencies match is listed. As a non-master file next to a
        /// master, only Title and FormatType, which are passed true, get through. With no master,
        /// every row is listed except ScaleZ when Dimensions is not _3D. A row that fits neither
        /// branch (a master exists, this file is not it, and the flag is false) is dropped.
        /// </summary>
        public List<FilePropertiesModel.FilePropertyRow> GetFilePropertyRowForType
        {
            get
            {
                var filePropertiesRow = new List<FilePropertiesModel.FilePropertyRow>();
                var propertiesDic = GenerateFilePropertyRowsForType();
                //Here we check if the property should be added, based on  the property setting, the file type setting, the file dependent setting and the master settings.
                foreach (var property in propertiesDic.Keys)
                {
                    var display = true;
                    // The delegate runs for every row that has one, even when the master checks
                    // below later drop the row. If the file data is not a DataReference, the
                    // delegate receives null.
                    if (propertiesDic[property].AllowDisplay != null)
                    {
                        var fileDataReference = fileDataProperty as DataReference;
                        display = propertiesDic[property].AllowDisplay(fileDataReference);
                    }
                    // Both branches apply the same test: every dependency must match
                    // (CompareProperties returns 0), and display must still be true.
                    if (InMasterMode || (HasMaster && propertiesDic[property].ShowWhenMasterPresent))
                    {
                        if (propertiesDic[property].DependsOnProperty != null)
                        {
                            if (CompareProperties(propertiesDic[property]) == 0)
                            {
                                if (display)
                                    filePropertiesRow.Add(property);
                            }
                        }
                        else if (display)
                            filePropertiesRow.Add(property);
                    }
                    else if (!HasMaster)
                    {
                        if (propertiesDic[property].DependsOnProperty != null)
                        {
                            if (CompareProperties(propertiesDic[property]) == 0)
                            {
                                if (display)
                                    filePropertiesRow.Add(property);
                            }
                        }
                        else if (display)
                            filePropertiesRow.Add(property);
                    }
                }

                return filePropertiesRow;
            }
        }

        protected abstract Dictionary<FilePropertiesModel.FilePropertyRow, PropertyBehavior> GenerateFilePropertyRowsForType();

        /// <summary>
        /// Returns 0 when every listed dependency equals the file's current value, and returns 1 at
        /// the first mismatch without checking the rest; an empty list gives 0. Names not handled
        /// by the switch leave difference at 0, so they count as matches. DependsOnProperty must
        /// not be null; GetFilePropertyRowForType checks this before calling.
        /// </summary>
        public int CompareProperties(PropertyBehavior property)
        {
            var result = 0;
            foreach (var dependsOnProperty in property.DependsOnProperty)
            {
                var propertyName = dependsOnProperty.Key;
                var expectedValue = dependsOnProperty.Value;
                var difference = 0;
                switch (propertyName)
                {
                    case "FileIdentifier":
                    case "FormatString":
                    case "DelimiterCharacter":
                    case "SectionName":
                    case "LengthUnit":
                    case "UnitSystem":
                    case "OriginXUnit":
                    case "OriginYUnit":
                    case "OriginZUnit":
                        // Strings compare ordinally and ignore case, so "mm" matches "MM"; two
                        // nulls also compare as equal.
                        string stringValue = (string)GetPropertyValue(propertyName);
                        difference = string.Compare(stringValue, (string)expectedValue, StringComparison.OrdinalIgnoreCase);
                        break;
                    case "StartImportAtLine":
                    case "AxdtFaceDataSection":
                    case "AxdtFileSize":
                        // Both the stored value and the expected value must be boxed ints. Any
                        // other boxed type throws InvalidCastException, and a null throws
                        // NullReferenceException.
                        int intValue = (int)GetPropertyValue(propertyName);
                        if (intValue != (int)expectedValue)
                            difference = 1;
                        break;
                    case "OriginX":
                    case "OriginY":
                    case "OriginZ":
                    case "ThetaXY":
                    case "ThetaYZ":
                    case "ThetaZX":
                        // Doubles use exact equality, so a stored 0.1 + 0.2 checked against an
                        // expected 0.3 counts as a mismatch.
                        double doubleValue = (double)GetPropertyValue(propertyName);
                        if (doubleValue != (double)expectedValue)
                            difference = 1;
                        break;
                    case "Dimensions":
                        DimensionsType dimensionsType = (DimensionsType)GetPropertyValue(propertyName);
                        if (dimensionsType != (DimensionsType)expectedValue)
                            difference = 1;
                        break;
                    case "FormatType":
                        FormatType formatType = (FormatType)GetPropertyValue(propertyName);
                        if (formatType != (FormatType)expectedValue)
                            difference = 1;
                        break;
                    case "DelimiterType":
                        DelimiterType delimiterType = (DelimiterType)GetPropertyValue(propertyName);
                        if (delimiterType != (DelimiterType)expectedValue)
                            difference = 1;
                        break;
                    case "CoordinateSystemType":
                        CoordinateSystemType coordinateSystemType = (CoordinateSystemType)GetPropertyValue(propertyName);
                        if (coordinateSystemType != (CoordinateSystemType)expectedValue)
                            difference = 1;
                        break;
                    default:
                        break;
                }
                if (difference != 0)
                {
                    result = 1;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads one named value from the file data. For a DataReference it goes through the
        /// current query context; for a dictionary it uses a key lookup, which throws
        /// KeyNotFoundException when the name is missing. Any other object, including null, returns
        /// null.
        /// </summary>
        public object GetPropertyValue(string propertyName)
        {
            object value = null;
            if (FileDataProperty is DataReference)
            {
                value = DataModelHelper.GetProperty<object>(CurrentContext.AsQueryContext, (DataReference)FileDataProperty, propertyName);
            }
            else if (FileDataProperty is Dictionary<string, object>)
            {
                value = ((Dictionary<string, object>)FileDataProperty)[propertyName];
            }
            return value;
        }
    }

    #endregion
}
