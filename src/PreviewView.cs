using Melmedex.Core.Locale;
using Melmedex.UI.Attributes;
using Melmedex.UI.Views;

namespace Melmedex.ExternalLoad.GUI
{
    /// <summary>
    /// Represents the preview table view of an external load data
    /// </summary>
    [RegisterView(ViewName, ViewCategory.Table)]
    public class PreviewView : TableView
    {
        /// <summary>
        /// Name of the view
        /// </summary>
        public const string ViewName = "PreviewView";

        /// <summary>
        /// Both texts are translated once, when the view is created.
        /// </summary>
        private readonly string defaultTabText = Message.Format("Preview of");
        private readonly string viewMenuText = Message.Format("Preview");

        /// <summary>
        /// Initializes a new instance of the <see cref="PreviewView"/> class.
        /// </summary>
        /// <param name="viewName">The view name</param>
        public PreviewView(string viewName) : base(viewName)
        {
        }

        /// <summary>
        /// Gets the name of the view menu.
        /// </summary>
        public override string ViewMenuText
        {
            get
            {
                return this.viewMenuText;
            }
        }

        /// <summary>
        ///Get the default tab text
        /// </summary>
        protected override string DefaultTabText
        {
            get
            {
                return this.defaultTabText;
            }
        }
    }
}
