/*
 * Checks the output of the obsolete TraceHelper by catching what it writes to Trace.Listeners.
 * Enter and Exit lines shift the indent that Indent measures before the '['. Warnings and errors
 * add the caller's line and file, and TraceHelper.Filter masks kinds of output out.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using de.BrileTia.Core.Diagnostics;
using Xunit;

#pragma warning disable CS0612 // TraceHelper is obsolete

namespace de.BrileTia.Tests
{
    public class TraceHelperTests
    {
        /// <summary>Runs the code with a listener on Trace.Listeners and returns the lines it got.</summary>
        static string[] Trace(Action code)
        {
            var writer = new StringWriter();
            // The listener writes into an in-memory StringWriter, so the output can be read back
            // as text.
            var listener = new TextWriterTraceListener(writer);
            System.Diagnostics.Trace.Listeners.Add(listener);
            try
            {
                code();
            }
            finally
            {
                // The listener is removed in finally so a failing call does not leave it attached
                // for later tests.
                System.Diagnostics.Trace.Listeners.Remove(listener);
            }
            // The output is split at line breaks and empty entries are dropped, so each trace call
            // gives one element.
            return writer.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>The spaces before the '[' of TraceHelper's own text.</summary>
        static int Indent(string line) => line.IndexOf('[') - line.IndexOf(": 0 : ") - 6;

        [Fact]
        public void WritesEnterAndExitWithIndentArgumentsAndReturnValue()
        {
            var lines = Trace(() =>
            {
                TraceHelper.Enter();
                TraceHelper.EnterArg(7, (string)null, callerMemberName: "Inner");
                TraceHelper.TraceInformation("Info");
                TraceHelper.ExitReturn(42, "fertig", "Inner");
                TraceHelper.ExitMessage("Ende");
                TraceHelper.WriteLine("Zeile");
            });

            // One line per call: the indent calls and WriteLine write their own lines too.
            Assert.Equal(6, lines.Length);
            int outer = Indent(lines[0]);
            Assert.EndsWith(" WritesEnterAndExitWithIndentArgumentsAndReturnValue] ==> WritesEnterAndExitWithIndentArgumentsAndReturnValue()", lines[0]);
            // EnterArg names the given member instead of the caller and prints null arguments as
            // "{null}".
            Assert.EndsWith(" Inner] ==> Inner(7, {null})", lines[1]);
            // Each Enter moves the indent four spaces right before its line is written, so the
            // inner enter sits at outer + 4.
            Assert.Equal(outer + 4, Indent(lines[1]));
            Assert.Contains("]   - Info", lines[2]);
            // Information lines use the current indent, which is the same depth as the innermost
            // enter.
            Assert.Equal(outer + 4, Indent(lines[2]));
            Assert.EndsWith(" Inner] <== : 42 info: fertig", lines[3]);
            // Exit moves the indent back before writing, so an exit line sits four spaces left of
            // its enter line: outer + 4 for Inner's enter, outer for its exit.
            Assert.Equal(outer, Indent(lines[3]));
            // ExitMessage has no return value, which leaves two spaces before "info:".
            Assert.EndsWith("] <==  info: Ende", lines[4]);
            Assert.Equal(outer - 4, Indent(lines[4]));
            Assert.EndsWith("]   - Zeile", lines[5]);
            // WriteLine writes at the current indent and does not carry the "Information" label.
            Assert.DoesNotContain("Information", lines[5]);
        }

        [Fact]
        public void AddsLineAndFileForWarningsAndErrorsOnly()
        {
            var lines = Trace(() =>
            {
                TraceHelper.TraceWarning("Warnung");
                TraceHelper.TraceError("Fehler", "Aufrufer", "Datei.cs", 12);
                TraceHelper.TraceError("Ohne Zeile", "Aufrufer", "Datei.cs", 0);
                TraceHelper.TraceInformation("Info", "Aufrufer", "Datei.cs", 12);
            });

            Assert.Contains(" Warning: 0 : ", lines[0]);
            // Without explicit arguments, a warning takes its line and file from this test file.
            Assert.Matches(@"Warnung line: \d+ in: .*TraceHelperTests\.cs$", lines[0]);
            Assert.Contains(" Error: 0 : ", lines[1]);
            // An error uses the given caller, line and file.
            Assert.EndsWith("Aufrufer]   - Fehler line: 12 in: Datei.cs", lines[1]);
            // A line number of 0 leaves out the "line:" part but keeps the file.
            Assert.EndsWith("]   - Ohne Zeile in: Datei.cs", lines[2]);
            // Information never adds the line or the file, even when they are given.
            Assert.EndsWith("]   - Info", lines[3]);
        }

        [Fact]
        public void FilterLeavesOutWhatItMasks()
        {
            // Only Information is masked. Enter and Exit are dropped along with TraceInformation,
            // as the single remaining line shows.
            TraceHelper.Filter = TraceFilterOptions.All & ~TraceFilterOptions.Information;
            try
            {
                var lines = Trace(() =>
                {
                    TraceHelper.Enter();
                    TraceHelper.TraceInformation("Info");
                    TraceHelper.Exit();
                    TraceHelper.TraceWarning("Warnung");
                });
                Assert.Contains("Warnung", Assert.Single(lines));
            }
            finally
            {
                // Filter is static, so it is set back to All for the tests that follow.
                TraceHelper.Filter = TraceFilterOptions.All;
            }
        }
    }
}
