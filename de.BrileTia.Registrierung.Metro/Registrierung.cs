/*
 * WPF front end for product registration: it forwards lookups and storage to the core
 * Registrierung class and Net45RegForm, and wraps them in dialogs. Every window is shown through
 * InvokeWindow, which runs the code directly on an STA thread and otherwise on a separate STA
 * thread, blocking until the result arrives. The main entry is
 * RegistrierungPruefenUndNotfallsRegistrieren: it checks the registration behind a loading window,
 * opens the input dialog when there is no result or the status is LokaleIniNichtErstellt, then
 * shows the status text. Pressing R in that message box can lead to a password-guarded delete of
 * the form and one fresh check.
 */
#pragma warning disable IDE1006 // Benennungsstile
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using de.BrileTia.Core;
using de.BrileTia.Core.Diagnostics;
using de.BrileTia.Core.Threading;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.UI.Dialogs;
using System.Windows.Threading;
using RegistrierungsCore = de.BrileTia.Registrierung;

namespace de.BrileTia.Registrierung.Metro
{
    public static class Registrierung
    {
        /// <summary>
        /// Command line key that CheckResetParameterAndReset looks for before offering the reset.
        /// </summary>
        public const string RestRegistrationCommadLine = "resetreg";

        /// <summary>
        /// These read-only members only forward to the core class or Net45RegForm; this class keeps
        /// no state of its own.
        /// </summary>
        public static IRegForm LastCheckedRegForm => RegistrierungsCore.Registrierung.LastCheckedRegForm;

        public static IReadOnlyCollection<string> LastModules => RegistrierungsCore.Registrierung.LastModules;

        public static StatusResponse LastStatusRsponse => RegistrierungsCore.Registrierung.LastStatusRsponse;

        public static string RegistrierungsServerAdresse => RegistrierungsCore.Registrierung.RegistrierungsServerAdresse;

        public static string SaltFilePath => Net45RegForm.SaltFilePath;

        public static void CheckResetParameterAndReset(IRegForm form)
        {
            // The reset runs only when the command line carries the resetreg key, and its bool
            // result is dropped here.
            if (CommandLineArgument.ContainsKey(RestRegistrationCommadLine))
            {
                CheckResetPasswordAndReset(form);
            }
        }

        public static bool CheckResetPasswordAndReset(IRegForm form)
        {
            TraceHelper.Enter();
            bool res = false;
            try
            {
                // The password loop runs inside InvokeWindow because it shows dialogs, which need
                // an STA thread.
                if (InvokeWindow(() =>
                {
                    while (true)
                    {
                        // null (the dialog was cancelled) leaves the loop with false and true
                        // leaves it with true; false shows an error and asks again, so the user
                        // retries until success or cancel.
                        bool? result = PasswortEingabeDialog.IsLSPassword();
                        if (result == null)
                        {
                            return false;
                        }
                        else if (result == true)
                        {
                            return true;
                        }
                        else
                        {
                            MetroMessageBox.Show("Kennwort nicht gültig!", "Fehler", MessageBoxButton.OK);
                        }
                    }
                }))
                {
                    // A failing Delete is swallowed, so res stays false and the caller sees that
                    // no reset happened.
                    try
                    {
                        form.Delete();
                        res = true;
                    }
                    catch (Exception)
                    { }
                }
                return res;
            }
            finally
            {
                TraceHelper.ExitReturn(res);
            }
        }

        public static void ClearCachedSystemKey()
        {
            Net45RegForm.ClearCachedSystemKey();
        }

        public static string GetLocalApplicationDirectory(string app)
        {
            TraceHelper.Enter();
            string res = null;
            try
            {
                // Passes false as the second GetRegform argument, while GetRegForm and Loeschen
                // pass true; the flag is handed to the core as it stands.
                res = RegistrierungsCore.Registrierung.GetRegform(app, false).GetSettingDirectory();
                return res;
            }
            finally
            {
                TraceHelper.ExitReturn(res);
            }
        }

        public static string GetMessageTextFromStatus(StatusResponse status, IRegForm form, out bool isError)
        {
            // With no form there is nothing to report, so the result is no text and no error.
            if (form == null)
            {
                isError = false;
                return null;
            }
            // Remaining offline days shown in some messages, e.g. MaxTageOhneInternet 30 and
            // TageOhneInternet 25 give 5.
            int timeLeft = form.MaxTageOhneInternet - form.TageOhneInternet;
            TraceHelper.EnterArg(status, form);
            // A null status makes status?.Status null, which matches no case and falls to default,
            // i.e. the unknown-error text flagged as error.
            switch (status?.Status)
            {
                // Gueltig yields null text, and callers treat null text as "nothing to show".
                case Status.Gueltig:
                    isError = false;
                    return null;
                case Status.GueltigAberBaldGueltigkeitUeberpruefen:
                    isError = false;
                    return StringResourceLoader.Instance.FindString("registrationNotValid", timeLeft);
                case Status.Geloescht:
                    isError = true;
                    return StringResourceLoader.Instance.FindString("registrationDeleted");
                case Status.FalscheDatenomDadenbank:
                    isError = true;
                    return StringResourceLoader.Instance.FindString("registrationMissingData");
                case Status.KeinInternet:
                    isError = false;
                    // No internet is only a warning; the text receives all exception messages
                    // (null when there is no exception) and the remaining days.
                    return StringResourceLoader.Instance.FindString("registrationWebError", status?.Exception?.GetAllMessages(), timeLeft);
                case Status.Abgelaufen:
                    isError = true;
                    return StringResourceLoader.Instance.FindString("registrationExpired");
                case Status.UnbekannterFehler:
                default:
                    isError = true;
                    return StringResourceLoader.Instance.FindString("registrationUnknownError");
            }
        }

        public static IRegForm GetRegForm(string application)
        {
            return RegistrierungsCore.Registrierung.GetRegform(application, true);
        }

        public static bool Loeschen(string app)
        {
            return RegistrierungsCore.Registrierung.Loeschen(RegistrierungsCore.Registrierung.GetRegform(app, true));
        }

        public static StatusResponse Registrieren(IRegForm form)
        {
            TraceHelper.Enter();
            StatusResponse res = null;
            try
            {
                // The form is validated before any window opens.
                if (form == null)
                {
                    throw new ArgumentNullException();
                }
                res = InvokeWindow(() =>
                {
                    TraceHelper.Enter("Registrieren_Task");
                    StatusResponse ergebnis = null;
                    try
                    {
                        RegistrierungEingabe rw = new RegistrierungEingabe(form);

                        // ShowDialog blocks until the input window closes; only an explicit true
                        // result counts as accepted.
                        bool? ok = rw.ShowDialog();

                        // Cancel or any non-true result gives null, and the form is left
                        // untouched.
                        ergebnis = ok == true ? rw.NeuerStatus : null;
                        if (ergebnis != null)
                        {
                            // After acceptance the entered values are copied into the caller's
                            // form, so it reflects the new registration.
                            form.CopyValuesToThis(rw.NeueForm);
                        }

                        return ergebnis;
                    }
                    finally
                    {
                        TraceHelper.ExitReturn(ergebnis, "Registrieren_Task");
                    }
                });
                return res;
            }
            finally
            {
                TraceHelper.ExitReturn(res);
            }
        }

        public static StatusResponse Registrieren(string productName)
        {
            return Registrieren(RegistrierungsCore.Registrierung.GetRegform(productName, true));
        }

        public static StatusResponse RegistrierungPruefen(IRegForm form)
        {
            TraceHelper.Enter();
            StatusResponse res = null;
            try
            {
                res = RegistrierungsCore.Registrierung.RegistrierungPruefen(form);
                res.SettingsDir = form;
                return res;
            }
            finally
            {
                TraceHelper.ExitReturn(res);
            }
        }

        /// <summary>
        /// Prüft die Registrierung (blockierend, mit Ladefenster)
        /// </summary>
        public static StatusResponse RegistrierungPruefenMitLadebalken(IRegForm form)
        {
            TraceHelper.Enter();
            StatusResponse res = null;
            try
            {
                res = InvokeWindow(() =>
                {
                    TraceHelper.Enter("RegistrierungPruefenMitLadebalken_Task");
                    try
                    {
                        var rlw = new RegistrierungLaden();
                        TraceHelper.TraceInformation("Cretated RegistrierungLaden Window");
                        // Starts as Gueltig and is returned unchanged if the window closes before
                        // the worker thread stores the check result.
                        StatusResponse ergebnis = StatusResponse.FromStatus(Status.Gueltig);
                        // The check runs on its own background thread so the modal loading window
                        // stays responsive; as a background thread it does not keep the process
                        // alive.
                        var checkRegistrierungThread = new System.Threading.Thread(() =>
                        {
                            TraceHelper.Enter("RegistrierungPruefenMitLadebalken_Task_Thread");
                            try
                            {
                                ergebnis = RegistrierungPruefen(form);
                                // The window belongs to the STA thread, so it is closed through
                                // its Dispatcher; closing it ends the ShowDialog below.
                                rlw.Dispatcher.Invoke(() => rlw.Close());
                            }
                            catch (Exception exc)
                            {
                                TraceHelper.TraceError(exc.ToDetailedString(), "RegistrierungPruefenMitLadebalken_Task_Thread");
                                throw;
                            }
                            finally
                            {
                                TraceHelper.Exit("RegistrierungPruefenMitLadebalken_Task_Thread");
                            }
                        })
                        { Name = "Registrierung", IsBackground = true };
                        TraceHelper.TraceInformation("Thread initialized");

                        // Starting the thread on Loaded ensures the window is shown before the
                        // worker can try to close it.
                        rlw.Loaded += (s, e) =>
                        {
                            TraceHelper.Enter("RegistrierungPruefenMitLadebalken_Task_WindowLoaded");
                            try
                            {
                                checkRegistrierungThread.Start();
                                TraceHelper.TraceInformation("Thread started!");
                            }
                            finally
                            {
                                TraceHelper.Exit(nameof(RegistrierungPruefenMitLadebalken));
                            }
                        };

                        TraceHelper.TraceInformation("Showing window...");
                        // Blocks until the worker closes the window or the user closes it.
                        bool? dr = rlw.ShowDialog();

                        TraceHelper.TraceInformation("Window closed with result " + (dr?.ToString() ?? "null"));

                        // A false dialog result while ergebnis still holds Gueltig leads to Abort
                        // on the worker thread.
                        if (dr == false && ergebnis.Status == Status.Gueltig)
                        {
                            checkRegistrierungThread.Abort();
                        }
                        TraceHelper.TraceInformation("Finished!");
                        return ergebnis;
                    }
                    catch (Exception exc)
                    {
                        TraceHelper.TraceError(exc.ToString());
                        throw;
                    }
                    finally
                    {
                        TraceHelper.Exit("RegistrierungPruefenMitLadebalken_Task");
                    }
                });
                return res;
            }
            finally
            {
                TraceHelper.ExitReturn(res);
            }
        }

        public static StatusResponse RegistrierungPruefenUndNotfallsRegistrieren(IRegForm form, bool allowResetOverMessageBox)
        {
            TraceHelper.Enter();
            StatusResponse res = null;
            try
            {
                res = RegistrierungPruefenMitLadebalken(form);
                // No result or status LokaleIniNichtErstellt sends the user to the input dialog;
                // if they cancel, res becomes null.
                if (res == null || res.Status == Status.LokaleIniNichtErstellt)
                {
                    TraceHelper.TraceInformation("LokaleIniNichtErstellt");
                    res = Registrieren(form);
                }
                if (allowResetOverMessageBox)
                {
                    TraceHelper.TraceInformation("Reset über messagebox erlaubt");
                    // StatusToMessageBox returns true only when the R key action fired in the
                    // status message box.
                    if (StatusToMessageBox(res, form) && allowResetOverMessageBox)
                        if (CheckResetPasswordAndReset(form))
                        {
                            // After a successful reset the command line key is checked too, and
                            // the recursive call passes false, so the message box can offer at
                            // most one reset per call.
                            CheckResetParameterAndReset(form);
                            return RegistrierungPruefenUndNotfallsRegistrieren(form, false);
                        }
                }
                return res;
            }
            finally
            {
                TraceHelper.ExitReturn(res);
            }
        }

        #region Helper

        /// <summary>
        /// WPF windows need an STA thread; this helper gives every dialog one and returns the
        /// code's result to the caller.
        /// </summary>
        private static T InvokeWindow<T>(Func<T> code)
        {
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                if (Dispatcher.CurrentDispatcher.CheckAccess())
                {
                    // Already on an STA thread with dispatcher access, the code runs inline.
                    return code();
                }
                else
                {
                    return Dispatcher.CurrentDispatcher.Invoke(code);
                }
            }
            else
            {
                // From a non-STA thread the code runs on a separate STA thread and this call
                // blocks until it finishes.
                return TaskHelper.ExecuteInSTAThread(code).WaitForResult();
            }
        }

        /// <summary>
        /// Shows the status text with error code, contact text and form identifiers, and returns
        /// whether the user triggered the R key action.
        /// </summary>
        private static bool ShowMessage(string message, MessageBoxImage icon, uint? errorCode, IRegForm form)
        {
            TraceHelper.EnterArg(message, icon);
            bool res = false;
            try
            {
                InvokeWindow(() =>
                {
                    // Pressing R, with the further settings passed as they stand, sets the
                    // captured res to true; this is how the reset request travels back.
                    KeyAction resetKeyAction = new SingleKeyAction(Key.R, 5, true, a => res = true);
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine(message);
                    sb.AppendLine();
                    // Error code in hex, e.g. status value 26 gives "0x1A"; a null code formats as
                    // an empty argument, leaving "0x".
                    sb.AppendFormat("0x{0:X}", errorCode);
                    sb.AppendLine();
                    sb.AppendLine();
                    sb.Append(StringResourceLoader.Instance.FindString("lsContact"));
                    sb.AppendLine();
                    sb.AppendLine();
                    sb.Append("Eindeutige ID: ");
                    sb.AppendLine(form.DeviceID?.ToString() ?? "{null}");
                    sb.Append("Kundennummer: ");
                    sb.Append(form.Kundennummer);
                    sb.Append("; Software: ");
                    sb.Append(form.Softwarename);
                    sb.Append("; Standort: ");
                    sb.Append(form.Standort);
                    sb.Append("; Systemkey: ");
                    sb.Append(form.Systemschluessel);

                    // The message box result returned here is discarded by the caller; only res
                    // from the key action is used.
                    return MetroMessageBox.Show(sb.ToString(), StringResourceLoader.Instance.FindString("registration"), MessageBoxButton.OK, icon, extraKeyActions: resetKeyAction.ToOneElementList());
                });

                return res;
            }
            finally
            {
                TraceHelper.ExitReturn(res);
            }
        }

        private static bool StatusToMessageBox(StatusResponse status, IRegForm rf)
        {
            TraceHelper.EnterArg(status, rf);
            string errorText = GetMessageTextFromStatus(status, rf, out bool isError);
            // No text means nothing to show, so no box appears and no reset is requested.
            if (errorText == null)
            {
                TraceHelper.ExitReturn("Status has not nessage!");
                return false;
            }

            // isError selects the error icon, otherwise the warning icon; the status enum value is
            // passed as the displayed code.
            bool res = ShowMessage(errorText, isError ? MessageBoxImage.Error : MessageBoxImage.Warning, (uint?)status?.Status, rf);

            if (status != null && status.Status == Status.Gueltig && status.Modules == null && rf.LastModules == null)
            {
                MetroMessageBox.Show(StringResourceLoader.Instance.FindString("registrationNoModulesLoadedDueToFirstStart"),
                    StringResourceLoader.Instance.FindString("registration"), MessageBoxButton.OK, MessageBoxImage.Asterisk, WindowStartupLocation.CenterOwner, true, true);
            }

            TraceHelper.ExitReturn(res);
            return res;
        }

        #endregion //Helper
    }
}
