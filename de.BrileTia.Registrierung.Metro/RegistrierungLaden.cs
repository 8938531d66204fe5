using System.Windows;
using System.Windows.Controls;
using de.BrileTia.Core;

namespace de.BrileTia.Registrierung.Metro
{
    /// <summary>
    /// Shown while the registration is checked.
    /// </summary>
    class RegistrierungLaden : Window
    {
        public RegistrierungLaden()
        {
            this.Title = StringResourceLoader.Instance.FindString("registration");
            this.Width = 300;
            this.SizeToContent = SizeToContent.Height;
            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Content = new ProgressBar { IsIndeterminate = true, Height = 20, Margin = new Thickness(12) };
        }
    }
}
