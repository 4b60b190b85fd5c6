using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace TeamsWizard
{
    /// <summary>
    /// The balloon shown from the tray icon when CustomBalloon is set.
    /// </summary>
    public partial class CustomBalloon : UserControl
    {
        private System.Drawing.Icon pBalloonIcon;

        public CustomBalloon()
        {
            InitializeComponent();
        }

        public string BalloonTitle
        {
            get { return txtTitle.Text; }
            set { txtTitle.Text = value; }
        }

        public string BalloonText
        {
            get { return txtText.Text; }
            set { txtText.Text = value; }
        }

        public System.Drawing.Icon BalloonIcon
        {
            get { return pBalloonIcon; }
            set
            {
                pBalloonIcon = value;
                // Converts the icon's whole area (Int32Rect.Empty) to a WPF bitmap. The Icon
                // itself is kept so the getter returns it.
                imgIcon.Source = Imaging.CreateBitmapSourceFromHIcon(value.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
        }
    }
}
