// Stand-in for the host framework's utilities and addin infrastructure namespaces (not this product's code).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmedex.Utilities
{
    public static class ListOperations
    {
        /// <summary>True for no sequence or an empty one.</summary>
        public static bool IsEmpty<T>(IEnumerable<T> items) => items == null || !items.Any();

        public static T First<T>(IEnumerable<T> items) => items.First();
    }

    public static class EnumerableExtensions
    {
        /// <summary>The first item, or default when there is none.</summary>
        public static T TryFirst<T>(this IEnumerable<T> items) => items.FirstOrDefault();
    }

    public static class PathHelper
    {
        /// <summary>The folder the addins are installed in (set by the host).</summary>
        public static string AddinsBaseDirectory { get; set; } = AppContext.BaseDirectory;
    }
}

namespace Melmedex.Utilities.Debug
{
    /// <summary>The host's debugging helpers; the addin imports them but calls none.</summary>
    internal static class DebugNamespace { }
}

namespace Melmedex.Addins.Api
{
    /// <summary>The host's addin API namespace; the addin imports it but calls nothing from it.</summary>
    internal static class ApiNamespace { }
}

namespace Melmedex.Addins.Infrastructure.Templates.ContainerTemplate
{
    /// <summary>The host's container templates; the addin imports them but uses none.</summary>
    internal static class ContainerTemplateNamespace { }
}

namespace Melmedex.Addins.Infrastructure.ExehelpSearch
{
    /// <summary>The host's help search; the addin imports it but calls nothing from it.</summary>
    internal static class ExehelpSearchNamespace { }
}

namespace Melmedex.Addins.Infrastructure.Events
{
    public partial class FrameworkEvents
    {
        /// <summary>Raised when the user opens another project; this stand-in opens none.</summary>
        public event EventHandler<FrameworkEventArgs> ProjectReplaced;
    }
}
