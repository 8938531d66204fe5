using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace de.BrileTia.Tests
{
    /// <summary>
    /// The host's part: the Application event log key that Windows always has, and the file that
    /// the Advapi32 stand-in writes its events to.
    /// </summary>
    static class EventLogHost
    {
        public static readonly string LogFile = Path.GetTempFileName();

        static EventLogHost()
        {
            Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\EventLog\Application").Dispose();
            Environment.SetEnvironmentVariable("EVENTLOG_STUB_FILE", LogFile);
        }

        /// <summary>The lines written for the given source, each split at its tabs.</summary>
        public static string[][] Events(string source)
        {
            return File.ReadAllLines(LogFile).Select(l => l.Split('\t')).Where(f => f[0] == source).ToArray();
        }

        public static string NewName()
        {
            return "Test" + Guid.NewGuid().ToString("N");
        }
    }
}
