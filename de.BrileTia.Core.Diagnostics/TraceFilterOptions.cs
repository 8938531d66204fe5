using System;

namespace de.BrileTia.Core.Diagnostics
{
    /// <summary>
    /// The message types of TraceHelper, one bit each, so that Filter can mask any of them.
    /// </summary>
    [Flags]
    public enum TraceFilterOptions
    {
        Normal = 1,
        Information = 2,
        Warning = 4,
        Error = 8,
        All = Normal | Information | Warning | Error
    }
}
