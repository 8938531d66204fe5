using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;

namespace de.BrileTia.Registrierung
{
    /// <summary>
    /// Checks and registers a form with the registration server, and keeps the last result.
    /// </summary>
    public static class Registrierung
    {
        public static IRegForm LastCheckedRegForm { get; private set; }

        public static IReadOnlyCollection<string> LastModules { get; private set; }

        public static StatusResponse LastStatusRsponse { get; private set; }

        /// <summary>
        /// The appSettings value of the same name in the calling program's configuration.
        /// </summary>
        public static string RegistrierungsServerAdresse => ConfigurationManager.AppSettings[nameof(RegistrierungsServerAdresse)];

        /// <summary>
        /// With read false, the form's ini file is not read; only its folder is wanted.
        /// </summary>
        public static IRegForm GetRegform(string application, bool read)
        {
            return new Net45RegForm(application, read);
        }

        public static bool Loeschen(IRegForm form)
        {
            try
            {
                form.Delete();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Saves the form, which creates its ini file, and registers it with the server.
        /// </summary>
        public static StatusResponse Registrieren(IRegForm form)
        {
            form.Save();
            return Senden(form, "Registrieren");
        }

        /// <summary>
        /// A form that has read no ini file is not registered on this machine; any other is sent
        /// to the server.
        /// </summary>
        public static StatusResponse RegistrierungPruefen(IRegForm form)
        {
            StatusResponse res = form.LasReadResult ? Senden(form, "Pruefen") : StatusResponse.FromStatus(Status.LokaleIniNichtErstellt);
            LastCheckedRegForm = form;
            LastStatusRsponse = res;
            LastModules = res.Modules ?? form.LastModules;
            return res;
        }

        /// <summary>
        /// Posts the form's values with the action. The answer's first line is a status name, the
        /// lines after it are module names. Without an answer, the form may be used offline until
        /// its days without internet pass MaxTageOhneInternet.
        /// </summary>
        private static StatusResponse Senden(IRegForm form, string aktion)
        {
            StatusResponse res;
            try
            {
                var values = new NameValueCollection { { "Aktion", aktion } };
                foreach (var property in typeof(IRegFormData).GetProperties())
                {
                    object value = property.GetValue(form);
                    values.Add(property.Name, value is List<string> list ? String.Join("|", list) : value?.ToString());
                }
                string[] lines;
                using (var client = new WebClient())
                {
                    lines = Encoding.UTF8.GetString(client.UploadValues(RegistrierungsServerAdresse, values))
                        .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                }
                res = new StatusResponse { Status = (Status)Enum.Parse(typeof(Status), lines[0]), Modules = lines.Skip(1).ToList() };
                form.TageOhneInternet = 0;
                if (res.Status == Status.Gueltig || res.Status == Status.GueltigAberBaldGueltigkeitUeberpruefen)
                {
                    form.LastModules = res.Modules;
                }
            }
            catch (WebException exc)
            {
                res = new StatusResponse
                {
                    Status = form.TageOhneInternet > form.MaxTageOhneInternet ? Status.Abgelaufen : Status.KeinInternet,
                    Exception = exc
                };
            }
            catch (Exception exc)
            {
                res = new StatusResponse { Status = Status.UnbekannterFehler, Exception = exc };
            }
            form.Save();
            return res;
        }
    }
}
