using System;
using System.Reflection;

namespace Melmedex.ExternalLoad.Tests
{
    /// <summary>How many handlers an event of the host holds (read from the event's backing field).</summary>
    internal static class EventHandlers
    {
        public static int Count(object source, string eventName) =>
            (source.GetType().GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(source) as Delegate)
                ?.GetInvocationList().Length ?? 0;

        /// <summary>How many observers the UI event manager holds (read from its list).</summary>
        public static int Observers(Melmedex.UI.EventManager manager) =>
            ((System.Collections.ICollection)typeof(Melmedex.UI.EventManager).GetField("observers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager)).Count;
    }
}
