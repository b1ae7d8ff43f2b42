using System;
using System.Collections.Generic;
using System.Linq;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.Domain;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.Core.FileManagement;
using Melmedex.ExternalLoad.Common;
using Melmedex.ExternalModel.Core.DataModel;
using Melmedex.ProjectSchematic.Commands;
using Melmedex.ProjectSchematic.Data;
using Melmedex.ProjectSchematic.Queries;

namespace Melmedex.ExternalModel.Core.Commands
{
    /// <summary>
    /// Adds a file to an External Model setup: its file data, its properties (application source from
    /// the extension) and a new identifier; the file is appended to the setup's file list.
    /// </summary>
    public static class AddDataFile
    {
        public static DataReference InvokeAndWait(ICommandContext context, DataContainerReference setup, string path)
        {
            Project project = context.Project;
            DataReference modelRef = ExternalModelHelper.GetExternalModelData(context, setup);
            ExternalModelData model = project.Bind<ExternalModelData>(modelRef);

            // The transformation starts in the project's units.
            string length = Melmedex.ExternalLoad.Core.Addin.GetUnitForUnitSystem("Length", null);
            string angle = Melmedex.ExternalLoad.Core.Addin.GetUnitForUnitSystem("Angle", null);
            DataReference propertyRef = project.Create(setup, new ExternalModelFileDataProperty
            {
                FileIdentifier = ExternalModelHelper.NewFileIdentifier(context, model),
                ApplicationSource = FEParserHelper.GetApplicationSource(path),
                OriginXUnit = length,
                OriginYUnit = length,
                OriginZUnit = length,
                ThetaXYUnit = angle,
                ThetaYZUnit = angle,
                ThetaZXUnit = angle
            });
            DataReference fileDataRef = project.Create(setup, new ExternalModelFileData
            {
                File = RegisterFileCommand.InvokeAndWait(context, setup, path),
                FileDataProperty = propertyRef
            });

            model.FilesData.Add(fileDataRef);
            project.NotifyModified(modelRef, "FilesData");
            SetState.InvokeAndWait(setup);
            return fileDataRef;
        }
    }

    /// <summary>
    /// Replaces the file of an External Model file data.
    /// </summary>
    public static class ModifyFileData
    {
        public static void InvokeAndWait(ICommandContext context, DataReference fileData, string path)
        {
            context.Project.Bind<ExternalModelFileData>(fileData).File = RegisterFileCommand.InvokeAndWait(context, fileData.Container, path);
            context.Project.NotifyModified(fileData, "File");
            SetState.InvokeAndWait(fileData.Container);
        }
    }

    /// <summary>
    /// Adds a file on disk as a new supporting file of an External Model file.
    /// </summary>
    public static class InsertSupportFile
    {
        public static DataReference InvokeAndWait(ICommandContext context, DataContainerReference setup, DataReference fileData, string path)
        {
            return InsertRepositorySupportFile.InvokeAndWait(context, setup, fileData, RegisterFileCommand.InvokeAndWait(context, setup, path));
        }
    }

    /// <summary>
    /// Adds a registered file entity as a new supporting file of an External Model file.
    /// </summary>
    public static class InsertRepositorySupportFile
    {
        public static DataReference InvokeAndWait(ICommandContext context, DataContainerReference setup, DataReference fileData, DataReference repoFile)
        {
            Project project = context.Project;
            DataReference propertyRef = CommonHelper.GetFileDataProperty(fileData);
            ExternalModelFileDataProperty property = project.Bind<ExternalModelFileDataProperty>(propertyRef);
            ExternalModelData model = project.Bind<ExternalModelData>(ExternalModelHelper.GetExternalModelData(context, setup));

            DataReference supportRef = project.Create(setup, new ExternalModelSupportFileData
            {
                File = repoFile,
                FileIdentifier = ExternalModelHelper.NewFileIdentifier(context, model)
            }, property.SupportingFiles.Add);
            project.NotifyModified(propertyRef, "SupportingFiles");
            SetState.InvokeAndWait(setup);
            return supportRef;
        }
    }

    /// <summary>
    /// Replaces, with a file on disk, the supporting file recorded under an identifier.
    /// </summary>
    public static class ModifySupportFile
    {
        public static void InvokeAndWait(ICommandContext context, DataContainerReference setup, DataReference fileData, string path, string fileIdentifier)
        {
            ModifyRepositorySupportFile.InvokeAndWait(context, setup, fileData, RegisterFileCommand.InvokeAndWait(context, setup, path), fileIdentifier);
        }
    }

    /// <summary>
    /// Replaces, with a registered file entity, the supporting file recorded under an identifier.
    /// </summary>
    public static class ModifyRepositorySupportFile
    {
        public static void InvokeAndWait(ICommandContext context, DataContainerReference setup, DataReference fileData, DataReference repoFile, string fileIdentifier)
        {
            Project project = context.Project;
            DataReference propertyRef = CommonHelper.GetFileDataProperty(fileData);
            ExternalModelFileDataProperty property = project.Bind<ExternalModelFileDataProperty>(propertyRef);
            DataReference supportRef = property.SupportingFiles
                .FirstOrDefault(s => project.Bind<ExternalModelSupportFileData>(s)?.FileIdentifier == fileIdentifier)
                ?? throw new ArgumentException($"No supporting file {fileIdentifier}");
            project.Bind<ExternalModelSupportFileData>(supportRef).File = repoFile;
            project.NotifyModified(supportRef, "File");
            project.NotifyModified(propertyRef, "SupportingFiles");
            SetState.InvokeAndWait(setup);
        }
    }

    /// <summary>
    /// Sets the application source (a FEParserHelper.ParserNodes key) of an External Model file; Mesh200
    /// processing is only kept for MAPDL sources.
    /// </summary>
    public static class SetApplicationSourceCommand
    {
        public static void InvokeAndWait(ICommandContext context, DataReference fileDataProperty, string applicationSource)
        {
            if (applicationSource == null || !FEParserHelper.ParserNodes.ContainsKey(applicationSource))
            {
                throw new ArgumentException($"Unknown application source {applicationSource}");
            }
            ExternalModelFileDataProperty property = context.Project.Bind<ExternalModelFileDataProperty>(fileDataProperty);
            property.ApplicationSource = applicationSource;
            if (applicationSource != FEParserHelper.Mapdl)
            {
                property.ProcessMesh200FromCdb = false;
            }
            context.Project.NotifyModified(fileDataProperty, "ApplicationSource", "ProcessMesh200FromCdb");
        }
    }

    /// <summary>
    /// Sets the unit system (internal name; null or empty leaves it undefined) of an External Model file.
    /// </summary>
    public static class SetUnitSystem
    {
        public static void InvokeAndWait(ICommandContext context, DataReference fileDataProperty, string unitSystem, bool notify)
        {
            context.Project.Bind<ExternalModelFileDataProperty>(fileDataProperty).UnitSystem = unitSystem ?? string.Empty;
            if (notify)
            {
                context.Project.NotifyModified(fileDataProperty, "UnitSystem");
            }
        }
    }

    /// <summary>Checks an External Model setup's files and sets its component's state.</summary>
    public static class SetState
    {
        public static void InvokeAndWait(DataContainerReference setup) =>
            CommonHelper.SetComponentState(setup, ExternalModelHelper.GetExternalModelData(CurrentContext.AsQueryContext, setup));
    }
}
