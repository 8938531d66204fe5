/*
 * Checks that LSEventLog registers its source in the registry, writes events and rejects bad
 * input. Each event ends up as one tab-separated line in the host's file, and EventLogHost.Events
 * splits it into source, type code, category, event id and message. Every test takes a fresh
 * GUID-based name, so registry keys and log lines from earlier runs can't match.
 */
using System;
using System.Diagnostics;
using de.BrileTia.Core.Diagnostics;
using Microsoft.Win32;
using Xunit;

namespace de.BrileTia.Tests
{
    public class LSEventLogTests
    {
        const string EventLogKey = @"SYSTEM\CurrentControlSet\Services\EventLog\";

        [Fact]
        public void RegistersTheSourceAndReportsEventsWithTheirMappedType()
        {
            string source = EventLogHost.NewName();
            using (var log = new LSEventLog(source))
            {
                using (var key = Registry.LocalMachine.OpenSubKey(EventLogKey + @"Application\" + source))
                {
                    // 0x1F is 1|2|4|8|16, the five standard Windows event type flags: error,
                    // warning, information, audit success and audit failure.
                    Assert.Equal(0x1F, key.GetValue("TypesSupported"));
                }
                // Warning becomes type code 2. Critical becomes 1, the error code. Start becomes
                // 4, the information code.
                Assert.True(log.ReportEvent(TraceEventType.Warning, "Achtung ä €"));
                Assert.True(log.ReportEvent(TraceEventType.Critical, 3, 77, "Kritisch", null));
                Assert.True(log.ReportEvent(TraceEventType.Start, "Start"));
            }

            // The file is read only after the using block has disposed the log, once all three
            // events are written.
            var events = EventLogHost.Events(source);
            Assert.Equal(new[] { source, "2", "0", "0", "Achtung ä €" }, events[0]);
            // The two numbers passed with Critical show up as the third and fourth fields, 3 and
            // 77.
            Assert.Equal(new[] { source, "1", "3", "77", "Kritisch" }, events[1]);
            Assert.Equal("4", events[2][1]);
        }

        [Fact]
        public void DedicatedLogRoundsMaxSizeAndPrefixesTheSource()
        {
            string application = EventLogHost.NewName();
            using (var log = new LSEventLog("Quelle", application, false, 1500000))
            {
                // The requested size is rounded down to a whole number of 64 KB blocks: 1500000 /
                // 65536 = 22.9, and 22 * 65536 = 1441792.
                Assert.Equal(1441792u, log.MaxSize);
                Assert.Equal(application + " - Quelle", log.EventLogSourceID);
                using (var key = Registry.LocalMachine.OpenSubKey(EventLogKey + application))
                using (var sourceKey = key.OpenSubKey(application + " - Quelle"))
                {
                    // The registry returns the MaxSize value as a boxed int, so an int literal is
                    // compared here.
                    Assert.Equal(1441792, key.GetValue("MaxSize"));
                    Assert.NotNull(sourceKey);
                }
                log.ReportEvent(TraceEventType.Error, "Fehler");
            }
            Assert.Equal("1", EventLogHost.Events(application + " - Quelle")[0][1]);
        }

        [Fact]
        public void RejectsBlankSourceEmptyMessageAndDisposedLog()
        {
            // A source made only of whitespace counts as missing and throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => new LSEventLog(" "));
            var log = new LSEventLog(EventLogHost.NewName());
            Assert.Throws<ArgumentNullException>(() => log.ReportEvent(TraceEventType.Information, ""));
            log.Dispose();
            // Once the log is disposed, reporting throws instead of writing.
            Assert.Throws<ObjectDisposedException>(() => log.ReportEvent(TraceEventType.Information, "Text"));
        }
    }
}
