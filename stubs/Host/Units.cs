// Stand-in for the host framework's units (not this product's code): a small table of quantities,
// their units with conversion factors (and offsets for temperature), and unit systems naming one
// unit per quantity; the project's unit system is an entity of a static container.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.Core.Events;
using Melmedex.Core.Preference;
using Melmedex.Core.Units;
using Melmedex.Units.DataModel;
using Melmedex.Units.Queries;

namespace Melmedex.Core.Units
{
    /// <summary>Quantities, units, conversions and unit systems.</summary>
    public static class UnitsManager
    {
        private const double Btu = 1055.05585262, Lbf = 4.4482216152605, In = 0.0254, Ft = 0.3048;

        /// <summary>Every unit: its dimension, factor to the base unit, and offset (base = (value + offset) * factor).</summary>
        private static readonly Dictionary<string, (string Dimension, double Factor, double Offset)> units = new Dictionary<string, (string, double, double)>
        {
            ["m"] = ("L", 1, 0), ["cm"] = ("L", 0.01, 0), ["mm"] = ("L", 1e-3, 0), ["um"] = ("L", 1e-6, 0), ["in"] = ("L", In, 0), ["ft"] = ("L", Ft, 0),
            ["radian"] = ("A", 1, 0), ["degree"] = ("A", Math.PI / 180, 0),
            ["K"] = ("T", 1, 0), ["C"] = ("T", 1, 273.15), ["F"] = ("T", 5.0 / 9, 459.67),
            ["Pa"] = ("P", 1, 0), ["kPa"] = ("P", 1e3, 0), ["MPa"] = ("P", 1e6, 0), ["dyne cm^-2"] = ("P", 0.1, 0),
            ["psi"] = ("P", Lbf / (In * In), 0), ["lbf ft^-2"] = ("P", Lbf / (Ft * Ft), 0),
            ["N"] = ("F", 1, 0), ["kN"] = ("F", 1e3, 0), ["dyne"] = ("F", 1e-5, 0), ["lbf"] = ("F", Lbf, 0),
            ["W m^-2 C^-1"] = ("HTC", 1, 0), ["W cm^-2 C^-1"] = ("HTC", 1e4, 0), ["W mm^-2 C^-1"] = ("HTC", 1e6, 0),
            ["BTU s^-1 in^-2 F^-1"] = ("HTC", Btu / (In * In) * 1.8, 0), ["BTU s^-1 ft^-2 F^-1"] = ("HTC", Btu / (Ft * Ft) * 1.8, 0),
            ["W m^-2"] = ("HF", 1, 0), ["W cm^-2"] = ("HF", 1e4, 0), ["W mm^-2"] = ("HF", 1e6, 0),
            ["BTU s^-1 in^-2"] = ("HF", Btu / (In * In), 0), ["BTU s^-1 ft^-2"] = ("HF", Btu / (Ft * Ft), 0),
            ["W m^-3"] = ("HG", 1, 0), ["W cm^-3"] = ("HG", 1e6, 0), ["W mm^-3"] = ("HG", 1e9, 0),
            ["BTU s^-1 in^-3"] = ("HG", Btu / (In * In * In), 0), ["BTU s^-1 ft^-3"] = ("HG", Btu / (Ft * Ft * Ft), 0),
            ["W"] = ("HR", 1, 0), ["mW"] = ("HR", 1e-3, 0), ["BTU s^-1"] = ("HR", Btu, 0),
            ["m m^-1"] = ("S", 1, 0), ["cm cm^-1"] = ("S", 1, 0), ["mm mm^-1"] = ("S", 1, 0), ["in in^-1"] = ("S", 1, 0), ["ft ft^-1"] = ("S", 1, 0),
            ["N m^-3"] = ("BFD", 1, 0), ["dyne cm^-3"] = ("BFD", 10, 0), ["N mm^-3"] = ("BFD", 1e9, 0),
            ["lbf in^-3"] = ("BFD", Lbf / (In * In * In), 0), ["lbf ft^-3"] = ("BFD", Lbf / (Ft * Ft * Ft), 0),
            ["m s^-1"] = ("V", 1, 0), ["cm s^-1"] = ("V", 0.01, 0), ["mm s^-1"] = ("V", 1e-3, 0), ["in s^-1"] = ("V", In, 0), ["ft s^-1"] = ("V", Ft, 0)
        };

        /// <summary>The unit systems: internal name, the name users see, consistent, beta.</summary>
        internal static readonly (string Name, string UserFacingName, bool Consistent, bool Beta)[] Systems =
        {
            ("MetricM", "Metric (m, kg, N, s, V, A)", true, false),
            ("MetricMM", "Metric (mm, t, N, s, mV, mA)", true, false),
            ("USInch", "U.S. Customary (in, lbm, lbf, s, V, A)", true, false),
            ("USFoot", "U.S. Customary (ft, lbm, lbf, s, V, A)", false, false),
            ("MetricCM", "Metric (cm, g, dyne, s, V, A)", true, true)
        };

        /// <summary>Each quantity's unit in every system (in the order of Systems), then its other units.</summary>
        private static readonly Dictionary<string, (string[] InSystems, string[] Others)> quantities = new Dictionary<string, (string[], string[])>
        {
            ["Length"] = (new[] { "m", "mm", "in", "ft", "cm" }, new[] { "um" }),
            ["Displacement"] = (new[] { "m", "mm", "in", "ft", "cm" }, new[] { "um" }),
            ["Thickness"] = (new[] { "m", "mm", "in", "ft", "cm" }, new[] { "um" }),
            ["Angle"] = (new[] { "degree", "degree", "degree", "degree", "degree" }, new[] { "radian" }),
            ["Temperature"] = (new[] { "C", "C", "F", "F", "C" }, new[] { "K" }),
            ["Pressure"] = (new[] { "Pa", "MPa", "psi", "lbf ft^-2", "dyne cm^-2" }, new[] { "kPa" }),
            ["Stress"] = (new[] { "Pa", "MPa", "psi", "lbf ft^-2", "dyne cm^-2" }, new[] { "kPa" }),
            ["Force"] = (new[] { "N", "N", "lbf", "lbf", "dyne" }, new[] { "kN" }),
            ["Heat Transfer Coefficient"] = (new[] { "W m^-2 C^-1", "W mm^-2 C^-1", "BTU s^-1 in^-2 F^-1", "BTU s^-1 ft^-2 F^-1", "W cm^-2 C^-1" }, new string[0]),
            ["Heat Flux"] = (new[] { "W m^-2", "W mm^-2", "BTU s^-1 in^-2", "BTU s^-1 ft^-2", "W cm^-2" }, new string[0]),
            ["Heat Generation"] = (new[] { "W m^-3", "W mm^-3", "BTU s^-1 in^-3", "BTU s^-1 ft^-3", "W cm^-3" }, new string[0]),
            ["Heat Rate"] = (new[] { "W", "mW", "BTU s^-1", "BTU s^-1", "W" }, new string[0]),
            ["Strain"] = (new[] { "m m^-1", "mm mm^-1", "in in^-1", "ft ft^-1", "cm cm^-1" }, new string[0]),
            ["Specific Weight"] = (new[] { "N m^-3", "N mm^-3", "lbf in^-3", "lbf ft^-3", "dyne cm^-3" }, new string[0]),
            ["Velocity"] = (new[] { "m s^-1", "mm s^-1", "in s^-1", "ft s^-1", "cm s^-1" }, new string[0])
        };

        /// <summary>The units of a quantity (none for an unknown quantity).</summary>
        public static ReadOnlyCollection<string> GetQuantityUnits(string quantity) =>
            (quantity != null && quantities.TryGetValue(quantity, out var q) ? q.InSystems.Concat(q.Others).Distinct().ToList() : new List<string>()).AsReadOnly();

        /// <summary>The unit a unit system (internal or user-facing name) uses for a quantity; null when either is unknown.</summary>
        public static string GetQuantityUnitForUnitSystem(string unitSystemName, string quantity)
        {
            int index = Array.FindIndex(Systems, s => s.Name == unitSystemName || s.UserFacingName == unitSystemName);
            return index < 0 || quantity == null || !quantities.TryGetValue(quantity, out var q) ? null : q.InSystems[index];
        }

        /// <summary>Converts a value between two units of the same dimension.</summary>
        public static double ConvertUnit(double value, string fromUnit, string toUnit)
        {
            if (fromUnit == toUnit)
            {
                return value;
            }
            if (fromUnit == null || toUnit == null || !units.TryGetValue(fromUnit, out var from) || !units.TryGetValue(toUnit, out var to))
            {
                throw new ArgumentException($"Unknown unit '{fromUnit}' or '{toUnit}'");
            }
            if (from.Dimension != to.Dimension)
            {
                throw new ArgumentException($"Cannot convert '{fromUnit}' to '{toUnit}'");
            }
            // Rounded to 15 significant digits so that exact conversions (100 C is 212 F) stay exact.
            return double.Parse(((value + from.Offset) * from.Factor / to.Factor - to.Offset).ToString("G15", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        /// <summary>Raises a "Units" event with a topic to the UI's observers.</summary>
        internal static void RaiseUnitsEvent(string topic) =>
            Melmedex.UI.UIManager.Instance.EventManager.Publish(new StandardDataEvent(topic, "Units", topic: topic));
    }

    /// <summary>The unit display settings.</summary>
    public static class OptionsHelper
    {
        /// <summary>Whether values are shown in the project's unit system rather than in their own units.</summary>
        public static bool UseProjectUnit { get; set; }
    }

    public static class UnitSystemNameExtensions
    {
        /// <summary>The name users see for an internal unit system name (the name itself when unknown).</summary>
        public static string MapFromInternalUnitSystemNameToUserFacingName(this string name) =>
            UnitsManager.Systems.Where(s => s.Name == name).Select(s => s.UserFacingName).DefaultIfEmpty(name).First();

        /// <summary>The internal name of a user-facing unit system name (beta ones also with " (BETA)"); null when unknown.</summary>
        public static string MapFromUserFacingNameToInternalUnitSystemName(this string name) =>
            UnitsManager.Systems.FirstOrDefault(s => s.UserFacingName == name || (s.Beta && s.UserFacingName + UnitFunctionHelpers.BetaSuffix == name)).Name;
    }

    public static class UnitFunctionHelpers
    {
        internal const string BetaSuffix = " (BETA)";

        /// <summary>
        /// With the ShowBetaOptions preference, adds the beta unit systems of all (marked " (BETA)" when
        /// markBeta) to filtered; without it, removes them from filtered.
        /// </summary>
        public static List<string> AddOrRemoveUnitSystemsBasedOnBetaFunctionality(List<string> all, List<string> filtered, bool markBeta)
        {
            HashSet<string> beta = new HashSet<string>(UnitsManager.Systems.Where(s => s.Beta).Select(s => s.UserFacingName));
            List<string> result = filtered.Where(n => !beta.Contains(n)).ToList();
            if ((bool)Preferences.Get("ShowBetaOptions"))
            {
                result.AddRange(all.Where(beta.Contains).Select(n => markBeta ? n + BetaSuffix : n));
            }
            return result;
        }
    }
}

namespace Melmedex.Core.Units.Commands
{
    /// <summary>Sets the project's unit system and raises the "Units" event ProjectUnitSystemChanged.</summary>
    public static class SetProjectUnitSystemCommand
    {
        /// <summary>Takes an internal or user-facing unit system name.</summary>
        public static void InvokeAndWait(IQueryContext context, string unitSystemName)
        {
            string name = UnitsManager.Systems.FirstOrDefault(s => s.Name == unitSystemName || s.UserFacingName == unitSystemName).Name
                ?? throw new ArgumentException($"Unknown unit system '{unitSystemName}'");
            DataReference reference = GetProjectUnitSystemQuery.InvokeAndWait(context);
            context.Project.Bind<UnitSystemEntity>(reference).UnitSystemName = name;
            context.Project.NotifyModified(reference, nameof(UnitSystemEntity.UnitSystemName));
            UnitsManager.RaiseUnitsEvent("ProjectUnitSystemChanged");
        }
    }

    /// <summary>Changes the unit display settings and raises the "Units" event UnitsDisplaySettingsChanged.</summary>
    public static class SetUnitDisplaySettingsCommand
    {
        public static void InvokeAndWait(bool useProjectUnit)
        {
            OptionsHelper.UseProjectUnit = useProjectUnit;
            UnitsManager.RaiseUnitsEvent("UnitsDisplaySettingsChanged");
        }
    }
}

namespace Melmedex.Units.DataModel
{
    /// <summary>The project's unit system (internal name).</summary>
    public class UnitSystemEntity : Melmedex.Core.DataModel.DataObjects.DataObject
    {
        public string UnitSystemName { get; set; }
    }
}

namespace Melmedex.Units.Queries
{
    public static class GetProjectUnitSystemQuery
    {
        private const string StaticID = "Melmedex.Units:ProjectUnits";

        /// <summary>The project's unit system entity, created with the first unit system on first use.</summary>
        public static DataReference InvokeAndWait(IQueryContext context)
        {
            DataContainerReference container = context.Project.GetStaticContainer(StaticID);
            return context.Project.GetDataReferencesByType(container, nameof(UnitSystemEntity)).FirstOrDefault()
                ?? context.Project.Create(container, new UnitSystemEntity { UnitSystemName = UnitsManager.Systems[0].Name });
        }
    }

    public static class GetUnitSystemsNamesQuery
    {
        /// <summary>Puts the user-facing names of every unit system into the output.</summary>
        public static void InvokeAndWait(IQueryContext context, Output<ReadOnlyCollection<string>> names)
        {
            names.Set(UnitsManager.Systems.Select(s => s.UserFacingName).ToList().AsReadOnly());
        }
    }
}

namespace Melmedex.Addins.Infrastructure.Units
{
    public static class ConsistentUnits
    {
        /// <summary>The internal names of the consistent unit systems.</summary>
        public static IEnumerable<string> ConsistentUnitSystems => Melmedex.Core.Units.UnitsManager.Systems.Where(s => s.Consistent).Select(s => s.Name);
    }
}
