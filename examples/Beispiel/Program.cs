using System;
using System.Diagnostics;
using de.BrileTia.Core.Diagnostics;
using de.BrileTia.Registrierung;
using Microsoft.Win32;
using MetroRegistrierung = de.BrileTia.Registrierung.Metro.Registrierung;

namespace de.BrileTia.Beispiel
{
    /// <summary>
    /// Does what a calling program does: Beispiel.exe Softwarename [Kundennummer] traces into the
    /// event log, registers the form where it holds no registration and a Kundennummer is given,
    /// checks it and prints the status and its message text.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            // The host's part: the Application event log key that every Windows machine has.
            Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\EventLog\Application").Dispose();
            Trace.Listeners.Add(new LSEventLogTraceListener("Beispiel"));

            IRegForm form = MetroRegistrierung.GetRegForm(args[0]);
            if (!form.LasReadResult && args.Length > 1)
            {
                form.Kundennummer = UInt32.Parse(args[1]);
                Console.WriteLine("Registrieren: " + Registrierung.Registrierung.Registrieren(form).Status);
            }
            StatusResponse status = MetroRegistrierung.RegistrierungPruefen(form);
            Console.WriteLine("Status: " + status.Status);
            Console.WriteLine(MetroRegistrierung.GetMessageTextFromStatus(status, form, out bool isError));
        }
    }
}
