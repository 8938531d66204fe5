using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using de.BrileTia.Core;

namespace de.BrileTia.Registrierung
{
    /// <summary>
    /// The registration of this machine for one Softwarename. The settable values are kept in a
    /// small ini file (key=value lines) in the settings directory; the others are read off the
    /// machine.
    /// </summary>
    public class Net45RegForm : IRegForm
    {
        private const string LetzteAntwort = "LetzteAntwort";

        private static string systemschluessel;

        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        /// <summary>
        /// With read, the values of an existing ini file are loaded and LasReadResult is set.
        /// </summary>
        public Net45RegForm(string softwarename, bool read)
        {
            this.Softwarename = softwarename;
            if (read && File.Exists(this.IniPath))
            {
                foreach (string line in File.ReadAllLines(this.IniPath))
                {
                    int separator = line.IndexOf('=');
                    if (separator > 0)
                    {
                        this.values[line.Substring(0, separator)] = line.Substring(separator + 1);
                    }
                }
                this.LasReadResult = true;
            }
        }

        /// <summary>
        /// A random salt for the system key, made on first use.
        /// </summary>
        public static string SaltFilePath
        {
            get
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "de.BrileTia.Registrierung", "Salt.bin");
                if (!File.Exists(path))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    var salt = new byte[32];
                    using (var random = RandomNumberGenerator.Create())
                    {
                        random.GetBytes(salt);
                    }
                    File.WriteAllBytes(path, salt);
                }
                return path;
            }
        }

        public string Adresse { get => Get(); set => Set(value); }

        public long? DeviceID { get => long.TryParse(Get(), out long id) ? id : (long?)null; set => Set(value?.ToString()); }

        public string EMail { get => Get(); set => Set(value); }

        public string Firma { get => Get(); set => Set(value); }

        public string IP => Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)?.ToString();

        public uint Kundennummer { get => uint.TryParse(Get(), out uint nummer) ? nummer : 0; set => Set(value.ToString()); }

        public bool LasReadResult { get; private set; }

        public List<string> LastModules
        {
            get => Get()?.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            set => Set(value == null ? null : String.Join("|", value));
        }

        /// <summary>
        /// The days the software may run without an answer of the registration server.
        /// </summary>
        public int MaxTageOhneInternet => 30;

        public string Name { get => Get(); set => Set(value); }

        public string PLZOrt { get => Get(); set => Set(value); }

        public bool RDPSession => Environment.GetEnvironmentVariable("SESSIONNAME")?.StartsWith("RDP") == true;

        public string RoherSystemschluessel => String.Join(";", Environment.MachineName, Environment.ProcessorCount, Environment.OSVersion, Environment.Is64BitOperatingSystem);

        public string Softwarename { get => Get(); set => Set(value); }

        public string Standort { get => Get(); set => Set(value); }

        /// <summary>
        /// SHA-256 of the salt and the raw key, as hex; kept until ClearCachedSystemKey.
        /// </summary>
        public string Systemschluessel
        {
            get
            {
                if (systemschluessel == null)
                {
                    byte[] data = File.ReadAllBytes(SaltFilePath).Concat(Encoding.UTF8.GetBytes(this.RoherSystemschluessel)).ToArray();
                    using (var sha = SHA256.Create())
                    {
                        systemschluessel = BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "");
                    }
                }
                return systemschluessel;
            }
        }

        /// <summary>
        /// Kept as the date of the last answer of the server; 0 when there was none yet.
        /// </summary>
        public int TageOhneInternet
        {
            get => DateTime.TryParseExact(Get(LetzteAntwort), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime datum) ? (DateTime.Today - datum).Days : 0;
            set => Set(DateTime.Today.AddDays(-value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), LetzteAntwort);
        }

        public string Telefon { get => Get(); set => Set(value); }

        public string Username => Environment.UserName;

        public string Version => Assembly.GetEntryAssembly()?.GetName().Version.ToString();

        private string IniPath => Path.Combine(this.GetSettingDirectory(), "Registrierung.ini");

        public static void ClearCachedSystemKey()
        {
            systemschluessel = null;
        }

        public void CopyValuesToThis(IRegFormData rf)
        {
            this.UpdateProperties<IRegFormData>(rf);
        }

        public void Delete()
        {
            File.Delete(this.IniPath);
            this.LasReadResult = false;
        }

        public string GetSettingDirectory()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), this.Softwarename);
            Directory.CreateDirectory(path);
            return path;
        }

        public void Save()
        {
            File.WriteAllLines(this.IniPath, this.values.Select(kvp => kvp.Key + "=" + kvp.Value));
            this.LasReadResult = true;
        }

        private string Get([CallerMemberName] string key = null)
        {
            this.values.TryGetValue(key, out string value);
            return value;
        }

        private void Set(string value, [CallerMemberName] string key = null)
        {
            if (value == null)
            {
                this.values.Remove(key);
            }
            else
            {
                this.values[key] = value;
            }
        }
    }
}
