using System.Linq;
using Melmedex.Core.Addins;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.Units.DataModel;
using Melmedex.Units.Queries;
using Melmedex.ExternalLoad.Core.DataModel;
using Melmedex.ExternalModel.Core.DataModel;

namespace Melmedex.ExternalLoad.Core
{
    /// <summary>
    /// The core addin: it defines the External Data and External Model setup containers and gives each
    /// new one its data with an empty file list.
    /// </summary>
    public class Addin : AddinBase
    {
        public const string ExternalLoadSetup = "Melmedex.ExternalLoad.Core.Addin:ExternalLoadSetup";
        public const string ExternalModelSetup = "Melmedex.ExternalLoad.Core.Addin:ExternalModelSetup";

        private Project project;

        public override void Load(AddinLoadContext context)
        {
            project = CurrentContext.AsQueryContext.Project;
            project.ContainerCreated += OnContainerCreated;
        }

        public override void Unload(AddinUnloadContext context)
        {
            if (project != null)
            {
                project.ContainerCreated -= OnContainerCreated;
                project = null;
            }
        }

        /// <summary>The unit a unit system (the project's when null) uses for a quantity.</summary>
        public static string GetUnitForUnitSystem(string quantityType, string unitSystemName)
        {
            if (unitSystemName == null)
            {
                IQueryContext context = CurrentContext.AsQueryContext;
                unitSystemName = context.Project.Bind<UnitSystemEntity>(GetProjectUnitSystemQuery.InvokeAndWait(context))?.UnitSystemName;
            }
            return Melmedex.Core.Units.UnitsManager.GetQuantityUnitForUnitSystem(unitSystemName, quantityType);
        }

        /// <summary>The first entity of the type in the container, or null.</summary>
        public static DataReference GetExternalLoadDataReferenceFromContainerByType(string type, IQueryContext context, DataContainerReference container) =>
            container == null ? null : context.Project.GetDataReferencesByType(container, type).FirstOrDefault();

        private void OnContainerCreated(DataContainerReference container)
        {
            if (container.Type == ExternalLoadSetup)
            {
                project.Create(container, new ExternalLoadData());
            }
            else if (container.Type == ExternalModelSetup)
            {
                project.Create(container, new ExternalModelData());
            }
        }
    }
}
