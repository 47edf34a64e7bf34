// Stand-in for the maker's framework: a tracer per component that writes each message through
// System.Diagnostics.Trace with its component name and level.
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using NorveVia.UI.Framework.Log.InterpolatedStringHandlers;

namespace NorveVia.UI.Framework.Log
{
    public class ComponentTracer
    {
        private readonly string _component;

        private ComponentTracer(string component)
        {
            _component = component;
        }

        public static ComponentTracer Get(string component) => new(component);

        /// <summary>A tracer whose messages also name the owner's type.</summary>
        public static ComponentTracer Get(string component, object owner) => new($"{component}/{owner.GetType().Name}");

        public void TraceInformation(string message) => Write("Information", message);

        public void TraceInformation(ref TraceMessageHandler message) => TraceInformation(message.ToStringAndClear());

        public void TraceWarning(string message) => Write("Warning", message);

        public void TraceWarning(ref TraceMessageHandler message) => TraceWarning(message.ToStringAndClear());

        public void TraceError(string message) => Write("Error", message);

        public void TraceError(ref TraceMessageHandler message) => TraceError(message.ToStringAndClear());

        public void TraceMethodStart(ref TraceMessageHandler message, [CallerMemberName] string method = null)
            => Write("Start", $"{method}: {message.ToStringAndClear()}");

        public void TraceMethodFinish(ref TraceMessageHandler message, [CallerMemberName] string method = null)
            => Write("Finish", $"{method}: {message.ToStringAndClear()}");

        private void Write(string level, string message)
        {
            Trace.WriteLine($"{DateTime.Now:O} [{level}] {_component}: {message}");
        }
    }
}
