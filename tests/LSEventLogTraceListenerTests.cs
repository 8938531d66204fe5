/*
 * Checks LSEventLogTraceListener, which turns Trace output into event log lines. Output without a
 * trace source goes to the log named at construction. TraceEvent and TraceData go to a log named
 * after the source they pass, and the listener's Filter can drop them first.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using de.BrileTia.Core.Diagnostics;
using Xunit;

namespace de.BrileTia.Tests
{
    public class LSEventLogTraceListenerTests
    {
        [Fact]
        public void WritesTraceOutputIntoOneLogPerSource()
        {
            string application = EventLogHost.NewName();
            string source = EventLogHost.NewName();
            var listener = new LSEventLogTraceListener(application);
            Trace.Listeners.Add(listener);
            try
            {
                Trace.WriteLine("Zeile");
                Trace.WriteLine("");
                Trace.Write((object)"");
                Trace.Write("Teil", " ");
                // Trace.Fail passes both the message and the detail text to the listener.
                Trace.Fail("Abbruch", "Details");
                listener.TraceEvent(null, source, TraceEventType.Warning, 5, "{0} von {1}", 1, 2);
                listener.TraceData(null, source, TraceEventType.Error, -1, "a", null, 3);
                listener.TraceData(null, source, TraceEventType.Information, 0, (object)null);
                listener.TraceEvent(null, source, TraceEventType.Stop, 9);
                // Close does not stop later writes: "Nach Close" still appears in the expected
                // lines below.
                listener.Close();
                listener.WriteLine("Nach Close");
            }
            finally
            {
                // The listener is removed before disposal so later tests' Trace calls don't reach
                // it.
                Trace.Listeners.Remove(listener);
                listener.Dispose();
            }

            // Plain Trace output is written as information (4). An empty message becomes "{No
            // message}". Write with a category keeps only the message "Teil". Fail is written as
            // error (1), with message and detail joined by the two characters backslash-n.
            Assert.Equal(new[] { "4\tZeile", "4\t{No message}", "4\t{No message}", "4\tTeil", "1\tAbbruch\\n\\nDetails", "4\tNach Close" },
                EventLogHost.Events(application).Select(e => e[1] + "\t" + e[4]));
            // The format arguments fill in "1 von 2". An id of -1 is shown as its unsigned value
            // 4294967295. Data items are joined with ", " and null is shown as "{null}".
            // TraceEvent without a message gets "{No message}".
            Assert.Equal(new[] { "2\t5\t1 von 2", "1\t4294967295\ta, {null}, 3", "4\t0\t{null}", "4\t9\t{No message}" },
                EventLogHost.Events(source).Select(e => e[1] + "\t" + e[3] + "\t" + e[4]));
        }

        [Fact]
        public void WritesUnderTheProgramNameWithoutApplicationName()
        {
            string message = EventLogHost.NewName();
            using (var listener = new LSEventLogTraceListener())
            {
                listener.WriteLine(message);
            }
            // Without an application name, the executable's file name without its extension is
            // used as the source.
            string program = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName);
            Assert.Single(EventLogHost.Events(program), e => e[4] == message);
        }

        [Fact]
        public void FilterLeavesOutWhatItRejects()
        {
            string application = EventLogHost.NewName();
            // EventTypeFilter at Error lets only Error and Critical through, so the warning and
            // the TraceData information are dropped.
            using (var listener = new LSEventLogTraceListener(application) { Filter = new EventTypeFilter(SourceLevels.Error) })
            {
                listener.TraceEvent(null, null, TraceEventType.Warning, 0, "Warnung");
                listener.TraceData(null, null, TraceEventType.Information, 0, "Daten");
                listener.TraceEvent(null, null, TraceEventType.Error, 0, "Fehler");
            }
            Assert.Equal("Fehler", Assert.Single(EventLogHost.Events(application))[4]);
        }
    }
}
