using System;
using System.Globalization;
using System.Threading;
using System.Windows;

namespace TeamsWizard
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static SingleInstance SingleInstance;

        /// <summary>
        /// A later start hands its arguments to the first instance and ends; its MainWindow is still
        /// created by StartupUri, but does nothing when it is not the first instance.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SingleInstance = new SingleInstance("TeamsWizard");
            if (!SingleInstance.IsFirstInstance)
            {
                SingleInstance.SendArguments(e.Args);
                Shutdown(0);
            }
        }

        /// <summary>
        /// Sets the thread's culture and UI culture, e.g. "de-CH"; an empty name keeps the
        /// system's.
        /// </summary>
        public static void SelectCulture(string culture)
        {
            try
            {
                if (!string.IsNullOrEmpty(culture))
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
                }
            }
            catch (CultureNotFoundException ex)
            {
                Logger.Log(ex);
            }
        }
    }
}
