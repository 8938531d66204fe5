using System.Windows;
using System.Windows.Controls;
using de.BrileTia.Core;
using RegistrierungsCore = de.BrileTia.Registrierung;

namespace de.BrileTia.Registrierung.Metro
{
    /// <summary>
    /// The registration window: text boxes bound to a copy of the form. OK registers a form of the
    /// same Softwarename holding the entered values.
    /// </summary>
    class RegistrierungEingabe : Window
    {
        private readonly IRegForm form;

        public RegistrierungEingabe(IRegForm form)
        {
            this.form = form;
            this.NeueForm.CopyValuesToThis(form);
            this.DataContext = this.NeueForm;
            this.Title = StringResourceLoader.Instance.FindString("registration");
            this.SizeToContent = SizeToContent.WidthAndHeight;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            var panel = new StackPanel { Margin = new Thickness(12) };
            foreach (string name in new[] { "Firma", "Name", "Adresse", "PLZOrt", "Telefon", "EMail", "Kundennummer", "Standort" })
            {
                panel.Children.Add(new Label { Content = name });
                var box = new TextBox { MinWidth = 300 };
                box.SetBinding(TextBox.TextProperty, name);
                panel.Children.Add(box);
            }
            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 80, Margin = new Thickness(4) };
            ok.Click += (s, e) => this.Registrieren();
            var cancel = new Button { Content = "Abbrechen", IsCancel = true, MinWidth = 80, Margin = new Thickness(4) };
            panel.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Children = { ok, cancel } });
            this.Content = panel;
        }

        public NotifyRegFormData NeueForm { get; } = new NotifyRegFormData();

        public StatusResponse NeuerStatus { get; private set; }

        private void Registrieren()
        {
            IRegForm neu = RegistrierungsCore.Registrierung.GetRegform(this.form.Softwarename, false);
            neu.CopyValuesToThis(this.NeueForm);
            this.NeuerStatus = RegistrierungsCore.Registrierung.Registrieren(neu);
            this.DialogResult = true;
        }
    }
}
