/*
 * Writes messages to the Windows event log through the Win32 event-source API. The constructor
 * first writes the log and source keys under the EventLog services key in HKLM, then opens a
 * source handle. ReportEvent uses that handle for every entry, and Dispose or the finalizer
 * releases it. A source goes either into the shared Application log under its plain name, or into
 * a custom log named after the application with a combined source name. Trace event types are
 * folded into the Win32 information, warning and error entry types.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32;

namespace de.BrileTia.Core.Diagnostics
{
    public sealed class LSEventLog: IDisposable
    {
        private bool disposedValue;
        private enum ReportEventType: short
        {
            EVENTLOG_SUCCESS = 0, EVENTLOG_AUDIT_FAILURE = 0x0010, EVENTLOG_AUDIT_SUCCESS = 0x0008, EVENTLOG_ERROR_TYPE = 0x0001,
            EVENTLOG_INFORMATION_TYPE = 0x0004, EVENTLOG_WARNING_TYPE = 0x0002
        }

        [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr RegisterEventSource(string uncServerName, string sourceName);

        [DllImport("Advapi32.dll", SetLastError = true)]
        private static extern bool DeregisterEventSource(IntPtr hEventLog);

        [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool ReportEvent(IntPtr hEventLog, ReportEventType type, UInt16 category, UInt32 eventID, byte[] userSID,
                        Int16 numStrings, Int32 dataLen, IntPtr strings, byte[] rawData);

        /// <summary>
        /// Throws for a null or whitespace source name. applicationName is only read when
        /// registerAsGenericApplication is false. Because registration happens here, the process
        /// needs write access to the HKLM event log key.
        /// </summary>
        public LSEventLog(string sourceName, string applicationName=null, bool registerAsGenericApplication=true, UInt32 maxSize=1024*1024)
        {
            if (String.IsNullOrWhiteSpace(sourceName))
            {
                throw new ArgumentNullException(nameof(sourceName));
            }

            this.SourceName = sourceName;
            this.RegisterAsGenericApplication = registerAsGenericApplication;

            if (!this.RegisterAsGenericApplication)
            {
                if (String.IsNullOrWhiteSpace(applicationName))
                {
                    // A blank application name falls back to the executable's file name without
                    // extension, so a process started from Tool.exe gives "Tool".
                    this.ApplicationName = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName);
                }
                else
                {
                    this.ApplicationName = applicationName;
                }
                // Example: application "Tool" and source "Net" give the source ID "Tool - Net",
                // registered under a log key named "Tool".
                this.EventLogSourceID = this.ApplicationName + " - " + this.SourceName;
            }
            else
            {
                this.EventLogSourceID = this.SourceName;
            }

            // Rounds down to a multiple of 64 KiB. 1,000,000 / 65536 = 15, so 983,040 is stored.
            // The default 1,048,576 is exactly 16 blocks and stays. Any value below 65,536 becomes
            // 0. The value is only written for a custom log.
            this.MaxSize = (maxSize / 65536) * 65536;

            // The registry entries are written before the handle is opened, so the handle refers
            // to the source as just configured. If RegisterEventSource fails, it returns a null
            // handle, and ReportEvent then throws ObjectDisposedException.
            RegisterLogAndSource();
            this.Handle = RegisterEventSource(null, EventLogSourceID);
        }

        /// <summary>
        /// Always registers as a generic application, so the name becomes the source in the
        /// Application log and the second argument is not used.
        /// </summary>
        public LSEventLog(string name): this(name, name, true, 1024*1024)
        {
        }

        public string ApplicationName { get; }
        public string EventLogSourceID { get; }

        public IntPtr Handle { get; private set; }

        public UInt32 MaxSize { get; }

        public bool RegisterAsGenericApplication { get; }

        public string SourceName { get; }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        public bool ReportEvent(TraceEventType type, String message)
        {
            return ReportEvent(type, 0, 0, message, null);
        }

        /// <summary>
        /// Returns the native result, which is false when the call fails. It throws for a null or
        /// empty message and after the handle is released. Category and event ID are passed
        /// unchanged, and no user SID is attached.
        /// </summary>
        public bool ReportEvent(TraceEventType type, UInt16 category, UInt32 eventID, String message, byte[] rawData)
        {
            if (String.IsNullOrEmpty(message))
            {
                throw new ArgumentNullException("message");
            }

            if (Handle == IntPtr.Zero)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // The native call takes an array of string pointers. The message is pinned so its
            // address stays fixed, and a pinned one-element array holds that address; numStrings 1
            // matches it. Both handles are freed in finally blocks, inner first.
            GCHandle msg = GCHandle.Alloc(message, GCHandleType.Pinned);
            try
            {
                GCHandle gc_aptr = GCHandle.Alloc(new IntPtr[] { msg.AddrOfPinnedObject() }, GCHandleType.Pinned);
                try
                {
                    Int32 dataLen;
                    if (rawData != null)
                    {
                        dataLen = rawData.Length;
                    }
                    else
                    {
                        dataLen = 0;
                    }

                    ReportEventType reType;

                    switch (type)
                    {
                        // Unknown values, Verbose and the activity types are logged as
                        // information; Critical below shares the error type with Error.
                        default:
                        case TraceEventType.Verbose:
                        case TraceEventType.Start:
                        case TraceEventType.Suspend:
                        case TraceEventType.Resume:
                        case TraceEventType.Transfer:
                        case TraceEventType.Stop:
                        case TraceEventType.Information:
                            reType = ReportEventType.EVENTLOG_INFORMATION_TYPE;
                            break;

                        case TraceEventType.Warning:
                            reType = ReportEventType.EVENTLOG_WARNING_TYPE;
                            break;

                        case TraceEventType.Error:
                        case TraceEventType.Critical:
                            reType = ReportEventType.EVENTLOG_ERROR_TYPE;
                            break;
                    }

                    return ReportEvent(this.Handle, reType, category, eventID, null, 1, dataLen, gc_aptr.AddrOfPinnedObject(), rawData);
                }
                finally
                {
                    gc_aptr.Free();
                }
            }
            finally
            {
                msg.Free();
            }
        }

        ~LSEventLog()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: false);
        }

        /// <summary>
        /// disposedValue makes repeated calls do nothing. The handle is zeroed so ReportEvent
        /// rejects later writes, and the finalizer path needs no other managed objects.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (this.Handle != IntPtr.Zero)
                {
                    DeregisterEventSource(this.Handle);
                    this.Handle = IntPtr.Zero;
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Opens keys before creating them, so a second run for an existing source just rewrites
        /// the same values.
        /// </summary>
        private void RegisterLogAndSource()
        {
            using (RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\EventLog", true))
            {
                RegistryKey logKey = null;
                RegistryKey keySource = null;
                try
                {
                    // A generic source lives under the existing Application log key. A custom log
                    // key is created when missing, and its MaxSize and AutoBackupLogFiles values
                    // are set on every run.
                    if (this.RegisterAsGenericApplication)
                    {
                        logKey = baseKey.OpenSubKey("Application", true);
                    }
                    else
                    {
                        logKey = baseKey.OpenSubKey(this.ApplicationName, true);
                        if (logKey == null)
                        {
                            logKey = baseKey.CreateSubKey(this.ApplicationName, true);
                        }

                        logKey.SetValue("MaxSize", this.MaxSize, RegistryValueKind.DWord);
                        logKey.SetValue("AutoBackupLogFiles", 0, RegistryValueKind.DWord);
                    }

                    keySource = logKey.OpenSubKey(this.EventLogSourceID, true);
                    if (keySource == null)
                    {
                        keySource = logKey.CreateSubKey(this.EventLogSourceID, true);
                    }

                    // The flags combine to 0x10 | 0x08 | 0x01 | 0x02 | 0x04 = 0x1F, declaring
                    // every entry type except success.
                    keySource.SetValue("TypesSupported", (ReportEventType.EVENTLOG_AUDIT_FAILURE | ReportEventType.EVENTLOG_AUDIT_SUCCESS |
                                    ReportEventType.EVENTLOG_ERROR_TYPE | ReportEventType.EVENTLOG_WARNING_TYPE | ReportEventType.EVENTLOG_INFORMATION_TYPE), RegistryValueKind.DWord);
                    keySource.SetValue("EventMessageFile", @"C:\Windows\Microsoft.NET\Framework\v4.0.30319\EventLogMessages.dll", RegistryValueKind.ExpandString);
                }
                finally
                {
                    logKey?.Dispose();
                    keySource?.Dispose();
                }
            }
        }
    }
}
