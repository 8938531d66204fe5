// Stand-in: the maker's service password is not shipped with this code, so this dialog accepts no
// entry. It asks for the password as the program does, and every entry is answered as wrong.
using System.Windows;
using System.Windows.Controls;

namespace de.BrileTia.UI.Dialogs
{
    public static class PasswortEingabeDialog
    {
        /// <summary>
        /// Asks for the service password: null when cancelled, false for a wrong password.
        /// </summary>
        public static bool? IsLSPassword()
        {
            bool? result = null;
            var window = new Window
            {
                Title = "Kennwort",
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 80, Margin = new Thickness(4) };
            ok.Click += (s, e) =>
            {
                result = false;
                window.Close();
            };
            var cancel = new Button { Content = "Abbrechen", IsCancel = true, MinWidth = 80, Margin = new Thickness(4) };
            window.Content = new StackPanel
            {
                Margin = new Thickness(12),
                Children =
                {
                    new Label { Content = "Kennwort:" },
                    new PasswordBox { MinWidth = 200 },
                    new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Children = { ok, cancel } }
                }
            };
            window.ShowDialog();
            return result;
        }
    }
}
