using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.ExternalLoad.Core;
using Melmedex.ExternalLoad.Core.DataModel;
using Melmedex.ProjectSchematic.Commands;
using Melmedex.ProjectSchematic.Data;
using Melmedex.ProjectSchematic.Queries;

namespace Melmedex.ExternalLoad.ProjectSchematic
{
    /// <summary>
    /// Checks an External Data setup's files and sets its component's state: Unfulfilled without files,
    /// AttentionRequired when a file or supporting file is missing on disk, else UpToDate.
    /// </summary>
    public static class SetState
    {
        public static void InvokeAndWait(DataContainerReference setup)
        {
            ICommandContext context = CurrentContext.AsCommandContext;
            Project project = context.Project;
            DataReference component = GetMasterComponentForContainerQuery.InvokeAndWait(context, setup);
            ExternalLoadData data = project.Bind<ExternalLoadData>(Addin.GetExternalLoadDataReferenceFromContainerByType(nameof(ExternalLoadData), context, setup));
            if (component == null || data == null)
            {
                return;
            }

            ComponentState state = data.FilesData.Count == 0 ? ComponentState.Unfulfilled : ComponentState.UpToDate;
            foreach (ExternalLoadFileData fileData in data.FilesData.Select(f => project.Bind<ExternalLoadFileData>(f)))
            {
                IEnumerable<DataReference> files = project.Bind<ExternalLoadFileDataProperty>(fileData.FileDataProperty).SupportingFiles
                    .Select(s => project.Bind<ExternalLoadSupportFileData>(s).File)
                    .Prepend(fileData.File);
                if (files.Any(f => !File.Exists(ExternalDataHelper.GetFileLocation(f))))
                {
                    state = ComponentState.AttentionRequired;
                }
            }

            // Only a change is written, since the outline calls this on every redraw of a missing file.
            if (project.Bind<ComponentEntity>(component).State != state)
            {
                SetComponentStateCommand.InvokeAndWait(context, setup, state);
            }
        }
    }
}
