using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melmedex.Addins.Infrastructure.StaticHelpers;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.Core.Services;
using Melmedex.ProjectSchematic.Commands;
using Melmedex.ProjectSchematic.Data;
using Melmedex.ProjectSchematic.Queries;

namespace Melmedex.ExternalLoad.Common
{
    /// <summary>
    /// Lookups shared by the External Data and External Model parts; they read the entities by property
    /// name, so they serve the file data of both.
    /// </summary>
    public static class CommonHelper
    {
        /// <summary>
        /// False for a path inside the folder of a design point other than the base one: such files
        /// belong to another design point and cannot be imported.
        /// </summary>
        public static bool IsPathValidDesignPointLocation(string path)
        {
            string fullPath = Path.GetFullPath(path);
            return !DesignPointService.DesignPointNames
                .Where(name => name != DesignPointService.BaseDesignPoint)
                .Select(name => Path.GetFullPath(DesignPointService.GetDesignPointDirectory(name)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar)
                .Any(folder => fullPath.StartsWith(folder, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>True when the file data's properties list at least one supporting file.</summary>
        public static bool HasSupportFile(DataReference fileData)
        {
            List<DataReference> supportingFiles = GetSupportingFiles(GetFileDataProperty(fileData));
            return supportingFiles != null && supportingFiles.Count > 0;
        }

        /// <summary>The properties entity of a file data.</summary>
        public static DataReference GetFileDataProperty(DataReference fileData) =>
            DataModelHelper.GetProperty<DataReference>(CurrentContext.AsQueryContext, fileData, "FileDataProperty");

        /// <summary>The supporting files of a file's properties; null when there is no such entity.</summary>
        public static List<DataReference> GetSupportingFiles(DataReference fileDataProperty) =>
            DataModelHelper.GetProperty<List<DataReference>>(CurrentContext.AsQueryContext, fileDataProperty, "SupportingFiles");

        /// <summary>
        /// Sets the state of a setup's component from its files (setupData lists them in FilesData):
        /// Unfulfilled without files, AttentionRequired when a file or supporting file is missing on
        /// disk, else UpToDate.
        /// </summary>
        public static void SetComponentState(DataContainerReference setup, DataReference setupData)
        {
            ICommandContext context = CurrentContext.AsCommandContext;
            DataReference component = GetMasterComponentForContainerQuery.InvokeAndWait(context, setup);
            List<DataReference> filesData = DataModelHelper.GetProperty<List<DataReference>>(context, setupData, "FilesData");
            if (component == null || filesData == null)
            {
                return;
            }

            ComponentState state = filesData.Count == 0 ? ComponentState.Unfulfilled : ComponentState.UpToDate;
            foreach (DataReference fileData in filesData)
            {
                IEnumerable<DataReference> files = (GetSupportingFiles(GetFileDataProperty(fileData)) ?? new List<DataReference>())
                    .Select(supportFile => DataModelHelper.GetProperty<DataReference>(context, supportFile, "File"))
                    .Prepend(DataModelHelper.GetProperty<DataReference>(context, fileData, "File"));
                if (files.Any(file => !File.Exists(DataModelHelper.GetProperty<string>(context, file, "Location"))))
                {
                    state = ComponentState.AttentionRequired;
                }
            }

            // Only a change is written, since the outline calls this on every redraw of a missing file.
            if (DataModelHelper.GetProperty<ComponentState>(context, component, "State") != state)
            {
                SetComponentStateCommand.InvokeAndWait(context, setup, state);
            }
        }
    }
}
