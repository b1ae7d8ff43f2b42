// Stand-in for the host framework's core services (not this product's code): locale, addin base,
// preferences, data specs, design points and the host session's reset.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Melmedex.Addins.Infrastructure.Events;
using Melmedex.Core.Commands;
using Melmedex.Core.Events;

namespace Melmedex.Core
{
    /// <summary>The host session's static state outside the project.</summary>
    public static class HostState
    {
        /// <summary>
        /// Starts a host session: resets preferences, unit settings, design points and paths,
        /// and makes every new workspace show the project schematic.
        /// </summary>
        public static void Reset()
        {
            UI.UIManager.BuiltInViews[ProjectSchematic.View.ProjectSchematicView.ViewName] = name => new ProjectSchematic.View.ProjectSchematicView(name);
            Preference.Preferences.Reset();
            Units.OptionsHelper.UseProjectUnit = false;
            Services.DesignPointService.Reset();
            Utilities.PathHelper.AddinsBaseDirectory = AppContext.BaseDirectory;
        }
    }
}

namespace Melmedex.Core.Locale
{
    /// <summary>Message texts; no translation is loaded, so a text is returned as given.</summary>
    public static class Message
    {
        public static string Format(string text) => text;

        public static string Format(string text, params object[] args) => string.Format(CultureInfo.CurrentCulture, text, args);
    }

    public static class TranslationFile
    {
        /// <summary>Loads nothing: the stand-in has no translations, so Message.Format returns texts as given.</summary>
        public static void LoadTranslation(string name) { }
    }

    /// <summary>Marks a method whose messages the translation dictionary skips.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SkipMessagesForUpdateDictionaryAttribute : Attribute { }
}

namespace Melmedex.Core.Addins
{
    public class AddinLoadContext { }

    public class AddinUnloadContext { }

    /// <summary>Base of every addin: the host calls Load when it loads it and Unload when it unloads it.</summary>
    public abstract class AddinBase
    {
        public virtual void Load(AddinLoadContext context) { }

        public virtual void Unload(AddinUnloadContext context) { }
    }
}

namespace Melmedex.Core.Preference
{
    /// <summary>The host's preferences; a value set as text takes the type of the preference's default.</summary>
    public static class Preferences
    {
        private static readonly Dictionary<string, object> defaults = new Dictionary<string, object> { ["ShowBetaOptions"] = false };
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>(defaults);

        public static void Set(string name, string value)
        {
            values[name] = defaults.TryGetValue(name, out object standard)
                ? Convert.ChangeType(value, standard.GetType(), CultureInfo.InvariantCulture)
                : value;
        }

        public static object Get(string name) => values.TryGetValue(name, out object value) ? value : null;

        internal static void Reset()
        {
            values.Clear();
            foreach (KeyValuePair<string, object> pair in defaults)
            {
                values[pair.Key] = pair.Value;
            }
        }
    }
}

namespace Melmedex.Core.Preference.Queries
{
    public static class GetPreferenceValueQuery
    {
        /// <summary>The preference's value, or null when there is none.</summary>
        public static object InvokeAndWait(IQueryContext context, string name) => Preferences.Get(name);
    }
}

namespace Melmedex.Core.DataSpecs
{
    /// <summary>Who may change a value; the several spellings name the same two levels.</summary>
    public enum SpecAccess
    {
        ReadWrite = 0,
        Write = ReadWrite,
        Input = ReadWrite,
        ReadOnly = 1,
        Read = ReadOnly
    }

    /// <summary>Describes an editable value: its access, group and default.</summary>
    public abstract class DataSpec
    {
        public SpecAccess Access { get; set; }
        public string Group { get; set; }
        public string Default { get; set; }
    }

    public class StringSpec : DataSpec { }

    public class BooleanSpec : DataSpec { }

    /// <summary>A choice among options, each with its label.</summary>
    public class OptionSpec : DataSpec
    {
        public bool IsMultiSelect { get; set; }
        public string[] Options { get; set; }
        public string[] OptionLabels { get; set; }
    }

    /// <summary>Names the entity type of a data class.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TypeSpecAttribute : Attribute
    {
        public TypeSpecAttribute(string typeName) { TypeName = typeName; }
        public string TypeName { get; }

        /// <summary>The type's entity type name: its TypeSpec, else its class name.</summary>
        public static string GetTypeString(Type type) =>
            (GetCustomAttribute(type, typeof(TypeSpecAttribute)) as TypeSpecAttribute)?.TypeName ?? type.Name;
    }
}

namespace Melmedex.Core.Commands
{
    /// <summary>A value a command or query hands back to its caller.</summary>
    public class Output<T>
    {
        private T value;
        public void Set(T newValue) { value = newValue; }
        public T Get() => value;
    }
}

namespace Melmedex.Core.Services
{
    /// <summary>
    /// The project's design points: each has a folder under the project directory; changing the base
    /// design point raises DesignPointAboutToChange, then DesignPointChanged.
    /// </summary>
    public static class DesignPointService
    {
        private static readonly List<string> names = new List<string>();

        static DesignPointService() { Reset(); }

        public static string ProjectDirectory { get; set; }

        /// <summary>The design points' folder names, the first being the project's own.</summary>
        public static IReadOnlyList<string> DesignPointNames => names;

        public static string BaseDesignPoint { get; private set; }

        /// <summary>The folder of a design point.</summary>
        public static string GetDesignPointDirectory(string name) => Path.Combine(ProjectDirectory, name);

        /// <summary>
        /// Makes a design point (a new one when not named) the base one; returns its name. The project is
        /// reloaded in between, so each workspace's current tab gets its views' saved state back.
        /// </summary>
        public static string ChangeBaseDesignPoint(string name = null)
        {
            name ??= $"dp{names.Count}";
            FrameworkEvents.Instance.Raise(FrameworkEvents.DesignPointAboutToChangeName, Change(FrameworkEvents.DesignPointAboutToChangeName));
            if (!names.Contains(name))
            {
                names.Add(name);
            }
            BaseDesignPoint = name;
            foreach (Melmedex.UI.Workspaces.Workspace workspace in Melmedex.UI.UIManager.Instance.AllWorkspaces)
            {
                workspace.SaveCurrentTab();
                workspace.RestoreCurrentTab();
            }
            FrameworkEvents.Instance.Raise(FrameworkEvents.DesignPointChangedName, Change(FrameworkEvents.DesignPointChangedName));
            return name;
        }

        private static IEvent Change(string eventName) => new StandardDataEvent(eventName, "Project", "ChangeBaseDesignPoint", true);

        internal static void Reset()
        {
            names.Clear();
            names.Add("dp0");
            BaseDesignPoint = "dp0";
            ProjectDirectory = Path.Combine(Path.GetTempPath(), "MelmedexProject_files");
        }
    }
}

namespace Melmedex.Core.Ipc.Commands
{
    /// <summary>The host's inter-process commands; the addin imports them but calls none.</summary>
    internal static class IpcCommandsNamespace { }
}

namespace Melmedex.Core.DataModel._Attributes
{
    /// <summary>The host's data-model attributes; the addin imports them but uses none.</summary>
    internal static class AttributesNamespace { }
}
