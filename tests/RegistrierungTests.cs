/*
 * Checks the Metro registration API against a LizenzServer started at RegistrierungsServerAdresse.
 * It covers the status that a check returns, the statics the check leaves behind, the message
 * texts, saving and reading forms by Softwarename, the cached system key and deleting a
 * registration. Every test works on a fresh Softwarename, so saved forms don't carry over between
 * tests.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using de.BrileTia.Registrierung;
using de.BrileTia.Registrierung.Metro;
using de.BrileTia.Stubs;
using Xunit;
using MetroRegistrierung = de.BrileTia.Registrierung.Metro.Registrierung;

namespace de.BrileTia.Tests
{
    public class RegistrierungTests
    {
        /// <summary>A form of a new Softwarename, registered with the core while the stand-in listens.</summary>
        static IRegForm RegisteredForm()
        {
            // A fresh name has no saved registration yet.
            IRegForm form = MetroRegistrierung.GetRegForm(EventLogHost.NewName());
            form.Kundennummer = 4711;
            form.Firma = "Muster GmbH";
            // The server only listens inside this using block. Disposing it stops the server, so
            // later checks without it see no connection.
            using (LizenzServer.Start(MetroRegistrierung.RegistrierungsServerAdresse))
            {
                // Registering against this server answers Abgelaufen and still leaves a saved
                // registration that GetRegForm can read back.
                Assert.Equal(Status.Abgelaufen, de.BrileTia.Registrierung.Registrierung.Registrieren(form).Status);
            }
            return form;
        }

        [Fact]
        public void CheckWithoutRegistrationAsksForIt()
        {
            string app = EventLogHost.NewName();
            IRegForm form = MetroRegistrierung.GetRegForm(app);
            // An unregistered form is checked as LokaleIniNichtErstellt, and reading the name
            // again shows the check saved nothing.
            Assert.Equal(Status.LokaleIniNichtErstellt, MetroRegistrierung.RegistrierungPruefen(form).Status);
            Assert.False(MetroRegistrierung.GetRegForm(app).LasReadResult);
        }

        [Fact]
        public void CheckOfARegisteredFormGivesTheServersAnswer()
        {
            IRegForm form = MetroRegistrierung.GetRegForm(RegisteredForm().Softwarename);
            form.TageOhneInternet = 3;
            StatusResponse res;
            using (LizenzServer.Start(MetroRegistrierung.RegistrierungsServerAdresse))
            {
                // The check only reaches a server while the using block is open.
                res = MetroRegistrierung.RegistrierungPruefen(form);
            }

            Assert.Equal(Status.Abgelaufen, res.Status);
            // The response's SettingsDir is the checked form instance itself.
            Assert.Same(form, res.SettingsDir);
            Assert.Same(form, MetroRegistrierung.LastCheckedRegForm);
            Assert.Same(res, MetroRegistrierung.LastStatusRsponse);
            // With the server answering, LastModules is empty rather than taken from the form.
            Assert.Empty(MetroRegistrierung.LastModules);
            // After the server answered, the saved TageOhneInternet reads back as 0 even though
            // the form held 3.
            Assert.Equal(0, MetroRegistrierung.GetRegForm(form.Softwarename).TageOhneInternet);
        }

        [Fact]
        public void CheckWithoutServerAllowsMaxTageOhneInternet()
        {
            IRegForm form = RegisteredForm();
            // No server is started here, so the check fails with a WebException.
            form.TageOhneInternet = form.MaxTageOhneInternet;
            form.LastModules = new List<string> { "Modul A", "Modul B" };
            StatusResponse res = MetroRegistrierung.RegistrierungPruefen(form);
            // Offline at exactly MaxTageOhneInternet still passes as KeinInternet, and LastModules
            // comes from the form's list.
            Assert.Equal(Status.KeinInternet, res.Status);
            Assert.IsType<WebException>(res.Exception);
            Assert.Equal(new[] { "Modul A", "Modul B" }, MetroRegistrierung.LastModules);

            // One day past the limit turns the same offline failure into Abgelaufen.
            form.TageOhneInternet = form.MaxTageOhneInternet + 1;
            res = MetroRegistrierung.RegistrierungPruefen(form);
            Assert.Equal(Status.Abgelaufen, res.Status);
            Assert.IsType<WebException>(res.Exception);
        }

        [Fact]
        public void MessageTextsFillInDaysLeftAndExceptionMessages()
        {
            IRegForm form = MetroRegistrierung.GetRegForm(EventLogHost.NewName());
            // With 26 days set, both texts below show 4 remaining days.
            form.TageOhneInternet = 26;
            var texts = new Dictionary<Status, string>();
            foreach (Status status in Enum.GetValues(typeof(Status)))
            {
                var res = new StatusResponse { Status = status, Exception = new WebException("Außen", new IOException("Innen")) };
                texts[status] = MetroRegistrierung.GetMessageTextFromStatus(res, form, out bool isError);
                // Only the two still-usable states and Gueltig count as not an error.
                Assert.Equal(status != Status.GueltigAberBaldGueltigkeitUeberpruefen && status != Status.KeinInternet && status != Status.Gueltig, isError);
            }

            Assert.Null(texts[Status.Gueltig]);
            Assert.Contains(" 4 Tagen", texts[Status.GueltigAberBaldGueltigkeitUeberpruefen]);
            // The KeinInternet text lists the outer exception message, then the inner one on the
            // next line.
            Assert.Contains("Außen" + Environment.NewLine + "Innen", texts[Status.KeinInternet]);
            Assert.Contains(" 4 Tage ", texts[Status.KeinInternet]);
            Assert.Equal("Die Registrierung ist abgelaufen.", texts[Status.Abgelaufen]);
            Assert.Equal("Die Registrierung wurde gelöscht.", texts[Status.Geloescht]);
            Assert.Contains("unvollständig", texts[Status.FalscheDatenomDadenbank]);
            Assert.Contains("unbekannter Fehler", texts[Status.UnbekannterFehler]);
            // LokaleIniNichtErstellt and a null response both get the unknown-error text.
            Assert.Equal(texts[Status.UnbekannterFehler], texts[Status.LokaleIniNichtErstellt]);
            Assert.Equal(texts[Status.UnbekannterFehler], MetroRegistrierung.GetMessageTextFromStatus(null, form, out _));
            // Without a form there is no text, and isError stays false even for Abgelaufen.
            Assert.Null(MetroRegistrierung.GetMessageTextFromStatus(StatusResponse.FromStatus(Status.Abgelaufen), null, out bool noError));
            Assert.False(noError);
        }

        [Fact]
        public void SavedRegistrationIsReadBackBySoftwarename()
        {
            IRegForm form = RegisteredForm();
            form.DeviceID = 12;
            form.LastModules = new List<string> { "Modul" };
            form.TageOhneInternet = 5;
            // Save stores the changed values under the Softwarename, and GetRegForm reads them
            // back below.
            form.Save();

            IRegForm read = MetroRegistrierung.GetRegForm(form.Softwarename);
            Assert.True(read.LasReadResult);
            // Kundennummer is unsigned, hence the u suffix.
            Assert.Equal(4711u, read.Kundennummer);
            Assert.Equal("Muster GmbH", read.Firma);
            Assert.Equal(12, read.DeviceID);
            Assert.Equal(new[] { "Modul" }, read.LastModules);
            Assert.Equal(5, read.TageOhneInternet);
            Assert.True(Directory.Exists(MetroRegistrierung.GetLocalApplicationDirectory(form.Softwarename)));
        }

        [Fact]
        public void SystemKeyIsCachedUntilClearedAndDependsOnTheSalt()
        {
            IRegForm form = MetroRegistrierung.GetRegForm(EventLogHost.NewName());
            // The salt file is kept so it can be restored, because the key depends on it.
            byte[] salt = File.ReadAllBytes(MetroRegistrierung.SaltFilePath);
            string key = form.Systemschluessel;
            // The key is 64 uppercase hex characters, which is 32 bytes.
            Assert.Matches("^[0-9A-F]{64}$", key);
            try
            {
                File.WriteAllBytes(MetroRegistrierung.SaltFilePath, new byte[] { 1, 2, 3 });
                // The salt on disk changed, but the cached key is still returned.
                Assert.Equal(key, form.Systemschluessel);
                MetroRegistrierung.ClearCachedSystemKey();
                // Only after the cache is cleared is the key built again from the new salt.
                Assert.NotEqual(key, form.Systemschluessel);
            }
            finally
            {
                File.WriteAllBytes(MetroRegistrierung.SaltFilePath, salt);
                // The salt is restored and the cache cleared so that other tests get the original
                // key again.
                MetroRegistrierung.ClearCachedSystemKey();
            }
            // The same salt gives the same key again.
            Assert.Equal(key, form.Systemschluessel);
        }

        [Fact]
        public void LoeschenRemovesTheRegistration()
        {
            string app = RegisteredForm().Softwarename;
            Assert.True(MetroRegistrierung.GetRegForm(app).LasReadResult);
            Assert.True(MetroRegistrierung.Loeschen(app));
            // After Loeschen, the check is back to the state of a never-registered name.
            Assert.Equal(Status.LokaleIniNichtErstellt, MetroRegistrierung.RegistrierungPruefen(MetroRegistrierung.GetRegForm(app)).Status);
        }

        [Fact]
        public void CopyValuesToThisCopiesSettableValuesAndNotifies()
        {
            IRegForm form = MetroRegistrierung.GetRegForm(EventLogHost.NewName());
            form.Kundennummer = 7;
            form.Standort = "Lager";
            form.TageOhneInternet = 2;
            var data = new NotifyRegFormData();
            var changed = new List<string>();
            // Records each PropertyChanged name in the order it is raised.
            data.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            data.CopyValuesToThis(form);

            Assert.Equal(7u, data.Kundennummer);
            Assert.Equal("Lager", data.Standort);
            Assert.Equal(form.Softwarename, data.Softwarename);
            Assert.Equal(2, data.TageOhneInternet);
            // Systemschluessel is not copied.
            Assert.Null(data.Systemschluessel);
            // A notification is raised for each copied property in alphabetical order, including
            // properties the test never set.
            Assert.Equal(new[] { "Adresse", "EMail", "Firma", "Kundennummer", "Name", "PLZOrt", "Softwarename", "Standort", "TageOhneInternet", "Telefon" },
                changed.ToArray());
        }
    }
}
