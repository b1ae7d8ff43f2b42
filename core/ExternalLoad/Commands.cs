using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.ExternalLoad.Core.DataModel;
using Melmedex.ExternalLoad.ProjectSchematic;

namespace Melmedex.ExternalLoad.Core.Commands
{
    /// <summary>
    /// Adds a file to an External Data setup: its properties (a new identifier, the format its
    /// extension names, the project's length and angle units), its columns read from the file, and its
    /// file data, appended to the setup's file list.
    /// </summary>
    public static class AddDataFile
    {
        public static DataReference InvokeAndWait(ICommandContext context, DataContainerReference setup, string path)
        {
            Project project = context.Project;
            DataReference dataRef = Addin.GetExternalLoadDataReferenceFromContainerByType(nameof(ExternalLoadData), context, setup);
            ExternalLoadData data = project.Bind<ExternalLoadData>(dataRef);
            string lengthUnit = Addin.GetUnitForUnitSystem("Length", null);
            string angleUnit = Addin.GetUnitForUnitSystem("Angle", null);

            DataReference propertyRef = project.Create(setup, new ExternalLoadFileDataProperty
            {
                FileIdentifier = ColumnReader.NewIdentifier("File", UsedFileIdentifiers(project, data)),
                FormatType = ColumnReader.FormatFromExtension(path),
                LengthUnit = lengthUnit,
                OriginXUnit = lengthUnit,
                OriginYUnit = lengthUnit,
                OriginZUnit = lengthUnit,
                ThetaXYUnit = angleUnit,
                ThetaYZUnit = angleUnit,
                ThetaZXUnit = angleUnit
            });
            ColumnReader.ReadColumns(context, propertyRef, path);
            DataReference fileDataRef = project.Create(setup, new ExternalLoadFileData
            {
                File = ColumnReader.RegisterFile(context, setup, path),
                FileDataProperty = propertyRef,
                FileTimeStamp = ColumnReader.TimeStamp(path)
            });

            data.FilesData.Add(fileDataRef);
            project.NotifyModified(dataRef, nameof(ExternalLoadData.FilesData));
            SetState.InvokeAndWait(setup);
            return fileDataRef;
        }

        /// <summary>
        /// The identifiers of a setup's files and supporting files, including a file still being added
        /// (its properties exist before it is listed).
        /// </summary>
        internal static IEnumerable<string> UsedFileIdentifiers(Project project, ExternalLoadData data)
        {
            DataContainerReference setup = data.GetDataReference().Container;
            foreach (DataReference property in project.GetDataReferencesByType(setup, nameof(ExternalLoadFileDataProperty)))
            {
                yield return project.Bind<ExternalLoadFileDataProperty>(property).FileIdentifier;
            }
            foreach (DataReference supportFile in project.GetDataReferencesByType(setup, nameof(ExternalLoadSupportFileData)))
            {
                yield return project.Bind<ExternalLoadSupportFileData>(supportFile).FileIdentifier;
            }
        }
    }

    /// <summary>
    /// Replaces the file of a file data and reads its columns again; a file whose extension names
    /// another format than the old one's takes that format.
    /// </summary>
    public static class ModifyFileData
    {
        public static void InvokeAndWait(ICommandContext context, DataReference fileData, string path)
        {
            Project project = context.Project;
            ExternalLoadFileData data = project.Bind<ExternalLoadFileData>(fileData);
            ExternalLoadFileDataProperty property = project.Bind<ExternalLoadFileDataProperty>(data.FileDataProperty);
            FormatType format = ColumnReader.FormatFromExtension(path);
            if (format != ColumnReader.FormatFromExtension(ExternalDataHelper.GetFileLocation(data.File) ?? string.Empty))
            {
                property.FormatType = format;
            }
            data.File = ColumnReader.RegisterFile(context, fileData.Container, path);
            data.FileTimeStamp = ColumnReader.TimeStamp(path);
            ColumnReader.ReadColumns(context, data.FileDataProperty, path);
            project.NotifyModified(data.FileDataProperty, nameof(ExternalLoadFileDataProperty.FormatType), nameof(ExternalLoadFileDataProperty.ColumnsData));
            project.NotifyModified(fileData, nameof(ExternalLoadFileData.File));
            SetState.InvokeAndWait(fileData.Container);
        }
    }

    /// <summary>Adds a file on disk as a supporting file of a file data.</summary>
    public static class InsertSupportFile
    {
        public static DataReference InvokeAndWait(ICommandContext context, DataContainerReference setup, DataReference fileData, string path) =>
            InsertRepositorySupportFile.InvokeAndWait(context, setup, fileData, ColumnReader.RegisterFile(context, setup, path));
    }

    /// <summary>Adds a registered file entity as a supporting file of a file data, with a new identifier.</summary>
    public static class InsertRepositorySupportFile
    {
        public static DataReference InvokeAndWait(ICommandContext context, DataContainerReference setup, DataReference fileData, DataReference repoFile)
        {
            Project project = context.Project;
            DataReference propertyRef = project.Bind<ExternalLoadFileData>(fileData).FileDataProperty;
            ExternalLoadData data = project.Bind<ExternalLoadData>(Addin.GetExternalLoadDataReferenceFromContainerByType(nameof(ExternalLoadData), context, setup));
            DataReference supportRef = project.Create(setup, new ExternalLoadSupportFileData
            {
                File = repoFile,
                FileIdentifier = ColumnReader.NewIdentifier("File", AddDataFile.UsedFileIdentifiers(project, data))
            }, project.Bind<ExternalLoadFileDataProperty>(propertyRef).SupportingFiles.Add);
            project.NotifyModified(propertyRef, nameof(ExternalLoadFileDataProperty.SupportingFiles));
            SetState.InvokeAndWait(setup);
            return supportRef;
        }
    }

    /// <summary>Replaces the (first) supporting file of a file data by a file on disk.</summary>
    public static class ModifySupportFile
    {
        public static void InvokeAndWait(ICommandContext context, DataContainerReference setup, DataReference fileData, string path) =>
            ModifyRespositorySupportFile.InvokeAndWait(context, setup, fileData, ColumnReader.RegisterFile(context, setup, path));
    }

    /// <summary>Replaces the (first) supporting file of a file data by a registered file entity.</summary>
    public static class ModifyRespositorySupportFile
    {
        public static void InvokeAndWait(ICommandContext context, DataContainerReference setup, DataReference fileData, DataReference repoFile)
        {
            Project project = context.Project;
            DataReference propertyRef = project.Bind<ExternalLoadFileData>(fileData).FileDataProperty;
            DataReference supportRef = project.Bind<ExternalLoadFileDataProperty>(propertyRef).SupportingFiles[0];
            project.Bind<ExternalLoadSupportFileData>(supportRef).File = repoFile;
            project.NotifyModified(supportRef, nameof(ExternalLoadSupportFileData.File));
            project.NotifyModified(propertyRef, nameof(ExternalLoadFileDataProperty.SupportingFiles));
            SetState.InvokeAndWait(setup);
        }
    }

    /// <summary>Sets or clears a file's Master flag; other files keep theirs.</summary>
    public static class SetAsMaster
    {
        public static void InvokeAndWait(ICommandContext context, DataReference fileData, bool isMaster)
        {
            context.Project.Bind<ExternalLoadFileData>(fileData).Master = isMaster;
            context.Project.NotifyModified(fileData, nameof(ExternalLoadFileData.Master));
        }
    }

    /// <summary>
    /// Sets a column's data type. The unit is kept when it fits the new quantity, else the file's own
    /// unit when that fits, else cleared; a load quantity without identifier gets a new one.
    /// </summary>
    public static class SetColumnDataType
    {
        public static void InvokeAndWait(ICommandContext context, DataReference fileDataProperty, DataReference columnData, string dataType)
        {
            Project project = context.Project;
            ExternalLoadFileDataProperty property = project.Bind<ExternalLoadFileDataProperty>(fileDataProperty);
            ExternalLoadColumnData column = project.Bind<ExternalLoadColumnData>(columnData);
            column.DataType = dataType;
            string quantity = ExternalDataHelper.ColumnQuantity(dataType, property.CoordinateSystemType);
            if (quantity == null || !AXDTFormatHelper.IsUnitValidForQuantityType(quantity, column.Unit))
            {
                column.Unit = quantity != null && AXDTFormatHelper.IsUnitValidForQuantityType(quantity, column.UnknownFileUnit) ? column.UnknownFileUnit : string.Empty;
            }
            if (ExternalDataHelper.LoadDataTypes.Contains(dataType) && string.IsNullOrEmpty(column.Identifier))
            {
                column.Identifier = ColumnReader.NewIdentifier(dataType, ExternalDataHelper.Columns(property).Select(c => c.Identifier));
            }
            project.NotifyModified(columnData, nameof(ExternalLoadColumnData.DataType), nameof(ExternalLoadColumnData.Unit), nameof(ExternalLoadColumnData.Identifier));
        }
    }

    public static class SetDimensionType
    {
        public static void InvokeAndWait(ICommandContext context, DataReference fileDataProperty, DimensionsType dimensions)
        {
            context.Project.Bind<ExternalLoadFileDataProperty>(fileDataProperty).Dimensions = dimensions;
            context.Project.NotifyModified(fileDataProperty, nameof(ExternalLoadFileDataProperty.Dimensions));
        }
    }

    /// <summary>Sets the first line read; a delimited file's columns are read again from it.</summary>
    public static class SetStartImportAtLine
    {
        public static void InvokeAndWait(ICommandContext context, DataReference fileData, DataReference fileDataProperty, int startImportAtLine)
        {
            ExternalLoadFileDataProperty property = context.Project.Bind<ExternalLoadFileDataProperty>(fileDataProperty);
            property.StartImportAtLine = startImportAtLine;
            Settings.ReadColumnsAgain(context, fileData, fileDataProperty, property.FormatType == FormatType.Delimited, nameof(ExternalLoadFileDataProperty.StartImportAtLine));
        }
    }

    /// <summary>Sets a file's format and reads its columns again as that format.</summary>
    public static class SetFormatType
    {
        public static void InvokeAndWait(ICommandContext context, DataReference fileData, DataReference fileDataProperty, FormatType formatType)
        {
            ExternalLoadFileDataProperty property = context.Project.Bind<ExternalLoadFileDataProperty>(fileDataProperty);
            if (property.FormatType == formatType)
            {
                return;
            }
            property.FormatType = formatType;
            Settings.ReadColumnsAgain(context, fileData, fileDataProperty, true, nameof(ExternalLoadFileDataProperty.FormatType));
        }
    }

    /// <summary>
    /// Sets whether the columns hold material field variables or load quantities; columns whose data
    /// type the new choice does not offer become Unknown.
    /// </summary>
    public static class SetMaterialFieldData
    {
        public static void InvokeAndWait(ICommandContext context, DataReference fileDataProperty, bool materialFieldData)
        {
            Project project = context.Project;
            ExternalLoadFileDataProperty property = project.Bind<ExternalLoadFileDataProperty>(fileDataProperty);
            property.MaterialFieldData = materialFieldData;
            IEnumerable<string> offered = ExternalDataHelper.GeometryDataTypes.Append("Unknown")
                .Concat(materialFieldData ? FieldVariableDataHelper.FieldVariableColl.Keys : ExternalDataHelper.LoadDataTypes);
            foreach (DataReference columnData in property.ColumnsData.Where(c => !offered.Contains(project.Bind<ExternalLoadColumnData>(c).DataType)))
            {
                ExternalLoadColumnData column = project.Bind<ExternalLoadColumnData>(columnData);
                column.DataType = "Unknown";
                column.Unit = string.Empty;
                project.NotifyModified(columnData, nameof(ExternalLoadColumnData.DataType), nameof(ExternalLoadColumnData.Unit));
            }
            project.NotifyModified(fileDataProperty, nameof(ExternalLoadFileDataProperty.MaterialFieldData));
        }
    }

    /// <summary>Sets a user-defined format string; a user-defined file's columns become its fields.</summary>
    public static class SetFormatString
    {
        public static void InvokeAndWait(ICommandContext context, DataReference fileDataProperty, string formatString)
        {
            ExternalLoadFileDataProperty property = context.Project.Bind<ExternalLoadFileDataProperty>(fileDataProperty);
            property.FormatString = formatString ?? string.Empty;
            Settings.ReadColumnsAgain(context, null, fileDataProperty, property.FormatType == FormatType.UserDefined, nameof(ExternalLoadFileDataProperty.FormatString));
        }
    }

    /// <summary>Sets the delimiter and its character; a delimited file's columns are read again.</summary>
    public static class SetDelimiterType
    {
        public static void InvokeAndWait(ICommandContext context, DataReference fileData, DataReference fileDataProperty, DelimiterType delimiterType, string delimiterCharacter)
        {
            ExternalLoadFileDataProperty property = context.Project.Bind<ExternalLoadFileDataProperty>(fileDataProperty);
            property.DelimiterType = delimiterType;
            property.DelimiterCharacter = delimiterCharacter ?? string.Empty;
            Settings.ReadColumnsAgain(context, fileData, fileDataProperty, property.FormatType == FormatType.Delimited,
                nameof(ExternalLoadFileDataProperty.DelimiterType), nameof(ExternalLoadFileDataProperty.DelimiterCharacter));
        }
    }

    /// <summary>Sets the user-defined delimiter character; a file split by it has its columns read again.</summary>
    public static class SetDelimiterCharacter
    {
        public static void InvokeAndWait(ICommandContext context, DataReference fileData, DataReference fileDataProperty, string delimiterCharacter)
        {
            ExternalLoadFileDataProperty property = context.Project.Bind<ExternalLoadFileDataProperty>(fileDataProperty);
            property.DelimiterCharacter = delimiterCharacter ?? string.Empty;
            Settings.ReadColumnsAgain(context, fileData, fileDataProperty,
                property.FormatType == FormatType.Delimited && property.DelimiterType == DelimiterType.UserDefined, nameof(ExternalLoadFileDataProperty.DelimiterCharacter));
        }
    }

    /// <summary>Sets the unit of a file's coordinates (no value is converted).</summary>
    public static class SetLengthUnit
    {
        public static void InvokeAndWait(ICommandContext context, DataReference fileDataProperty, string lengthUnit)
        {
            context.Project.Bind<ExternalLoadFileDataProperty>(fileDataProperty).LengthUnit = lengthUnit;
            context.Project.NotifyModified(fileDataProperty, nameof(ExternalLoadFileDataProperty.LengthUnit));
        }
    }

    public static class SetCoordinateSystemType
    {
        public static void InvokeAndWait(ICommandContext context, DataReference fileDataProperty, CoordinateSystemType coordinateSystemType)
        {
            context.Project.Bind<ExternalLoadFileDataProperty>(fileDataProperty).CoordinateSystemType = coordinateSystemType;
            context.Project.NotifyModified(fileDataProperty, nameof(ExternalLoadFileDataProperty.CoordinateSystemType));
        }
    }

    /// <summary>
    /// Reads again every file of an External Data setup that changed on disk since it was last read:
    /// its columns follow the file (see ColumnReader.ReadColumns).
    /// </summary>
    public static class ScanForFileChanges
    {
        public static void InvokeAndWait(ICommandContext context, DataContainerReference setup)
        {
            Project project = context.Project;
            ExternalLoadData data = project.Bind<ExternalLoadData>(Addin.GetExternalLoadDataReferenceFromContainerByType(nameof(ExternalLoadData), context, setup));
            foreach (DataReference fileDataRef in data?.FilesData.ToList() ?? new List<DataReference>())
            {
                ExternalLoadFileData fileData = project.Bind<ExternalLoadFileData>(fileDataRef);
                string path = ExternalDataHelper.GetFileLocation(fileData.File);
                if (!File.Exists(path) || ColumnReader.TimeStamp(path) == fileData.FileTimeStamp)
                {
                    continue;
                }
                fileData.FileTimeStamp = ColumnReader.TimeStamp(path);
                ColumnReader.ReadColumns(context, fileData.FileDataProperty, path);
                project.NotifyModified(fileData.FileDataProperty, nameof(ExternalLoadFileDataProperty.ColumnsData));
                project.NotifyModified(fileDataRef, nameof(ExternalLoadFileData.File));
            }
            SetState.InvokeAndWait(setup);
        }
    }

    /// <summary>The end of the setting commands.</summary>
    internal static class Settings
    {
        /// <summary>
        /// Reads the columns again when the setting changes how the file splits, then announces the
        /// changed settings (and the columns) in one notification.
        /// </summary>
        internal static void ReadColumnsAgain(ICommandContext context, DataReference fileData, DataReference fileDataProperty, bool splitChanged, params string[] settings)
        {
            if (splitChanged)
            {
                DataReference file = context.Project.Bind<ExternalLoadFileData>(fileData)?.File;
                ColumnReader.ReadColumns(context, fileDataProperty, ExternalDataHelper.GetFileLocation(file));
                settings = settings.Append(nameof(ExternalLoadFileDataProperty.ColumnsData)).ToArray();
            }
            context.Project.NotifyModified(fileDataProperty, settings);
        }
    }
}
