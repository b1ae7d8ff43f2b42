namespace Melmedex.ExternalLoad.Core.Queries
{
    /// <summary>The addin's queries namespace; the GUI imports it but calls nothing from it.</summary>
    internal static class QueriesNamespace { }
}

namespace Melmedex.ExternalLoad.Core.Persistence
{
    /// <summary>The addin's persistence namespace; the GUI imports it but uses nothing from it.</summary>
    internal static class PersistenceNamespace { }
}

namespace Melmedex.ExternalLoad.Core.DataSpecs
{
    /// <summary>The addin's data specs namespace; the GUI imports it but uses nothing from it.</summary>
    internal static class DataSpecsNamespace { }
}
