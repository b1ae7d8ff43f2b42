using Melmedex.ExternalLoad.Core;
using Melmedex.UI.Toolkit;

namespace Melmedex.ExternalLoad.GUI.Common
{
    #region External Model tab helper

    /// <summary>
    /// External model Pane helper class for taskbar and tab switching
    /// </summary>
    public class ExternalModelTabHelper : TabHelper
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ExternalModelTabHelper()
        {
            defaultTabName = "External Model";
            image = "setup";
            containerType = "Melmedex.ExternalLoad.Core.Addin:ExternalModelSetup";
        }
    }
    #endregion
}
