// Stand-in for the host framework's events (not this product's code).
using System;
using System.Collections.Generic;
using Melmedex.Core.Events;

namespace Melmedex.Core.Events
{
    public partial interface IEvent
    {
        string Name { get; }
        string Source { get; }
        string Topic { get; }
        object GetData(string key);
    }

    public partial interface IEventObserver
    {
        void Receive(IEvent eventInformation);
    }

    /// <summary>An event with a name, source, topic and named data.</summary>
    public partial class StandardDataEvent : IEvent
    {
        private readonly Dictionary<string, object> data = new Dictionary<string, object>();

        public StandardDataEvent(string name, string source, string key = null, object value = null, string topic = null)
        {
            Name = name;
            Source = source;
            Topic = topic;
            if (key != null)
                data[key] = value;
        }

        public string Name { get; }
        public string Source { get; }
        public string Topic { get; }
        public object GetData(string key) => data.TryGetValue(key, out object value) ? value : null;
        public void SetData(string key, object value) { data[key] = value; }
    }

    public partial class ProjectEventSource
    {
        public event EventHandler<Melmedex.Core.Persistence.PersistenceActionsEventArgs> PersistenceStateChanged;
    }
}

namespace Melmedex.Addins.Infrastructure.Events
{
    public partial class FrameworkEventArgs : EventArgs
    {
        public FrameworkEventArgs(IEvent eventInformation) { EventInformation = eventInformation; }
        public IEvent EventInformation { get; }
    }

    /// <summary>The host's data events; Raise calls the handlers of one of them.</summary>
    public partial class FrameworkEvents
    {
        public const string EntitiesCreatedName = "EntitiesCreated";
        public const string EntityModifiedName = "EntityModified";
        public const string EntitiesDeletedName = "EntitiesDeleted";
        public const string DesignPointAboutToChangeName = "DesignPointAboutToChange";
        public const string DesignPointChangedName = "DesignPointChanged";

        public static FrameworkEvents Instance { get; private set; } = new FrameworkEvents();

        /// <summary>Drops every handler (a new host session).</summary>
        public static void Reset() { Instance = new FrameworkEvents(); }

        public event EventHandler<FrameworkEventArgs> EntitiesCreated;
        public event EventHandler<FrameworkEventArgs> EntityModified;
        public event EventHandler<FrameworkEventArgs> EntitiesDeleted;
        public event EventHandler<FrameworkEventArgs> DesignPointAboutToChange;
        public event EventHandler<FrameworkEventArgs> DesignPointChanged;

        public void Raise(string name, IEvent eventInformation)
        {
            EventHandler<FrameworkEventArgs> handler = name switch
            {
                EntitiesCreatedName => EntitiesCreated,
                EntityModifiedName => EntityModified,
                EntitiesDeletedName => EntitiesDeleted,
                DesignPointAboutToChangeName => DesignPointAboutToChange,
                DesignPointChangedName => DesignPointChanged,
                _ => throw new ArgumentException(name)
            };
            handler?.Invoke(this, new FrameworkEventArgs(eventInformation));
        }
    }
}

namespace Melmedex.Core.Persistence
{
    public enum PersistenceActions { Save, Open, New, Close }

    public partial class PersistenceActionsEventArgs : EventArgs
    {
        public PersistenceActionsEventArgs(PersistenceActions action) { Action = action; }
        public PersistenceActions Action { get; }
    }
}
