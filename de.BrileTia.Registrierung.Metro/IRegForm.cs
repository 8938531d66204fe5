using System.Collections.Generic;

namespace de.BrileTia.Registrierung
{
    /// <summary>
    /// The values of a registration: those the customer enters, and those read off the machine.
    /// </summary>
    public interface IRegFormData
    {
        string Adresse { get; set; }
        long? DeviceID { get; set; }
        string EMail { get; set; }
        string Firma { get; set; }
        string IP { get; }
        uint Kundennummer { get; set; }
        bool LasReadResult { get; }
        List<string> LastModules { get; set; }
        int MaxTageOhneInternet { get; }
        string Name { get; set; }
        string PLZOrt { get; set; }
        bool RDPSession { get; }
        string RoherSystemschluessel { get; }
        string Softwarename { get; set; }
        string Standort { get; set; }
        string Systemschluessel { get; }
        int TageOhneInternet { get; set; }
        string Telefon { get; set; }
        string Username { get; }
        string Version { get; }

        void CopyValuesToThis(IRegFormData rf);
    }

    /// <summary>
    /// A registration that is kept on this machine.
    /// </summary>
    public interface IRegForm : IRegFormData
    {
        void Delete();

        string GetSettingDirectory();

        void Save();
    }
}
