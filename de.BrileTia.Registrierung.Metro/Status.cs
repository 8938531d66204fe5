using System;
using System.Collections.Generic;

namespace de.BrileTia.Registrierung
{
    /// <summary>
    /// The result of a registration check; the server answers with one of these names.
    /// </summary>
    public enum Status
    {
        Gueltig,
        GueltigAberBaldGueltigkeitUeberpruefen,
        Geloescht,
        FalscheDatenomDadenbank,
        KeinInternet,
        Abgelaufen,
        UnbekannterFehler,
        LokaleIniNichtErstellt
    }

    public class StatusResponse
    {
        public Status Status { get; set; }

        /// <summary>
        /// The exception that led to KeinInternet, Abgelaufen or UnbekannterFehler, if any.
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// The modules named in the server's answer; null when there was no answer.
        /// </summary>
        public List<string> Modules { get; set; }

        public IRegForm SettingsDir { get; set; }

        public static StatusResponse FromStatus(Status status)
        {
            return new StatusResponse { Status = status };
        }

        public override string ToString()
        {
            return this.Status.ToString();
        }
    }
}
