// Stand-in for the host framework's project data model (not this product's code): a plain in-memory
// project of containers and entities that announces every change through FrameworkEvents.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melmedex.Addins.Infrastructure.Events;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.Core.Events;

namespace Melmedex.Core.DataModel
{
    /// <summary>Names one entity inside a container.</summary>
    public sealed partial class DataIdentifier : IEquatable<DataIdentifier>
    {
        public DataIdentifier(string name) { Name = name; }
        public string Name { get; }
        public bool Equals(DataIdentifier other) => other != null && other.Name == Name;
        public override bool Equals(object obj) => Equals(obj as DataIdentifier);
        public override int GetHashCode() => Name == null ? 0 : Name.GetHashCode();
        public override string ToString() => Name;
    }

    /// <summary>Reference to one entity: container, type name and identifier; equal by value.</summary>
    public sealed partial class DataReference : IEquatable<DataReference>
    {
        public DataReference(DataContainerReference container, string type, string name)
        {
            Container = container;
            Type = type;
            DataIdentifier = new DataIdentifier(name);
        }

        public DataContainerReference Container { get; }
        public string Type { get; }
        public DataIdentifier DataIdentifier { get; }

        public bool Equals(DataReference other) =>
            other is not null && Equals(Container, other.Container) && Type == other.Type && DataIdentifier.Equals(other.DataIdentifier);
        public override bool Equals(object obj) => Equals(obj as DataReference);
        public override int GetHashCode() => HashCode.Combine(Container, Type, DataIdentifier);
        public static bool operator ==(DataReference a, DataReference b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(DataReference a, DataReference b) => !(a == b);
        public override string ToString() => $"{Container}/{Type}:{DataIdentifier}";
    }

    public sealed partial class DataReferenceSet : IEnumerable<DataReference>
    {
        private readonly List<DataReference> references;
        public DataReferenceSet(IEnumerable<DataReference> references) { this.references = references.ToList(); }
        public int Count => references.Count;
        public IEnumerator<DataReference> GetEnumerator() => references.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial interface IReadDataModel
    {
        string GetContainerType(DataContainerReference container);
    }
}

namespace Melmedex.Core.DataModel.ProjectSystem
{
    /// <summary>Reference to one data container of the project; equal by name.</summary>
    public sealed partial class DataContainerReference : IEquatable<DataContainerReference>
    {
        public DataContainerReference(string name, string type) { Name = name; Type = type; }
        public string Name { get; }
        public string Type { get; }
        public bool Equals(DataContainerReference other) => other is not null && other.Name == Name;
        public override bool Equals(object obj) => Equals(obj as DataContainerReference);
        public override int GetHashCode() => Name.GetHashCode();
        public static bool operator ==(DataContainerReference a, DataContainerReference b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(DataContainerReference a, DataContainerReference b) => !(a == b);
        public override string ToString() => Name;
    }

    /// <summary>
    /// The project: containers holding entities (DataObject subclasses). Creating, modifying and
    /// deleting entities raises FrameworkEvents' EntitiesCreated / EntityModified / EntitiesDeleted.
    /// </summary>
    public partial class Project : IReadDataModel
    {
        private readonly List<DataContainerReference> containers = new List<DataContainerReference>();
        private readonly Dictionary<DataContainerReference, DataObjectContainer> stores = new Dictionary<DataContainerReference, DataObjectContainer>();
        private readonly Dictionary<object, DataContainerReference> staticContainers = new Dictionary<object, DataContainerReference>();
        private int nextContainer;

        public ProjectEventSource EventSource { get; } = new ProjectEventSource();

        /// <summary>Raised after a container is created, before anything else sees it.</summary>
        public event Action<DataContainerReference> ContainerCreated;

        public DataContainerReference CreateContainer(string type)
        {
            DataContainerReference container = new DataContainerReference($"{type.Split(':').Last()}{++nextContainer}", type);
            containers.Add(container);
            stores[container] = new DataObjectContainer();
            ContainerCreated?.Invoke(container);
            return container;
        }

        /// <summary>A container that exists once per project, created on first use.</summary>
        public DataContainerReference GetStaticContainer(object staticId)
        {
            if (!staticContainers.TryGetValue(staticId, out DataContainerReference container))
            {
                container = CreateContainer(staticId.ToString());
                staticContainers[staticId] = container;
            }
            return container;
        }

        public IEnumerable<DataContainerReference> GetContainers() => containers.ToList();
        public IEnumerable<DataContainerReference> GetContainersByType(string type) => containers.Where(c => c.Type == type).ToList();
        public string GetContainerType(DataContainerReference container) => container?.Type;

        /// <summary>The object store of a container (one per container; the key names the addin's data).</summary>
        public object GetContainerObject(DataContainerReference container, string key) =>
            container != null && stores.TryGetValue(container, out DataObjectContainer store) ? store : null;

        public IEnumerable<DataReference> GetDataReferencesByType(DataContainerReference container, string type)
        {
            DataObjectContainer store = (DataObjectContainer)GetContainerObject(container, null);
            return store == null ? Enumerable.Empty<DataReference>() : store.GetDataObjectsByType(type).Select(o => o.GetDataReference()).ToList();
        }

        public T Bind<T>(DataReference reference) where T : class => Find(reference) as T;

        public DataObject Find(DataReference reference)
        {
            if (reference == null || reference.Container == null || !stores.TryGetValue(reference.Container, out DataObjectContainer store))
                return null;
            return store.Find(reference);
        }

        /// <summary>
        /// Adds an entity to a container under a new identifier and raises EntitiesCreated, after
        /// the command has linked it where it belongs (linked, when given).
        /// </summary>
        public DataReference Create(DataContainerReference container, DataObject entity, Action<DataReference> linked = null)
        {
            DataObjectContainer store = stores[container];
            DataReference reference = new DataReference(container, entity.TypeName, $"{entity.TypeName}:{store.NextId()}");
            entity.Attach(this, reference);
            store.Add(entity);
            linked?.Invoke(reference);
            FrameworkEvents.Instance.Raise(FrameworkEvents.EntitiesCreatedName,
                new StandardDataEvent("EntitiesCreated", "Project", "Entities", new DataReferenceSet(new[] { reference })));
            return reference;
        }

        /// <summary>Raises EntityModified for properties that were written on an entity.</summary>
        public void NotifyModified(DataReference reference, params string[] properties)
        {
            StandardDataEvent modified = new StandardDataEvent("EntityModified", "Project", "Entity", reference);
            modified.SetData("Properties", new ReadOnlyCollection<string>(properties.ToList()));
            FrameworkEvents.Instance.Raise(FrameworkEvents.EntityModifiedName, modified);
        }

        /// <summary>Removes entities and raises EntitiesDeleted with their references.</summary>
        public void Delete(IEnumerable<DataReference> references)
        {
            List<DataReference> deleted = new List<DataReference>();
            foreach (DataReference reference in references.Where(r => r != null).ToList())
            {
                if (stores.TryGetValue(reference.Container, out DataObjectContainer store) && store.Remove(reference))
                    deleted.Add(reference);
            }
            if (deleted.Count > 0)
                FrameworkEvents.Instance.Raise(FrameworkEvents.EntitiesDeletedName,
                    new StandardDataEvent("EntitiesDeleted", "Project", "Entities", new DataReferenceSet(deleted)));
        }
    }
}

namespace Melmedex.Core.DataModel.DataObjects
{
    /// <summary>Base of every entity; its type name is the class name unless overridden.</summary>
    public abstract partial class DataObject
    {
        private DataReference reference;
        public virtual string TypeName => GetType().Name;
        public Project Project { get; private set; }
        public DataReference GetDataReference() => reference;
        internal void Attach(Project project, DataReference dataReference) { Project = project; reference = dataReference; }
    }

    /// <summary>The entities of one container.</summary>
    public partial class DataObjectContainer
    {
        private readonly List<DataObject> objects = new List<DataObject>();
        private int lastId;
        internal int NextId() => ++lastId;
        internal void Add(DataObject dataObject) => objects.Add(dataObject);
        internal bool Remove(DataReference reference) => objects.RemoveAll(o => o.GetDataReference() == reference) > 0;
        internal DataObject Find(DataReference reference) => objects.FirstOrDefault(o => o.GetDataReference() == reference);
        public ReadOnlyCollection<DataObject> GetDataObjectsByType(string type) =>
            objects.Where(o => o.TypeName == type).ToList().AsReadOnly();
    }
}
