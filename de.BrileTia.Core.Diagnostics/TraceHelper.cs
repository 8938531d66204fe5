/*
 * Writes indented, timestamped trace lines for method entry, method exit and plain messages to
 * System.Diagnostics.Trace. Call sites are captured with caller-info attributes.
 * Conditional("TRACE") drops every public call, argument evaluation included, from callers
 * compiled without the TRACE symbol. The static Filter flags decide which kinds of lines are
 * written, and a per-thread depth, raised by Enter and lowered by Exit, sets the indentation. All
 * public methods end in InternalWriteTrace, which builds the line and hands it to the Trace method
 * for its kind.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System;

namespace de.BrileTia.Core.Diagnostics
{
    [Obsolete]
    public static class TraceHelper
    {
        /// <summary>
        /// Chooses the marker after the bracketed header: Enter gives "==&gt;", Exit gives "&lt;=="
        /// and Default gives "-".
        /// </summary>
        enum PrefixType
        {
            Default,
            Enter,
            Exit
        };

        /// <summary>
        /// Shared by all threads. Changing it between an Enter and its Exit skips one side, and the
        /// depth ends up off by one.
        /// </summary>
        public static TraceFilterOptions Filter { get; set; } = TraceFilterOptions.All;

        [Conditional("TRACE")]
        public static void Enter(
            [CallerMemberName] string callerMemberName = null,
            [CallerFilePath]  string callerFilePath = null,
            [CallerLineNumber]  Int32 callerLineNumber = 0)
        {
            // An empty argument array produces a line ending in "Foo()".
            InternalEnter(callerMemberName, callerFilePath, callerLineNumber, new IEnterExitTraceArgument[] {});
        }

        /// <summary>
        /// Each value is wrapped by ToArg before joining. The caller-info parameters follow the
        /// values and are meant to be filled by the compiler; passing them explicitly replaces the
        /// recorded call site.
        /// </summary>
        [Conditional("TRACE")]
        public static void EnterArg<P0>(
            P0 p0,
            [CallerMemberName] string callerMemberName = null,
            [CallerFilePath]  string callerFilePath = null,
            [CallerLineNumber]  Int32 callerLineNumber = 0)
        {
            InternalEnter(callerMemberName, callerFilePath, callerLineNumber,
                ToArg(p0));
        }

        [Conditional("TRACE")]
        public static void EnterArg<P0, P1>(
            P0 p0,
            P1 p1,
            [CallerMemberName] string callerMemberName = null,
            [CallerFilePath]  string callerFilePath = null,
            [CallerLineNumber]  Int32 callerLineNumber = 0)
        {
            InternalEnter(callerMemberName, callerFilePath, callerLineNumber,
                TraceHelper.ToArg(p0),
                TraceHelper.ToArg(p1));
        }

        [Conditional("TRACE")]
        public static void EnterArg<P0, P1, P2>(
            P0 p0,
            P1 p1,
            P2 p2,
            [CallerMemberName] string callerMemberName = null,
            [CallerFilePath]  string callerFilePath = null,
            [CallerLineNumber]  Int32 callerLineNumber = 0)
        {
            InternalEnter(callerMemberName, callerFilePath, callerLineNumber,
                TraceHelper.ToArg(p0),
                TraceHelper.ToArg(p1),
                TraceHelper.ToArg(p2));
        }

        [Conditional("TRACE")]
        public static void EnterArg<P0, P1, P2, P3>(
            P0 p0,
            P1 p1,
            P2 p2,
            P3 p3,
            [CallerMemberName] string callerMemberName = null,
            [CallerFilePath]  string callerFilePath = null,
            [CallerLineNumber]  Int32 callerLineNumber = 0)
        {
            InternalEnter(callerMemberName, callerFilePath, callerLineNumber,
                TraceHelper.ToArg(p0),
                TraceHelper.ToArg(p1),
                TraceHelper.ToArg(p2),
                TraceHelper.ToArg(p3));
        }

        [Conditional("TRACE")]
        public static void EnterArg<P0, P1, P2, P3, P4>(
            P0 p0,
            P1 p1,
            P2 p2,
            P3 p3,
            P4 p4,
            [CallerMemberName] string callerMemberName = null,
            [CallerFilePath]  string callerFilePath = null,
            [CallerLineNumber]  Int32 callerLineNumber = 0)
        {
            InternalEnter(callerMemberName, callerFilePath, callerLineNumber,
                TraceHelper.ToArg(p0),
                TraceHelper.ToArg(p1),
                TraceHelper.ToArg(p2),
                TraceHelper.ToArg(p3),
                TraceHelper.ToArg(p4));
        }

        [Conditional("TRACE")]
        public static void EnterArg<P0, P1, P2, P3, P4, P5>(
            P0 p0,
            P1 p1,
            P2 p2,
            P3 p3,
            P4 p4,
            P5 p5,
            [CallerMemberName] string callerMemberName = null,
            [CallerFilePath]  string callerFilePath = null,
            [CallerLineNumber]  Int32 callerLineNumber = 0)
        {
            InternalEnter(callerMemberName, callerFilePath, callerLineNumber,
                TraceHelper.ToArg(p0),
                TraceHelper.ToArg(p1),
                TraceHelper.ToArg(p2),
                TraceHelper.ToArg(p3),
                TraceHelper.ToArg(p4),
                TraceHelper.ToArg(p5));
        }

        [Conditional("TRACE")]
        public static void EnterArg<P0, P1, P2, P3, P4, P5, P6>(
            P0 p0,
            P1 p1,
            P2 p2,
            P3 p3,
            P4 p4,
            P5 p5,
            P6 p6,
            [CallerMemberName] string callerMemberName = null,
            [CallerFilePath]  string callerFilePath = null,
            [CallerLineNumber]  Int32 callerLineNumber = 0)
        {
            InternalEnter(callerMemberName, callerFilePath, callerLineNumber,
                TraceHelper.ToArg(p0),
                TraceHelper.ToArg(p1),
                TraceHelper.ToArg(p2),
                TraceHelper.ToArg(p3),
                TraceHelper.ToArg(p4),
                TraceHelper.ToArg(p5),
                TraceHelper.ToArg(p6)
                );
        }

        [Conditional("TRACE")]
        public static void EnterArg<P0, P1, P2, P3, P4, P5, P6, P7>(
            P0 p0,
            P1 p1,
            P2 p2,
            P3 p3,
            P4 p4,
            P5 p5,
            P6 p6,
            P7 p7,
            [CallerMemberName] string callerMemberName = null,
            [CallerFilePath]  string callerFilePath = null,
            [CallerLineNumber]  Int32 callerLineNumber = 0)
        {
            InternalEnter(callerMemberName, callerFilePath, callerLineNumber,
                TraceHelper.ToArg(p0),
                TraceHelper.ToArg(p1),
                TraceHelper.ToArg(p2),
                TraceHelper.ToArg(p3),
                TraceHelper.ToArg(p4),
                TraceHelper.ToArg(p5),
                TraceHelper.ToArg(p6),
                TraceHelper.ToArg(p7)
                );
        }

        [Conditional("TRACE")]
        public static void EnterArg<P0, P1, P2, P3, P4, P5, P6, P7, P8>(
            P0 p0,
            P1 p1,
            P2 p2,
            P3 p3,
            P4 p4,
            P5 p5,
            P6 p6,
            P7 p7,
            P8 p8,
            [CallerMemberName] string callerMemberName = null,
            [CallerFilePath]  string callerFilePath = null,
            [CallerLineNumber]  Int32 callerLineNumber = 0)
        {
            InternalEnter(callerMemberName, callerFilePath, callerLineNumber,
                TraceHelper.ToArg(p0),
                TraceHelper.ToArg(p1),
                TraceHelper.ToArg(p2),
                TraceHelper.ToArg(p3),
                TraceHelper.ToArg(p4),
                TraceHelper.ToArg(p5),
                TraceHelper.ToArg(p6),
                TraceHelper.ToArg(p7),
                TraceHelper.ToArg(p8)
                );
        }

        [Conditional("TRACE")]
        public static void EnterArg<P0, P1, P2, P3, P4, P5, P6, P7, P8, P9>(
            P0 p0,
            P1 p1,
            P2 p2,
            P3 p3,
            P4 p4,
            P5 p5,
            P6 p6,
            P7 p7,
            P8 p8,
            P9 p9,
            [CallerMemberName] string callerMemberName = null,
            [CallerFilePath]  string callerFilePath = null,
            [CallerLineNumber]  Int32 callerLineNumber = 0)
        {
            InternalEnter(callerMemberName, callerFilePath, callerLineNumber,
                TraceHelper.ToArg(p0),
                TraceHelper.ToArg(p1),
                TraceHelper.ToArg(p2),
                TraceHelper.ToArg(p3),
                TraceHelper.ToArg(p4),
                TraceHelper.ToArg(p5),
                TraceHelper.ToArg(p6),
                TraceHelper.ToArg(p7),
                TraceHelper.ToArg(p8),
                TraceHelper.ToArg(p9)
                );
        }

        /// <summary>
        /// Writes an exit line with no text after the marker, such as "[... Foo] &lt;== ".
        /// </summary>
        [Conditional("TRACE")]
        public static void Exit(
            [CallerMemberName] string callerMemberName = null,
            [CallerFilePath]  string callerFilePath = null,
            [CallerLineNumber]  Int32 callerLineNumber = 0)
        {
            InternalExit(null, null, callerMemberName, callerFilePath, callerLineNumber);
        }

        [Conditional("TRACE")]
        public static void ExitMessage(
            string message,
            [CallerMemberName] string callerMemberName = null,
            [CallerFilePath]  string callerFilePath = null,
            [CallerLineNumber]  Int32 callerLineNumber = 0)
        {
            InternalExit(null, message, callerMemberName, callerFilePath, callerLineNumber);
        }

        /// <summary>
        /// Adds ": " and the wrapped return value, then " info: " and the message when one is
        /// given.
        /// </summary>
        [Conditional("TRACE")]
        public static void ExitReturn<R>(
            R returnValue,
            string message = null,
            [CallerMemberName] string callerMemberName = null,
            [CallerFilePath]  string callerFilePath = null,
            [CallerLineNumber]  Int32 callerLineNumber = 0)
        {
            InternalExit(TraceHelper.ToArg<R>(returnValue), message, callerMemberName, callerFilePath, callerLineNumber);
        }

        /// <summary>
        /// Error and warning lines also carry the caller's line number and file path. Information
        /// and WriteLine lines do not.
        /// </summary>
        [Conditional("TRACE")]
        public static void TraceError(
            string message,
            [CallerMemberName] string callerMemberName = null,
            [CallerFilePath]  string callerFilePath = null,
            [CallerLineNumber]  Int32 callerLineNumber = 0)
        {
            InternalWriteTrace(message, TraceFilterOptions.Error, callerMemberName, callerFilePath, callerLineNumber, PrefixType.Default);
        }

        [Conditional("TRACE")]
        public static void TraceInformation(
            string message,
            [CallerMemberName] string callerMemberName = null,
            [CallerFilePath]  string callerFilePath = null,
            [CallerLineNumber]  Int32 callerLineNumber = 0)
        {
            InternalWriteTrace(message, TraceFilterOptions.Information, callerMemberName, callerFilePath, callerLineNumber, PrefixType.Default);
        }

        [Conditional("TRACE")]
        public static void TraceWarning(
            string message,
            [CallerMemberName] string callerMemberName = null,
            [CallerFilePath]  string callerFilePath = null,
            [CallerLineNumber]  Int32 callerLineNumber = 0)
        {
            InternalWriteTrace(message, TraceFilterOptions.Warning, callerMemberName, callerFilePath, callerLineNumber, PrefixType.Default);
        }

        /// <summary>
        /// Uses the Normal option, which goes out through Trace.WriteLine rather than as a typed
        /// trace event.
        /// </summary>
        [Conditional("TRACE")]
        public static void WriteLine(
            string message,
            [CallerMemberName] string callerMemberName = null,
            [CallerFilePath]  string callerFilePath = null,
            [CallerLineNumber]  Int32 callerLineNumber = 0)
        {
            InternalWriteTrace(message, TraceFilterOptions.Normal, callerMemberName, callerFilePath, callerLineNumber, PrefixType.Default);
        }

        /// <summary>
        /// Each thread keeps its own depth, so nesting on one thread does not indent another
        /// thread's lines. Work continued on a different thread uses that thread's depth.
        /// </summary>
        [ThreadStatic]
        static int indentLevel = 0;

        /// <summary>
        /// The wrapper is generic over the caller's static argument type. InternalExit renders it
        /// with ToString.
        /// </summary>
        internal static EnterExitTraceArgument<P> ToArg<P>(P val)
        {
            return new EnterExitTraceArgument<P>(val);
        }


        static void InternalEnter(string callerMemberName, string callerFilePath, int callerLineNumber, params IEnterExitTraceArgument[] args)
        {
            // Enter and exit lines count as Information. Without that flag neither is written and
            // the depth stays untouched, which keeps Enter and Exit balanced as long as Filter
            // does not change.
            if ((TraceHelper.Filter & TraceFilterOptions.Information) != TraceFilterOptions.Information)
            {
                return;
            }
            // Raised before writing. The first Enter on a thread goes from 0 to 1, so its line
            // starts with 4 spaces, as do messages written inside that method.
            indentLevel++;
            // callerMemberName must not be null because its Length is read; the compiler fills it
            // when the caller omits it. The 100 characters per argument are only the starting
            // capacity.
            var sb = new StringBuilder(callerMemberName, callerMemberName.Length + (args.Length*100));
            sb.Append('(');
            sb.Join(", ", args);
            sb.Append(')');
            // The member name appears twice, in the header and before the argument list:
            // "[yyyy.MM.dd HH:mm:ss.fff Foo] ==> Foo(...)".
            InternalWriteTrace(sb.ToString(), TraceFilterOptions.Information, callerMemberName, callerFilePath, callerLineNumber, PrefixType.Enter);
        }

        static void InternalExit(IEnterExitTraceArgument ret, string message, string callerMemberName, string callerFilePath, int callerLineNumber)
        {
            if ((TraceHelper.Filter & TraceFilterOptions.Information) != TraceFilterOptions.Information)
            {
                return;
            }

            // Lowered before writing, so an exit line is one level less indented than its enter
            // line: at depth 1, the entry gets 4 spaces and the exit 0.
            indentLevel--;
            if (indentLevel < 0)
            {
                indentLevel = 0; // safeguard against unbalanced calls of Enter / Exit
            }
            var sb = new StringBuilder(128);
            // With a return value and a message, the text is ": " + value + " info: " + message.
            // With only a message, it begins with " info: ".
            if (ret != null)
            {
                sb.Append(": ");
                sb.Append(ret.ToString());
            }
            if (message != null)
            {
                sb.Append(" info: ");
                sb.Append(message);
            }
            InternalWriteTrace(sb.ToString(), TraceFilterOptions.Information, callerMemberName, callerFilePath, callerLineNumber, PrefixType.Exit);
        }

        static void InternalWriteTrace(string message, TraceFilterOptions type, string callerMemberName, string callerFilePath, int callerLineNumber, PrefixType prefix)
        {
            // The line is written only when every bit of type is also set in Filter.
            if ((type & Filter) != type)
            {
                return;
            }
            var sb = new StringBuilder(128);
            // Four spaces per level of the current thread's depth.
            sb.Append(' ', indentLevel * 4);
            sb.Append('[');
            // Local time, down to milliseconds.
            sb.Append(DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss.fff"));
            sb.Append(' ');
            sb.Append(callerMemberName);
            switch (prefix)
            {
                case PrefixType.Enter:
                    sb.Append("] ==> ");
                    break;
                case PrefixType.Exit:
                    sb.Append("] <== ");
                    break;
                case PrefixType.Default:
                default:
                    sb.Append("]   - ");
                    break;
            }
            sb.Append(message);
            // Warning and error lines get " line: N" when the line number is positive, then " in:
            // " and the file path. A missing path adds neither part.
            if (type != TraceFilterOptions.Normal && type != TraceFilterOptions.Information && !String.IsNullOrEmpty(callerFilePath))
            {
                if (callerLineNumber > 0)
                {
                    sb.Append(" line: ");
                    sb.Append(callerLineNumber);
                }

                sb.Append(" in: ");
                sb.Append(callerFilePath);
            }

            // Any other type value builds the line but writes nothing. TraceInformation,
            // TraceWarning and TraceError reach listeners as typed events, so an
            // LSEventLogTraceListener records them as information, warning and error entries.
            // Trace.WriteLine arrives through that listener's WriteLine and is logged as Verbose.
            switch (type)
            {
                case TraceFilterOptions.Normal:
                    System.Diagnostics.Trace.WriteLine(sb.ToString());
                    break;
                case TraceFilterOptions.Information:
                    System.Diagnostics.Trace.TraceInformation(sb.ToString());
                    break;
                case TraceFilterOptions.Warning:
                    System.Diagnostics.Trace.TraceWarning(sb.ToString());
                    break;
                case TraceFilterOptions.Error:
                    System.Diagnostics.Trace.TraceError(sb.ToString());
                    break;
            }
        }
    }
}
