// Stand-in for the host framework's command contexts and data-model helpers (not this product's code).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.ProjectSystem;

namespace Melmedex.Core.Commands
{
    public partial interface IQueryContext
    {
        Project Project { get; }
        IDisposable ContainerReadLock(DataContainerReference container);
    }

    public partial interface IExecutionContext : IQueryContext { }

    public partial interface IProtectedContext : IExecutionContext { }

    public partial interface ICommandContext : IProtectedContext { }

    /// <summary>One context over the current project, for queries and commands alike.</summary>
    public partial class ProjectContext : ICommandContext
    {
        public ProjectContext(Project project) { Project = project; }
        public Project Project { get; }
        public IDisposable ContainerReadLock(DataContainerReference container) => new NoLock();
        private sealed class NoLock : IDisposable { public void Dispose() { } }
    }

    /// <summary>The context of the running project; the host sets a new project with Reset.</summary>
    public static partial class CurrentContext
    {
        private static ProjectContext context = new ProjectContext(new Project());
        public static IQueryContext AsQueryContext => context;
        public static ICommandContext AsCommandContext => context;
        public static void Reset(Project project) { context = new ProjectContext(project); }
    }
}

namespace Melmedex.Core.Commands.Standard
{
    using Melmedex.Core.Commands;

    /// <summary>Writes one property of an entity, converting a string to the property's type.</summary>
    public static partial class SetEntityPropertyCommand
    {
        public static void InvokeAndWait(IQueryContext context, DataReference entity, string propertyName, object value)
        {
            object target = context.Project.Find(entity);
            if (target == null)
                throw new ArgumentException($"No entity {entity}");
            PropertyInfo property = target.GetType().GetProperty(propertyName)
                ?? throw new ArgumentException($"{entity.Type} has no property {propertyName}");
            property.SetValue(target, Melmedex.Addins.Infrastructure.StaticHelpers.DataModelHelper.ConvertTo(value, property.PropertyType));
            context.Project.NotifyModified(entity, propertyName);
        }
    }
}

namespace Melmedex.Addins.Infrastructure.StaticHelpers
{
    using Melmedex.Core.Commands;

    /// <summary>Reads entity properties by name from the bound object.</summary>
    public static partial class DataModelHelper
    {
        public static T GetProperty<T>(IQueryContext context, DataReference entity, string propertyName)
        {
            object target = context.Project.Find(entity);
            if (target == null)
                return default(T);
            PropertyInfo property = target.GetType().GetProperty(propertyName);
            if (property == null)
                return default(T);
            return (T)ConvertTo(property.GetValue(target), typeof(T));
        }

        public static T Bind<T>(IQueryContext context, DataReference entity) where T : class =>
            context.Project.Bind<T>(entity) ?? throw new ArgumentException($"No {typeof(T).Name} for {entity}");

        public static T TryBind<T>(IQueryContext context, DataReference entity) where T : class => context.Project.Bind<T>(entity);

        /// <summary>Converts a value to a type: strings are parsed (enums by name, numbers invariant).</summary>
        public static object ConvertTo(object value, Type type)
        {
            if (value == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum)
                return value is string text ? Enum.Parse(target, text, true) : Enum.ToObject(target, value);
            if (value is string s)
                return TypeDescriptor.GetConverter(target).ConvertFromString(null, CultureInfo.InvariantCulture, s);
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
