using System.Collections.Generic;
using System.Linq;

using Melmedex.Addins.Infrastructure.StaticHelpers;

using Melmedex.Core.DataModel;
using Melmedex.Core.Commands;
using Melmedex.Core.Commands.Standard;

using Melmedex.ExternalLoad.Core.DataModel;


namespace Melmedex.ExternalLoad.GUI.Helpers
{
    /// <summary>
    /// Helper class to deal with properties and entities
    /// </summary>
    internal static class PropertyHelper
    {
        /// <summary>
        /// Gets the value of a property taken from all entities.
        /// If the property by all entity references is different, the default value is returned and true as the valuesAreDifferent.
        /// </summary>
        /// <typeparam name="T">Returns data type of the property</typeparam>
        /// <param name="references">Entity references</param>
        /// <param name="property">Property</param>
        /// <param name="valuesAreDifferent">Set to true when the value differs for the references, otherwise to false</param>
        internal static T GetPropertyValue<T>(this IEnumerable<DataReference> references, string property, ref bool valuesAreDifferent)
        {
            // The flag is reset first, so a value left from an earlier call is never reused.
            valuesAreDifferent = false;

            T retValue = default(T);

            int count = references.Count();
            // An empty sequence returns default(T) and reports no difference.
            if (count == 0)
            {
                return retValue;
            }

            HashSet<T> allValues = new HashSet<T>();

            foreach (DataReference entityReference in references)
            {
                T value = DataModelHelper.GetProperty<T>(CurrentContext.AsQueryContext, entityReference, property);

                allValues.Add(value);

                // Reading stops at the second distinct value, because any more values would not
                // change the result.
                if (allValues.Count > 1)
                {
                    break;
                }
            }

            // Values that differ give default(T), and valuesAreDifferent is true.
            if (allValues.Count == 1)
            {
                retValue = allValues.First();
            }
            else
            {
                valuesAreDifferent = true;
            }

            return retValue;
        }

        /// <summary>
        /// Gets format types taken from external Load DataReferences.
        /// If the format type by all entity references are different, a list of different format types and true as the valuesAreDifferent are returned.
        /// </summary>
        /// <param name="references">External Load Data Reference</param>
        /// <param name="valuesAreDifferent">Set to true when the format type differs for the references, otherwise to false</param>
        /// <returns>List of FormatType </returns>
        internal static List<FormatType> GetFormatTypes(this IEnumerable<DataReference> references, ref bool valuesAreDifferent)
        {
            valuesAreDifferent = false;
            List<FormatType> formatTypeList = new List<FormatType>();
            int count = references.Count();
            if (count == 0)
            {
                return formatTypeList;
            }

            HashSet<FormatType> allFormatTypes = new HashSet<FormatType>();

            foreach (DataReference entityReference in references)
            {
                FormatType type = DataModelHelper.GetProperty<FormatType>(CurrentContext.AsQueryContext, entityReference, "FormatType");
                allFormatTypes.Add(type);

                // Reading stops once four distinct format types have been found, so later entities
                // are not read.
                if (allFormatTypes.Count == 4)
                {
                    break;
                }
            }

            // More than one distinct format type sets the flag, and the list still holds every
            // type found.
            if (allFormatTypes.Count > 1)
            {
                valuesAreDifferent = true;
            }

            foreach (FormatType formatType in allFormatTypes)
            {
                formatTypeList.Add(formatType);
            }

            return formatTypeList;
        }

        /// <summary>
        /// Sets the value of a property of many entities.
        /// </summary>
        /// <typeparam name="T">Data type of the property</typeparam>
        /// <param name="references">Entity references</param>
        /// <param name="property">Property</param>
        /// <param name="value">Value</param>
        internal static void SetPropertyValue<T>(this IEnumerable<DataReference> references, string property, T value)
        {
            // Each entity is set by its own command, which waits until it finishes before the next
            // one starts.
            IProtectedContext context = CurrentContext.AsCommandContext;
            foreach (DataReference entityReference in references)
            {
                SetEntityPropertyCommand.InvokeAndWait(context, entityReference, property, value);
            }
        }
    }
}
