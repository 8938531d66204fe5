/*
 * Routes trace calls to LSEventLog instances, one per trace source, created on first use and
 * cached in a concurrent dictionary keyed by source name. Each trace method first consults the
 * listener's Filter, then resolves the log for its source and writes one event entry per call.
 * Write and WriteLine become Verbose events, which LSEventLog records as information, and Fail
 * becomes Critical, which is recorded as an error. Close disposes the cached logs, and a later
 * trace call creates them again.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;

namespace de.BrileTia.Core.Diagnostics
{
    public sealed class LSEventLogTraceListener: TraceListener
    {
        /// <summary>
        /// The key is the source name, or the default source when the source is blank.
        /// </summary>
        private ConcurrentDictionary<string, LSEventLog> logs = new ConcurrentDictionary<string, LSEventLog>();

        /// <summary>
        /// The source for a blank source name: ApplicationName, or where that is blank too, the name
        /// of the executable without its extension.
        /// </summary>
        private readonly string defaultSource;

        /// <summary>
        /// Only stores settings; no event log is registered until the first trace call needs one.
        /// applicationName is kept as given, possibly null, and is passed to each LSEventLog.
        /// </summary>
        public LSEventLogTraceListener(string applicationName=null, bool registerAsGenericApplication=true, uint maxSize=1024*1024)
        {
            this.ApplicationName = applicationName;
            this.defaultSource = String.IsNullOrWhiteSpace(applicationName) ? System.IO.Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName) : applicationName;
            this.RegisterAsGenericApplication = registerAsGenericApplication;
            this.MaxSize = maxSize;
        }

        public string ApplicationName { get; }

        /// <summary>
        /// Trace may call this listener from several threads at once. The log cache is a
        /// ConcurrentDictionary, and each ReportEvent call pins its own buffers.
        /// </summary>
        public override bool IsThreadSafe
        {
            get
            {
                return true;
            }
        }

        public uint MaxSize { get; }

        public bool RegisterAsGenericApplication { get; }

        public override void Close()
        {
            // Disposes every cached log before emptying the cache, so a trace call afterwards
            // builds a fresh LSEventLog for its source.
            foreach (var kvp in this.logs)
            {
                kvp.Value.Dispose();
            }
            this.logs.Clear();
        }

        public override void Fail(string message)
        {
            this.TraceEvent(null, null, TraceEventType.Critical, 0, message);
        }

        public override void Fail(string message, string detailMessage)
        {
            // The detail follows the message after one blank line.
            this.TraceEvent(null, null, TraceEventType.Critical, 0, message + Environment.NewLine + Environment.NewLine + detailMessage);
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
        {
            if (!this.ShouldTrace(eventCache, source, eventType, id, null, null, null, data))
            {
                return;
            }

            var sb = new System.Text.StringBuilder();
            // The items are passed with the ", " separator and a converter that turns null items
            // into {null}.
            sb.Join(", ", data, o => (o != null) ? o.ToString() : "{null}");

            var log = this.GetEventLogForSource(source);
            var message = sb.ToString();
            // The id is cast to UInt32, so a negative id wraps: -1 becomes 4294967295. Category is
            // always 0 and no raw data is written.
            log.ReportEvent(eventType, 0, (UInt32)id, OrNoMessage(message), null);
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            if (!ShouldTrace(eventCache, source, eventType, id, null, null, data, null))
            {
                return;
            }
            var log = this.GetEventLogForSource(source);

            // A null data object is written as "{null}" instead of failing.
            string message = data != null ? data.ToString() : "{null}";
            log.ReportEvent(eventType, 0, (UInt32)id, OrNoMessage(message), null);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            if (!this.ShouldTrace(eventCache, source, eventType, id, message, null, null, null))
            {
                return;
            }

            var log = this.GetEventLogForSource(source);
            log.ReportEvent(eventType, 0, (UInt32)id, OrNoMessage(message), null);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            if (!this.ShouldTrace(eventCache, source, eventType, id, format, args, null, null))
            {
                return;
            }

            var log = this.GetEventLogForSource(source);

            // string.Format throws if the format is null while args is given.
            string message = args != null ? string.Format(format, args) : format;
            log.ReportEvent(eventType, 0, (UInt32)id, OrNoMessage(message), null);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id)
        {
            if (!this.ShouldTrace(eventCache, source, eventType, id, null, null, null, null))
            {
                return;
            }

            var log = this.GetEventLogForSource(source);
            // There is no text, so a fixed placeholder is written.
            log.ReportEvent(eventType, 0, (UInt32)id, "{No message}", null);
        }

        public override void Write(string message)
        {
            this.TraceEvent(null, null, TraceEventType.Verbose, 0, message);
        }

        /// <summary>
        /// The category is used as the source name, so each category gets its own LSEventLog and
        /// its own registered event source.
        /// </summary>
        public override void Write(object o, string category)
        {
            this.TraceData(null, category, TraceEventType.Verbose, 0, o);
        }

        public override void Write(object o)
        {
            this.TraceData(null, null, TraceEventType.Verbose, 0, o);
        }

        public override void Write(string message, string category)
        {
            this.TraceEvent(null, category, TraceEventType.Verbose, 0, message);
        }

        /// <summary>
        /// Behaves like Write: each call becomes one complete event entry, and no line ending is
        /// added.
        /// </summary>
        public override void WriteLine(string message)
        {
            this.TraceEvent(null, null, TraceEventType.Verbose, 0, message);
        }

        public override void WriteLine(object o, string category)
        {
            this.TraceData(null, category, TraceEventType.Verbose, 0, o);
        }

        public override void WriteLine(object o)
        {
            this.TraceData(null, null, TraceEventType.Verbose, 0, o);
        }

        public override void WriteLine(string message, string category)
        {
            this.TraceEvent(null, category, TraceEventType.Verbose, 0, message);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Close();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// None of this class's overrides call WriteIndent, so indentation never applies here. Any
        /// caller gets NotSupportedException.
        /// </summary>
        protected override void WriteIndent()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A blank source falls back to the default source.
        /// </summary>
        private LSEventLog GetEventLogForSource(string source)
        {
            if (String.IsNullOrWhiteSpace(source))
            {
                source = this.defaultSource;
            }
            // Concurrent first calls for one source can each run the factory, but only one
            // instance is stored and returned to all of them.
            return logs.GetOrAdd(source, (src) => new LSEventLog(src, this.ApplicationName, this.RegisterAsGenericApplication, this.MaxSize));
        }

        /// <summary>
        /// An empty message is written as "{No message}", because LSEventLog.ReportEvent rejects it.
        /// </summary>
        private static string OrNoMessage(string message)
        {
            return String.IsNullOrEmpty(message) ? "{No message}" : message;
        }

        private bool ShouldTrace(TraceEventCache cache, string source, TraceEventType eventType, int id, string formatOrMessage, object[] args, object data1, object[] data)
        {
            // Without a Filter every event is written. Otherwise the arguments go to the filter in
            // the positions TraceFilter.ShouldTrace expects.
            if (this.Filter == null)
            {
                return true;
            }
            return this.Filter.ShouldTrace(cache, source, eventType, id, formatOrMessage, args, data1, data);
        }
    }
}
