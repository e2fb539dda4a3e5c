// Stand-in for the BricsCAD .NET API (Teigha.Runtime): plain in-memory replacement, BricsCAD can't be had here.
using System;

namespace Teigha.Runtime
{
    /// <summary>Marks a method as a command; the host runs it when its name is typed.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed partial class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }

        public string GlobalName { get; }
    }

    /// <summary>Implemented by the plug-in's application class; the host calls Initialize after loading.</summary>
    public partial interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    /// <summary>Progress meter of the status bar: counts only, prints nothing.</summary>
    public partial class ProgressMeter : DisposableWrapper
    {
        private int _limit;
        private int _position;
        private bool _running;

        public ProgressMeter() { }

        public void SetLimit(int max) { _limit = max; }

        public void MeterProgress() { if (_limit <= 0 || _position < _limit) _position++; }

        public void Stop() { _running = false; }
    }
}
