// Stand-in for the host framework's file management (not this product's code): files registered in a
// container become file entities whose properties the queries report.
using System.Collections.Generic;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.Domain;
using Melmedex.Core.DataModel.ProjectSystem;

namespace Melmedex.Core.DataModel
{
    /// <summary>The properties every input file entity has.</summary>
    public abstract class InputDataProperties : Melmedex.Core.DataModel.DataObjects.DataObject
    {
        /// <summary>The file's path on disk.</summary>
        public string Location { get; set; }
    }
}

namespace Melmedex.Core.DataModel.Domain
{
    /// <summary>A file known to the project; a repository file also has the text shown for it.</summary>
    public class FileEntity : InputDataProperties
    {
        public string RepositoryDisplayLocation { get; set; }
    }
}

namespace Melmedex.Core.FileManagement
{
    /// <summary>Registers a file path in a container as a new file entity.</summary>
    public static class RegisterFileCommand
    {
        /// <summary>Returns the new file entity; give a display location to register a repository file.</summary>
        public static DataReference InvokeAndWait(IQueryContext context, DataContainerReference container, string path, string repositoryDisplayLocation = null)
        {
            return context.Project.Create(container, new FileEntity { Location = path, RepositoryDisplayLocation = repositoryDisplayLocation });
        }
    }
}

namespace Melmedex.Core.FileManagement.Queries
{
    /// <summary>The names of the values GetFileEntityPropertiesQuery reports.</summary>
    public class GetFileEntityPropertiesResult
    {
        public bool IsRepositoryFile { get; set; }
        public string DisplayLocation { get; set; }
    }

    public static class GetFileEntityPropertiesQuery
    {
        /// <summary>Whether the file is a repository file, and the location to show for it.</summary>
        public static Dictionary<string, object> InvokeAndWait(IQueryContext context, DataReference fileEntity)
        {
            FileEntity file = context.Project.Bind<FileEntity>(fileEntity);
            bool repository = file?.RepositoryDisplayLocation != null;
            return new Dictionary<string, object>
            {
                [nameof(GetFileEntityPropertiesResult.IsRepositoryFile)] = repository,
                [nameof(GetFileEntityPropertiesResult.DisplayLocation)] = repository ? file.RepositoryDisplayLocation : file?.Location
            };
        }
    }
}
