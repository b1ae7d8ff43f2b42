using System.Collections.Generic;
using System.Linq;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.Core.FileManagement.Queries;
using Melmedex.ExternalLoad.Common;
using Melmedex.ExternalModel.Core.DataModel;

namespace Melmedex.ExternalModel.Core
{
    /// <summary>
    /// Lookups shared by the External Model commands and GUI.
    /// </summary>
    public static class ExternalModelHelper
    {
        /// <summary>True when the file of an External Model file data comes from the repository.</summary>
        public static bool IsFileDataFromRepository(DataReference fileData)
        {
            IQueryContext context = CurrentContext.AsQueryContext;
            DataReference file = context.Project.Bind<ExternalModelFileData>(fileData)?.File;
            return file != null && (bool)GetFileEntityPropertiesQuery.InvokeAndWait(context, file)[nameof(GetFileEntityPropertiesResult.IsRepositoryFile)];
        }

        internal static DataReference GetExternalModelData(IQueryContext context, DataContainerReference setup) =>
            context.Project.GetDataReferencesByType(setup, nameof(ExternalModelData)).FirstOrDefault();

        /// <summary>
        /// The first "FileN" not used by a file or supporting file of the model.
        /// </summary>
        internal static string NewFileIdentifier(IQueryContext context, ExternalModelData model)
        {
            Project project = context.Project;
            HashSet<string> used = new HashSet<string>();
            foreach (DataReference fileData in model.FilesData)
            {
                ExternalModelFileDataProperty property = project.Bind<ExternalModelFileDataProperty>(CommonHelper.GetFileDataProperty(fileData));
                used.Add(property.FileIdentifier);
                used.UnionWith(property.SupportingFiles.Select(s => project.Bind<ExternalModelSupportFileData>(s)?.FileIdentifier));
            }
            int index = 1;
            while (used.Contains("File" + index))
            {
                index++;
            }
            return "File" + index;
        }
    }
}
