/*
 * Looks up an External Load setup's ExternalLoadData reference through the core addin and hands
 * both to the shared component-state helper.
 */
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.ExternalLoad.Common;
using Melmedex.ExternalLoad.Core;
using Melmedex.ExternalLoad.Core.DataModel;

namespace Melmedex.ExternalLoad.ProjectSchematic
{
    /// <summary>Checks an External Data setup's files and sets its component's state.</summary>
    public static class SetState
    {
        /// <summary>
        /// Reads through the ambient query context, so callers pass only the setup.
        /// </summary>
        public static void InvokeAndWait(DataContainerReference setup) =>
            CommonHelper.SetComponentState(setup, Addin.GetExternalLoadDataReferenceFromContainerByType(nameof(ExternalLoadData), CurrentContext.AsQueryContext, setup));
    }
}
