/*
 * Bindable registration form data: it implements IRegFormData on top of NotifyBase so that a WPF
 * view can edit the customer fields and be notified of each change. The editable text and number
 * properties keep their values in backing fields and call RaisePropertyChanged after each store.
 * DeviceID and LastModules are plain auto-properties without notification. The system-related
 * members (IP, keys, user, version, read result, session and day limit) are read-only and return
 * fixed null, false or 0 here. CopyValuesToThis fills this object from another IRegFormData.
 */
using System;
using System.Collections.Generic;
using de.BrileTia.Core;
using de.BrileTia.Core.UI;

namespace de.BrileTia.Registrierung.Metro
{
    class NotifyRegFormData : NotifyBase, IRegFormData
    {
        private string _Adresse;
        private string _EMail;
        private string _Firma;
        private uint _Kundennummer;
        private string _Name;
        private string _PLZOrt;
        private string _Softwarename;
        private string _Standort;
        private int _TageOhneInternet;
        private string _Telefon;

        public string Adresse
        {
            get { return _Adresse; }
            set { _Adresse = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Auto-property, so assigning it raises no change notification, unlike the fields above.
        /// </summary>
        public long? DeviceID { get; set; }

        public string EMail
        {
            get { return _EMail; }
            set { _EMail = value; RaisePropertyChanged(); }
        }

        public string Firma
        {
            get { return _Firma; }
            set { _Firma = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Always null in this class, as are RoherSystemschluessel, Systemschluessel, Username and
        /// Version below.
        /// </summary>
        public string IP
        {
            get { return null; }
        }

        public uint Kundennummer
        {
            get { return _Kundennummer; }
            set { _Kundennummer = value; RaisePropertyChanged(); }
        }

        public bool LasReadResult
        {
            get { return false; }
        }

        public List<string> LastModules { get; set; }

        /// <summary>
        /// Fixed at 0, so a caller computing MaxTageOhneInternet - TageOhneInternet on this object
        /// gets the negative of TageOhneInternet.
        /// </summary>
        public int MaxTageOhneInternet
        {
            get { return 0; }
        }

        public string Name
        {
            get { return _Name; }
            set { _Name = value; RaisePropertyChanged(); }
        }

        public string PLZOrt
        {
            get { return _PLZOrt; }
            set { _PLZOrt = value; RaisePropertyChanged(); }
        }

        public bool RDPSession
        {
            get { return false; }
        }

        public string RoherSystemschluessel
        {
            get { return null; }
        }

        public string Softwarename
        {
            get { return _Softwarename; }
            set { _Softwarename = value; RaisePropertyChanged(); }
        }

        public string Standort
        {
            get { return _Standort; }
            set { _Standort = value; RaisePropertyChanged(); }
        }

        public string Systemschluessel
        {
            get { return null; }
        }

        public int TageOhneInternet
        {
            get { return _TageOhneInternet; }
            set { _TageOhneInternet = value; RaisePropertyChanged(); }
        }

        public string Telefon
        {
            get { return _Telefon; }
            set { _Telefon = value; RaisePropertyChanged(); }
        }

        public string Username
        {
            get { return null; }
        }

        public string Version
        {
            get { return null; }
        }

        /// <summary>
        /// Delegates to the UpdateProperties helper of the core library with IRegFormData as the
        /// type argument, so callers can pass any implementation of the interface.
        /// </summary>
        public void CopyValuesToThis(IRegFormData rf)
        {
            this.UpdateProperties<IRegFormData>(rf);
        }
    }
}
