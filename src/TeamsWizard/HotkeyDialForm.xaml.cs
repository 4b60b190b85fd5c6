using System.Windows;

namespace TeamsWizard
{
    /// <summary>
    /// Asks before the hotkey dialer calls: the number can be edited, Dial closes with
    /// DialogResult true, Cancel with false.
    /// </summary>
    public partial class HotkeyDialForm : Window
    {
        public HotkeyDialForm(string number)
        {
            InitializeComponent();
            txtNumber.Text = number;
        }

        public string NumberToDial
        {
            get { return txtNumber.Text; }
        }

        private void cmdDial_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
