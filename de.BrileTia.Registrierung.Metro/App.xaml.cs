/*
 * Application subclass whose constructor adds no startup logic.
 */
using System.Windows;

namespace de.BrileTia.Registrierung.Metro
{
    class App : Application
    {
        public App()
        {

        }
    }
}
