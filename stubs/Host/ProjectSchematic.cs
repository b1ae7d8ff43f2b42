// Stand-in for the host framework's project schematic (not this product's code): systems and their
// components are entities of the schematic's static container; each system takes the next column.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melmedex.Core.Commands;
using Melmedex.Core.Commands.Standard;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.Core.DataSpecs;
using Melmedex.ProjectSchematic.Commands;
using Melmedex.ProjectSchematic.Data;
using Melmedex.ProjectSchematic.Queries;
using Melmedex.ProjectSchematic.View;
using Melmedex.UI;
using Melmedex.UI.Coordinates;
using Melmedex.UI.Workspaces;

namespace Melmedex.Core.DataModel.ProjectSystem
{
    public static class ProjectSchematicHelper
    {
        /// <summary>The entities of a type in a container; empty for no container.</summary>
        public static List<DataReference> GetDataReferencesByType(IQueryContext context, DataContainerReference container, string type) =>
            container == null ? new List<DataReference>() : context.Project.GetDataReferencesByType(container, type).ToList();
    }

    public sealed partial class DataContainerReference
    {
        /// <summary>Whether the current project still holds this container.</summary>
        public bool IsAlive => CurrentContext.AsQueryContext.Project.GetContainers().Contains(this);
    }
}

namespace Melmedex.ProjectSchematic.Data
{
    /// <summary>Whether a component owns its data container or shares another system's.</summary>
    public enum ComponentShare
    {
        NotShared,
        Shared
    }

    /// <summary>The state a component shows in the schematic.</summary>
    public enum ComponentState
    {
        UpToDate,
        Unfulfilled,
        AttentionRequired
    }

    /// <summary>A system of the schematic: its name, directory name and components.</summary>
    [TypeSpec("System")]
    public class SystemEntity : DataObject
    {
        public override string TypeName => TypeSpecAttribute.GetTypeString(GetType());
        public string DisplayText { get; set; }
        public string UniqueSystemDirectoryName { get; set; }
        public List<DataReference> Components { get; set; } = new List<DataReference>();
    }

    /// <summary>A component of a system: the data container it edits, at a schematic cell.</summary>
    [TypeSpec("Component")]
    public class ComponentEntity : DataObject
    {
        public override string TypeName => TypeSpecAttribute.GetTypeString(GetType());
        public DataContainerReference DataContainer { get; set; }
        public ComponentShare DataSharing { get; set; }
        public ComponentState State { get; set; }
        public Coordinate Coordinate { get; set; }
    }
}

namespace Melmedex.ProjectSchematic.Commands
{
    public static class CreateSchematicCommand
    {
        /// <summary>The key of the schematic's static container.</summary>
        public static readonly string StaticID = "Melmedex.ProjectSchematic:Schematic";
    }

    /// <summary>Sets the state of every component that edits a container.</summary>
    public static class SetComponentStateCommand
    {
        public static void InvokeAndWait(IQueryContext context, DataContainerReference container, ComponentState state)
        {
            foreach (DataReference component in GetComponentsForContainerQuery.InvokeAndWait(context, container, includeAllComponents: true))
            {
                SetEntityPropertyCommand.InvokeAndWait(context, component, nameof(ComponentEntity.State), state);
            }
        }
    }
}

namespace Melmedex.ProjectSchematic.Queries
{
    /// <summary>A cell of the schematic: its column and row.</summary>
    public readonly struct Coordinate
    {
        public Coordinate(int column, int row) { Column = column; Row = row; }
        public int Column { get; }
        public int Row { get; }
    }

    /// <summary>Turns schematic coordinates into their column letters (A, B, …, Z, AA, …).</summary>
    public static class IDManager
    {
        public static string GetAlphabeticLabelFromCoordinate(Coordinate coordinate) => GetAlphabeticLabelFromIndex(coordinate.Column);

        public static string GetAlphabeticLabelFromIndex(int index)
        {
            string label = string.Empty;
            for (int i = index; i >= 0; i = i / 26 - 1)
            {
                label = (char)('A' + i % 26) + label;
            }
            return label;
        }
    }

    internal static class Schematic
    {
        internal static DataContainerReference Container(IQueryContext context) =>
            context.Project.GetStaticContainer(CreateSchematicCommand.StaticID);

        internal static IEnumerable<T> All<T>(IQueryContext context) where T : DataObject =>
            context.Project.GetDataReferencesByType(Container(context), TypeSpecAttribute.GetTypeString(typeof(T)))
                .Select(r => context.Project.Bind<T>(r));
    }

    public static class GetComponentsForContainerQuery
    {
        /// <summary>The components editing a container: the owning ones, or also those sharing it.</summary>
        public static ReadOnlyCollection<DataReference> InvokeAndWait(IQueryContext context, DataContainerReference container, bool includeAllComponents) =>
            Schematic.All<ComponentEntity>(context)
                .Where(c => c.DataContainer == container && (includeAllComponents || c.DataSharing != ComponentShare.Shared))
                .Select(c => c.GetDataReference()).ToList().AsReadOnly();
    }

    public static class GetMasterComponentForContainerQuery
    {
        /// <summary>The component owning a container, or null.</summary>
        public static DataReference InvokeAndWait(IQueryContext context, DataContainerReference container) =>
            GetComponentsForContainerQuery.InvokeAndWait(context, container, includeAllComponents: false).FirstOrDefault();
    }

    public static class GetSystemForComponentQuery
    {
        /// <summary>The system a component belongs to, or null.</summary>
        public static DataReference InvokeAndWait(IQueryContext context, DataReference component) =>
            Schematic.All<SystemEntity>(context).FirstOrDefault(s => s.Components.Contains(component))?.GetDataReference();

        public static DataReference InvokeAndWait(DataReference component) => InvokeAndWait(CurrentContext.AsQueryContext, component);
    }

    public static class GetUniqueSystemDirectoryNameForContainerQuery
    {
        /// <summary>The directory name of the system owning a container, or null.</summary>
        public static string InvokeAndWait(IQueryContext context, DataContainerReference container)
        {
            DataReference system = GetSystemForComponentQuery.InvokeAndWait(context, GetMasterComponentForContainerQuery.InvokeAndWait(context, container));
            return system == null ? null : context.Project.Bind<SystemEntity>(system).UniqueSystemDirectoryName;
        }
    }
}

namespace Melmedex.ProjectSchematic
{
    /// <summary>The host's schematic actions, as the user performs them.</summary>
    public static class SchematicHost
    {
        /// <summary>Adds a system editing a new container of the type; returns its column letter.</summary>
        public static string AddSystem(string containerType, string displayName)
        {
            IQueryContext context = CurrentContext.AsCommandContext;
            Project project = context.Project;
            DataContainerReference schematic = Schematic.Container(context);
            List<SystemEntity> systems = Schematic.All<SystemEntity>(context).ToList();
            int column = Schematic.All<ComponentEntity>(context).Select(c => c.Coordinate.Column + 1).DefaultIfEmpty(0).Max();
            DataContainerReference container = project.CreateContainer(containerType);
            DataReference component = project.Create(schematic, new ComponentEntity { DataContainer = container, State = ComponentState.Unfulfilled, Coordinate = new Coordinate(column, 1) });
            string directory = systems.Count == 0 ? "SYS" : $"SYS-{systems.Count}";
            project.Create(schematic, new SystemEntity { DisplayText = displayName, UniqueSystemDirectoryName = directory, Components = new List<DataReference> { component } });
            NotifyCoordinateMapChanged();
            return IDManager.GetAlphabeticLabelFromIndex(column);
        }

        /// <summary>The container edited at a column letter, or null.</summary>
        public static DataContainerReference FindContainer(string cell) =>
            Schematic.All<ComponentEntity>(CurrentContext.AsQueryContext)
                .FirstOrDefault(c => IDManager.GetAlphabeticLabelFromCoordinate(c.Coordinate) == cell)?.DataContainer;

        /// <summary>Renames the system at a column letter.</summary>
        public static void RenameSystem(string cell, string displayName)
        {
            IQueryContext context = CurrentContext.AsCommandContext;
            DataReference system = GetSystemForComponentQuery.InvokeAndWait(context, GetMasterComponentForContainerQuery.InvokeAndWait(context, FindContainer(cell)))
                ?? throw new ArgumentException($"No system at {cell}");
            SetEntityPropertyCommand.InvokeAndWait(context, system, nameof(SystemEntity.DisplayText), displayName);
        }

        /// <summary>Every system with its column letter, container type and state, in column order.</summary>
        public static List<(string Cell, string DisplayText, string ContainerType, ComponentState State)> ListSystems()
        {
            IQueryContext context = CurrentContext.AsQueryContext;
            return Schematic.All<SystemEntity>(context)
                .Select(s => (s, c: context.Project.Bind<ComponentEntity>(s.Components[0])))
                .OrderBy(p => p.c.Coordinate.Column)
                .Select(p => (IDManager.GetAlphabeticLabelFromCoordinate(p.c.Coordinate), p.s.DisplayText, p.c.DataContainer.Type, p.c.State))
                .ToList();
        }

        /// <summary>Raises "View Coordinate Map Changed" for the schematic view of every workspace.</summary>
        public static void NotifyCoordinateMapChanged()
        {
            foreach (Workspace workspace in UIManager.Instance.AllWorkspaces)
            {
                if (workspace.GetView(ProjectSchematicView.ViewName) is ProjectSchematicView view)
                {
                    view.UpdateCoordinateMap();
                    UIManager.Instance.EventManager.Publish(new ViewCoordinateMapChangedEvent(view));
                }
            }
        }
    }
}

namespace Melmedex.ProjectSchematic.View
{
    /// <summary>The schematic: each system's component in its column; selecting a cell selects its container.</summary>
    public class ProjectSchematicView : Melmedex.UI.Views.View
    {
        public const string ViewName = "ProjectSchematic";

        public ProjectSchematicView(string viewName) : base(viewName) { UpdateCoordinateMap(); }

        /// <summary>Maps each container and each system to the coordinates of its components.</summary>
        public void UpdateCoordinateMap()
        {
            IQueryContext context = CurrentContext.AsQueryContext;
            CoordinateMap.Clear();
            foreach (ComponentEntity component in Schematic.All<ComponentEntity>(context))
            {
                DataReference system = GetSystemForComponentQuery.InvokeAndWait(context, component.GetDataReference());
                foreach (object key in new object[] { component.DataContainer, system }.Where(k => k != null))
                {
                    if (!CoordinateMap.TryGetValue(key, out List<Coordinate> coordinates))
                    {
                        CoordinateMap[key] = coordinates = new List<Coordinate>();
                    }
                    coordinates.Add(component.Coordinate);
                }
            }
        }

        /// <summary>Selects the container shown at a column letter (nothing when no system is there).</summary>
        public void SelectCell(string cell)
        {
            DataContainerReference container = SchematicHost.FindContainer(cell);
            SetSelection(container == null ? new object[0] : new object[] { container });
        }
    }
}
