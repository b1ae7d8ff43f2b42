using Melmedex.ExternalLoad.Core;
using Melmedex.UI.Toolkit;

namespace Melmedex.ExternalLoad.GUI.Common
{
    #region External Data tab helper

    /// <summary>
    /// External data Pane helper class for taskbar and tab switching
    /// </summary>
    public class ExternalDataTabHelper : TabHelper
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ExternalDataTabHelper()
        {
            defaultTabName = "External Data";
            image = "external_load";
            containerType = "Melmedex.ExternalLoad.Core.Addin:ExternalLoadSetup";
        }
    }
    #endregion
}
