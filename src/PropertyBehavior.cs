/*
 * Describes how one file-property row behaves when FileFormatType filters rows. It records whether
 * the row shows for a non-master file when a master exists, a list of name and expected-value
 * dependencies, an order value and an optional display delegate. All state is fixed at
 * construction and exposed only through read-only properties.
 */
using System;
using System.Collections.Generic;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.Commands.Standard;
using Melmedex.ExternalLoad.Core.DataModel;
using Melmedex.Addins.Infrastructure.StaticHelpers;
using Melmedex.Utilities;

namespace Melmedex.ExternalLoad.GUI
{
    public class PropertyBehavior
    {
        private readonly bool showWhenMasterPresent;
        /// <summary>
        /// Stays null unless a dependency is given; a null list means the row has no value
        /// conditions at all.
        /// </summary>
        private readonly List<KeyValuePair<string, object>> dependsOnProperty;
        /// <summary>
        /// Stays -1 for every constructor that does not take an order.
        /// </summary>
        private readonly int order = -1;
        private readonly DelegateAllowDisplay allowDisplay;

        public PropertyBehavior()
        {
        }

        public PropertyBehavior(bool showWhenMasterPresent)
        {
            this.showWhenMasterPresent = showWhenMasterPresent;
        }

        public PropertyBehavior(int order)
        {
            this.order = order;
        }

        public PropertyBehavior(bool showWhenMasterPresent, int order)
        {
            this.order = order;
            this.showWhenMasterPresent = showWhenMasterPresent;
        }

        /// <summary>
        /// A null or empty name leaves the dependency list null; the display-delegate constructor
        /// relies on this when it is called with no dependency.
        /// </summary>
        public PropertyBehavior(bool showWhenMasterPresent, int order, string dependsOnPropertyName, object dependsOnPropertyValue)
        {
            this.showWhenMasterPresent = showWhenMasterPresent;
            this.order = order;
            if (!String.IsNullOrEmpty(dependsOnPropertyName))
            {
                dependsOnProperty = new List<KeyValuePair<string, object>>();
                dependsOnProperty.Add(new KeyValuePair<string, object>(dependsOnPropertyName, dependsOnPropertyValue));
            }
        }

        /// <summary>
        /// Always creates the list, so a call with no pairs gives an empty list, which
        /// CompareProperties treats as all matching.
        /// </summary>
        public PropertyBehavior(bool showWhenMasterPresent, int order, params KeyValuePair<string, object>[] properties)
        {
            this.showWhenMasterPresent = showWhenMasterPresent;
            this.order = order;
            dependsOnProperty = new List<KeyValuePair<string, object>>();
            foreach (var item in properties)
            {
                dependsOnProperty.Add(item);
            }
        }

        /// <summary>
        /// Chains to the name-and-value constructor, so a null name here also leaves the dependency
        /// list null.
        /// </summary>
        public PropertyBehavior(bool showWhenMasterPresent, int order, string dependsOnPropertyName, object dependsOnPropertyValue, DelegateAllowDisplay allowDisplay)
            : this(showWhenMasterPresent, order, dependsOnPropertyName, dependsOnPropertyValue)
        {
            this.allowDisplay = allowDisplay;
        }

        public bool ShowWhenMasterPresent
        {
            get { return showWhenMasterPresent; }
        }

        public List<KeyValuePair<string, object>> DependsOnProperty
        {
            get { return dependsOnProperty; }
        }

        public int Order
        {
            get { return order; }
        }

        public DelegateAllowDisplay AllowDisplay { get { return allowDisplay; } }
    }
}
