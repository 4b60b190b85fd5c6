/*
 * Runs the hidden tray window of the first application instance, which watches Teams for incoming
 * calls and offers a hotkey that dials the selected number. The constructor loads the shared
 * config, registers the hotkey through ActivateConfig and starts connectThread, which runs
 * ConnectTeams to find the Teams process and subscribe to its incoming-call events. Each call is
 * looked up in GetAddress on the Automation callback thread, and the result goes back through the
 * captured dispatcher to showBalloon on the UI thread. The hotkey path copies the selection with
 * simulated Ctrl+C, cleans it with NormalizeNumber, may ask for confirmation, and starts Teams
 * with a tel: argument. ActivateConfig and DeactivateConfig must run in pairs around any change of
 * settings.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Runtime.InteropServices;

using System.Web;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows.Interop;
using System.Windows.Media;

using Microsoft.Win32;
using System.Windows.Threading;

namespace TeamsWizard
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>

    public partial class MainWindow : Window
    {

        /// <summary>
        /// Values for the dwFlags argument of keybd_event; KEYEVENTF_KEYUP turns a press into a
        /// release.
        /// </summary>
        public const uint KEYEVENTF_EXTENDEDKEY = 0x0001;
        public const uint KEYEVENTF_KEYUP = 0x0002;
        /// <summary>
        /// Virtual key codes that HotKey_Pressed uses to fake a Ctrl+C in whatever window has the
        /// focus.
        /// </summary>
        public const int VK_CONTROL = 0x11; //Control key code 
        public const int VK_C = 0x43; //C key code

        /// <summary>
        /// Captured on the UI thread in the constructor, so that code running on connectThread, the
        /// Automation callback or the thread pool can post work back to the UI thread.
        /// </summary>
        private System.Windows.Threading.Dispatcher dispatcher;
        /// <summary>
        /// Loaded once in the constructor and read by every handler, including ConnectTeams on
        /// connectThread.
        /// </summary>
        private Configuration config;
        /// <summary>
        /// Set only by ActivateConfig and only when EnableHotkeyDialer is on; DeactivateConfig
        /// removes the handler and disposes it.
        /// </summary>
        private Hotkey.HotKey DialHotkey;
        /// <summary>
        /// Runs the endless ConnectTeams loop; Application_Exit aborts it.
        /// </summary>
        private Thread connectThread;

        /// <summary>
        /// Win32 functions that SetForegroundWindowEx uses to bring the hotkey dialog in front of
        /// the window that currently has the focus.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hwnd);
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        private static extern IntPtr GetWindowThreadProcessId(IntPtr hWnd, IntPtr ProcessId);
        [DllImport("user32.dll")]
        private static extern IntPtr AttachThreadInput(IntPtr idAttach, IntPtr idAttachTo, bool fAttach);
        [DllImport("user32.dll")]
        private static extern IntPtr GetFocus();

        /// <summary>
        /// Sends one raw key event; the scan code comes from MapVirtualKey with map type 0, which
        /// turns a virtual key code into a scan code.
        /// </summary>
        [DllImport("user32.dll")]
        static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo);

        [DllImport("user32.dll")]
        static extern uint MapVirtualKey(uint uCode, uint uMapType);

        /// <summary>
        /// All setup happens only in the first instance; any other instance gets no components,
        /// config, hotkey or watcher thread. Exceptions are logged and not rethrown, so the window
        /// is still created.
        /// </summary>
        public MainWindow()
        {
            try
            {
                // is first instance
                if (App.SingleInstance.IsFirstInstance)
                {
                    // single instance message is receive, handle it with own function
                    App.SingleInstance.ArgumentsReceived += new EventHandler<GenericEventArgs<string>>(SingleInstanceParameter);
                    // make sure the icon is hidden on closing that first instance
                    Application.Current.Exit += new ExitEventHandler(Application_Exit);

                    // currentThread Culture=culture;
                    Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
                    // Assign Dispatcher
                    dispatcher = Dispatcher.CurrentDispatcher;
                    // Load configuration
                    config = new TeamsWizard.Configuration();
                    // Set before the first log lines so that even the startup entries follow the
                    // DebugLogging setting.
                    Logger.LoggingEnabled = config.DebugLogging.Value;
                    Logger.Log("****************************************************************************");
                    Logger.Log("Teams Wizard Version " + config.Version + " " + config.Platform + "Bit started");
                    // Activate configuration
                    ActivateConfig();

                    // Create Buttons
                    this.InitializeComponent();
                    // Watch Teams for incoming calls
                    connectThread = new Thread(ConnectTeams);
                    // A background thread does not keep the process alive, so the app can end
                    // while ConnectTeams is blocked in WaitForExit or Sleep.
                    connectThread.IsBackground = true;
                    connectThread.Start();

                    // Clears the check mark of each checkable menu item at startup. The exact type
                    // test skips separators and any class derived from MenuItem.
                    foreach (UIElement element in contextMenu.Items)
                    {
                        if (element.GetType() == typeof(MenuItem))
                        {
                            MenuItem item = (MenuItem)element;
                            if (item.IsCheckable)
                            {
                                item.IsChecked = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.ToString());
            }
        }

        /// <summary>
        /// Hiding is queued at ContextIdle priority, so it runs only after loading and the first
        /// render are done and the window never stays visible; the tray icon and hotkey keep
        /// working while it is hidden.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Log("Event: Main window loaded received.");
                this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        this.Hide();
                        Logger.Log("Event: Main window hidden.");
                    }), System.Windows.Threading.DispatcherPriority.ContextIdle, null);
                Logger.Log("Event: Main window loaded processed.");
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString());
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                Logger.Log("Event: Window Closing received.");
                // The icon is hidden first and then disposed on its own dispatcher thread, so it
                // does not stay in the notification area after the window closes.
                if (TeamsWizardNotifyIcon != null)
                {
                    TeamsWizardNotifyIcon.Visibility = System.Windows.Visibility.Hidden;
                    TeamsWizardNotifyIcon.Dispatcher.Invoke((Action)(() =>
                        {
                            TeamsWizardNotifyIcon.Dispose();
                        }));
                }
                Logger.Log("Event: Window Closing processed.");
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString());
            }
        }

        /// <summary>
        /// Hides the window again after it renders, as a second guard next to the deferred hide in
        /// Window_Loaded.
        /// </summary>
        private void Content_Rendered(object sender, EventArgs e)
        {
            try
            {
                Logger.Log("Event: Content rendered received.");
                this.Hide();
                Logger.Log("Event: Content rendered processed.");
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString());
            }
        }

        /// <summary>
        /// Unsubscribes itself after running once; aborting connectThread ends the watch on Teams
        /// and the UI Automation subscription with it.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            try
            {
                // The hotkey is released before the watcher thread is aborted; an exception from
                // either step is logged and skips the rest, including the unsubscribe.
                DeactivateConfig();
                connectThread.Abort();
                Application.Current.Exit -= new ExitEventHandler(Application_Exit);
            }
            catch (SystemException ex)
            {
                Logger.Log(ex.ToString());
            }
        }

        private void cmdCloseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Shutdown raises Application.Exit, so Application_Exit still releases the hotkey
                // and stops connectThread.
                Application.Current.Shutdown(0);
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        private void contextMenu_Opened(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Log("Context menu opened");

                // Read on every opening, so changed HideMenuConfig or HideMenuExit values take
                // effect the next time the menu opens.
                this.mnuConfig.Visibility = config.HideMenuConfig.Value ? Visibility.Collapsed : Visibility.Visible;
                this.mnuExit.Visibility = config.HideMenuExit.Value ? Visibility.Collapsed : Visibility.Visible;
            }
            catch (Exception ex)
            {
                Logger.Log("OpenContextMenu: " + ex.ToString());
            }
        }

        private void mnuExit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closing the main window first runs Window_Closing, which removes the tray icon
                // before the application shuts down.
                Application.Current.MainWindow.Close();
                Application.Current.Shutdown(0);
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString());
            }
        }

        private void mnuTest_Click(object sender, RoutedEventArgs e)
        {
        }

        private void mnuAbout_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AboutForm a = new AboutForm(this);
                a.ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        private void mnuConfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The hotkey is released while the modal config dialog is open, and ActivateConfig
                // then reads the settings from config again to set up culture and hotkey.
                DeactivateConfig();
                ConfigForm c = new ConfigForm();
                c.ShowDialog();
                ActivateConfig();
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }
        /// <summary>
        /// Lets SetForegroundWindowEx be started with BeginInvoke on a thread-pool thread while
        /// ShowDialog blocks the UI thread.
        /// </summary>
        private delegate bool SetForegroundWindowExDelegate(Window window);

        private void HotKey_Pressed(object sender, EventArgs e)
        {
            try
            {
                Logger.Log("Dial Hotkey pressed!");
                string strNumber;
                string normalizedNumber = string.Empty;
                // Emptied first so that text already on the clipboard is not mistaken for the
                // current selection.
                Clipboard.Clear();
                Logger.Log("Clipboard cleared.");
                Thread.Sleep(100); //Pause, so that the key is not recognized as ctrl+c+c
                // Makes up to five copy attempts and stops at the first one that yields a
                // non-empty normalized number or when the prompt is cancelled. Each attempt sends
                // Ctrl+C twice, once as raw key events and once through SendKeys.
                for (int intCounter = 0; intCounter < 5; intCounter++)
                {

                    keybd_event(VK_CONTROL, (byte)MapVirtualKey(VK_CONTROL, 0), 0, 0);
                    keybd_event(VK_C, (byte)MapVirtualKey(VK_C, 0), 0, 0);
                    // Releases C and then Control, the reverse of the press order, so no key stays
                    // logically held down.
                    keybd_event(VK_C, (byte)(MapVirtualKey(VK_C, 0) | 0x80), KEYEVENTF_KEYUP, 0);
                    keybd_event(VK_CONTROL, (byte)(MapVirtualKey(VK_CONTROL, 0) | 0x80), KEYEVENTF_KEYUP, 0);
                    Thread.Sleep(100);

                    System.Windows.Forms.SendKeys.SendWait("^c");
                    Logger.Log("Control+C sent.");

                    Logger.Log("Wait post Ctrl+C, check clipboard contains Text.");
                    Thread.Sleep(100);
                    try
                    {
                        // An exception inside one attempt is logged and the loop goes on to the
                        // next attempt.
                        if (Clipboard.ContainsText(TextDataFormat.Text))
                        {
                            Logger.Log("Clipboard contains Text");
                            strNumber = Clipboard.GetText(TextDataFormat.Text);

                            Logger.Log("Read text:" + strNumber);
                            if (strNumber != string.Empty)
                            {
                                Logger.Log(intCounter + ":" + strNumber);
                                normalizedNumber = NormalizeNumber(strNumber);
                                // NormalizeNumber returns an empty string for text with no digits
                                // or plus sign, so copied plain words lead to another attempt
                                // instead of a dial.
                                if (!string.IsNullOrEmpty(normalizedNumber))
                                {
                                    Logger.Log("Normalized number: " + normalizedNumber);
                                    // When prompting is on, the dialog can edit the number.
                                    // SetForegroundWindowEx is started asynchronously before
                                    // ShowDialog, because ShowDialog blocks until the dialog
                                    // closes.
                                    if (config.HotKeyDialPrompt.Value)
                                    {
                                        Logger.Log("Open Hotkey Dialog: " + normalizedNumber);
                                        HotkeyDialForm HotkeyWindow = new HotkeyDialForm(normalizedNumber);
                                        SetForegroundWindowExDelegate DSetForegroundWindowEx = new SetForegroundWindowExDelegate(SetForegroundWindowEx);
                                        DSetForegroundWindowEx.BeginInvoke(HotkeyWindow, null, null);
                                        HotkeyWindow.ShowDialog();
                                        // Cancelling ends the loop without dialing; otherwise the
                                        // number from the dialog replaces the normalized one.
                                        if (HotkeyWindow.DialogResult == false)
                                        {
                                            Logger.Log("Hotkey Dialog: Cancel");
                                            break;
                                        }
                                        else {
                                            normalizedNumber = HotkeyWindow.NumberToDial;
                                            HotkeyWindow = null;
                                            Logger.Log("Hotkey Dialog: Dial " + normalizedNumber);
                                        }
                                    }
                                    Logger.Log("Hotkey Dialer: Create conversation " + normalizedNumber);
                                    // Dialing ends the loop, so one key press starts at most one
                                    // call.
                                    CreateConversation(normalizedNumber);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            Logger.Log("Clipboard contains no text");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("Exception: " + ex.ToString());
                    }
                    // Gives the target application time between attempts.
                    Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString());
            }
        }
        /// <summary>
        /// Tries each configured lookup pattern in order and returns the first address found. A
        /// pattern is colon-separated: datasource number, match regex, an optional cut-digit count
        /// (else ContactLookupCutDigits) and an optional replacement (else "$0", the whole match).
        /// With no match or no hit, the Address created here is returned. An exception is logged
        /// and ends the search, returning the last result.
        /// </summary>
        private Address GetAddress(string strNumber)
        {
            Address curAddress = new Address();
            int intCutDigits = 0;
            try
            {
                ContactLookup curCLT = null;
                foreach (string strPattern in config.ContactLookupPatterns.Value)
                {
                    // Splits only on colons followed by an even number of double quotes, that is,
                    // colons outside quotes. For 3:"^(\d{3}):(\d+)$":0 the fields are 3, the
                    // quoted regex with its inner colon, and 0.
                    string[] patternParams = Regex.Split(strPattern, "\\:(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
                    for (int i = 0; i <= patternParams.Length - 1; i++)
                    {
                        // Removes the surrounding quotes by dropping the first and last character.
                        // An empty field makes Substring throw, which the catch below turns into
                        // the end of the whole lookup.
                        if (patternParams[i].Substring(0, 1) == "\"")
                        {
                            patternParams[i] = patternParams[i].Substring(1, patternParams[i].Length - 2);
                        }
                    }

                    // A non-numeric datasource field throws FormatException, which is caught
                    // below. The enum cast does not check range, so unknown numbers reach the
                    // default case.
                    ContactLookup.DatasourceType dsType = (ContactLookup.DatasourceType)Convert.ToInt32(patternParams[0]);
                    string strMatchNumber = patternParams[1];
                    string strReplaceNumber = "$0";

                    if (patternParams.Length < 3)
                    {
                        intCutDigits = config.ContactLookupCutDigits.Value;
                    }
                    else
                    {
                        intCutDigits = Convert.ToInt32(patternParams[2]);
                    }
                    if (patternParams.Length > 3)
                    {
                        strReplaceNumber = patternParams[3];
                    }

                    // Built anew for each pattern on each call; it matches anywhere in the number
                    // unless the pattern itself is anchored.
                    Regex r = new Regex(strMatchNumber);
                    if (r.IsMatch(strNumber))
                    {
                        // A pattern whose datasource number is outside these seven cases is
                        // skipped.
                        switch (dsType)
                        {
                            case ContactLookup.DatasourceType.TelSearchCH:
                                curCLT = new ContactLookupWeb(config.ContactLookupTelsearchAPIKey.Value);
                                break;
                            case ContactLookup.DatasourceType.KlicktelDE:
                                curCLT = new ContactLookupKlicktel(config.ContactLookupKlicktelAPIKey.Value);
                                break;
                            case ContactLookup.DatasourceType.LDAP:
                                curCLT = new ContactLookupLDAP(config.ContactLookupLDAPServer.Value, config.ContactLookupLDAPServerPort.Value, config.ContactLookupLDAPBaseDN.Value, config.ContactLookupLDAPUser.Value, config.ContactLookupLDAPPassword.Value, config.ContactLookupLDAPFilter.Value);
                                break;
                            case ContactLookup.DatasourceType.TwixTel:
                                curCLT = new ContactLookupTwixtel(config.ContactLookupTwixTelPath.Value);
                                break;
                            case ContactLookup.DatasourceType.ETVInside:
                                curCLT = new ContactLookupETVInside(config.ContactLookupETVInsideUser.Value, config.ContactLookupETVInsidePassword.Value);
                                break;
                            case ContactLookup.DatasourceType.REST:
                                // Picks the REST authentication by which settings are filled: a
                                // bearer token first, then user and password, else no credentials.
                                if (!string.IsNullOrEmpty(config.ContactLookupRESTBearerToken.Value))
                                {
                                    curCLT = new ContactLookupREST(config.ContactLookupRESTURL.Value, config.ContactLookupRESTBearerToken.Value);
                                }
                                else if (!string.IsNullOrEmpty(config.ContactLookupRESTUser.Value))
                                {
                                    curCLT = new ContactLookupREST(config.ContactLookupRESTURL.Value, config.ContactLookupRESTUser.Value, config.ContactLookupRESTPassword.Value);
                                }
                                else
                                {
                                    curCLT = new ContactLookupREST(config.ContactLookupRESTURL.Value);
                                }
                                break;
                            case ContactLookup.DatasourceType.ExternalApp:
                                curCLT = new ContactLookupExternalApp(config.ContactLookupExternalAppPath.Value, config.ContactLookupExternalAppArguments.Value, config.ContactLookupExternalAppTimeout.Value, config.DebugLogging.Value);
                                break;
                            default:
                                // Inside the switch, continue moves the foreach on to the next
                                // pattern without searching.
                                continue;
                        }
                        // Every match is replaced. With the default "$0" the number stays as it
                        // is; with pattern ^\+41 and replacement 0, +41441234567 becomes
                        // 0441234567.
                        string strReplacedNumber = r.Replace(strNumber, strReplaceNumber);
                        curAddress = curCLT.Search(strReplacedNumber, intCutDigits);
                        // The first datasource that finds the number wins and later patterns are
                        // not tried.
                        if (curAddress.IsFound)
                        {
                            break;
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                Logger.Log("Exception: " + ex.ToString());
            }
            return curAddress;
        }
        /// <summary>
        /// Runs on connectThread: finds the Teams client (new Teams "ms-teams" is version 2, classic
        /// "Teams" with a main window version 1), listens to it for incoming calls until the
        /// process ends, then looks again every few seconds.
        /// </summary>
        private void ConnectTeams()
        {
            while (true)
            {
                try
                {
                    // Passed to Automation: 1 when debug logging is on, else 0.
                    int debugLevel = config.DebugLogging.Value ? 1 : 0;
                    Automation automation = null;
                    // New Teams is looked for first. Only a classic Teams process with a main
                    // window counts, and its handle is given to Automation, while version 2 is
                    // located by the window title.
                    Process teams = Process.GetProcessesByName("ms-teams").FirstOrDefault();
                    if (teams != null)
                    {
                        automation = new Automation(teams.Id, "Microsoft Teams", 2, debugLevel);
                    }
                    else
                    {
                        teams = Process.GetProcessesByName("Teams").FirstOrDefault(p => p.MainWindowHandle != IntPtr.Zero);
                        if (teams != null)
                        {
                            automation = new Automation(teams.Id, teams.MainWindowHandle, 1, debugLevel);
                        }
                    }
                    if (automation != null)
                    {
                        Logger.Log("Teams connected: process " + teams.Id);
                        automation.OnIncomingCall += new EventHandler<IncomingCallEventArgs>(Automation_OnIncomingCall);
                        // Blocks this thread for the whole Teams session; the Automation object is
                        // disposed only after the process exits.
                        teams.WaitForExit();
                        automation.Dispose();
                        Logger.Log("Teams ended: process " + teams.Id);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                }
                // Also runs after an exception or when no Teams process was found, so there is one
                // connection attempt every five seconds.
                Thread.Sleep(5000);
            }
        }

        /// <summary>
        /// Raised on a UI Automation thread: looks the caller up there and shows who calls on the
        /// UI thread.
        /// </summary>
        private void Automation_OnIncomingCall(object sender, IncomingCallEventArgs e)
        {
            try
            {
                Address address = GetAddress(e.phoneNumber);
                // Uses the organisation for organization entries or when first name and name are
                // both blank, else the trimmed full name; Firstname empty and Name Smith gives
                // Smith.
                string title = address.Type == Address.AddressType.Organization || string.IsNullOrWhiteSpace(address.Firstname + address.Name) ? address.Organisation : (address.Firstname + " " + address.Name).Trim();
                // Falls back to the bare number when nothing was found or the chosen title is
                // empty.
                if (!address.IsFound || string.IsNullOrEmpty(title))
                {
                    title = e.phoneNumber;
                }
                string[] lines = { e.phoneNumber, address.AddressLine1, (address.ZIP + " " + address.City).Trim(), address.DataSource };
                // Drops empty lines; without ZIP and City the third entry trims to an empty string
                // and is skipped.
                string text = string.Join(Environment.NewLine, lines.Where(line => !string.IsNullOrEmpty(line)));
                // The tray icon belongs to the UI thread, so the balloon is posted there instead
                // of being shown on the Automation thread.
                dispatcher.BeginInvoke((Action)(() => showBalloon(title, text, SystemIcons.Information)));
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        private void showBalloon(string title, string content, System.Drawing.Icon icon)
        {
            try
            {
                // CustomBalloon picks a WPF popup that slides in for CustomBalloonDisplayTime;
                // otherwise a standard notification is shown with the icon's handle.
                if (config.CustomBalloon.Value)
                {
                    TeamsWizardNotifyIcon.Icon = icon;
                    CustomBalloon balloon = new CustomBalloon();
                    balloon.BalloonTitle = title;
                    balloon.BalloonText = content;
                    balloon.BalloonIcon = icon;
                    TeamsWizardNotifyIcon.ShowCustomBalloon(balloon, PopupAnimation.Slide, config.CustomBalloonDisplayTime.Value);
                }
                else {
                    TeamsWizardNotifyIcon.Icon = icon;
                    TeamsWizardNotifyIcon.ShowNotification(title, content, customIconHandle: icon.Handle, largeIcon: false);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        private string NormalizeNumber(string input)
        {
            string output = input;
            try
            {
                string strSuffix = config.HotKeyDialCountryCode;
                // Keeps only digits, '+', '(' and ')'.
                output = Regex.Replace(output, @"[^\d\+\(\)]", "");
                // A leading bracketed prefix is unwrapped: (044)123 becomes 044123.
                output = Regex.Replace(output, @"^\((\d*)\)(\d*)", "$1$2");
                // An international 00 prefix becomes a plus sign before the single-zero rule below
                // can match it.
                output = Regex.Replace(output, @"^00", "+");
                // One leading 0 is replaced by the configured HotKeyDialCountryCode.
                output = Regex.Replace(output, @"^0", strSuffix);
                // A bracketed part later in the number loses its brackets and leading zeros:
                // +41(0)44123 becomes +4144123.
                output = Regex.Replace(output, @"(.*)\([0]*(\d*)\)(.*)", "$1$2$3");
                // Collapses repeated plus signs that the earlier steps may have produced.
                output = Regex.Replace(output, @"\++", "+");
                // Keeps only a leading plus or digit followed by digits and cuts the rest, so
                // 123+456 becomes 123; text without these characters ends up empty.
                output = Regex.Replace(output, @"(^[\+\d]\d*).*", "$1");
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString());
            }
            return output;
        }

        private void ActivateConfig()
        {
            try
            {
                // The culture is applied first so that later UI uses the configured language.
                App.SelectCulture(config.CultureInfo.Value);
                if (config.EnableHotkeyDialer.Value)
                {
                    // The hotkey is bound to this window, and only when the dialer is enabled.
                    DialHotkey = new Hotkey.HotKey(config.HotKeyDialModifier.Value, config.HotKeyDialKey.Value, this);
                    DialHotkey.HotKeyPressed += new Hotkey.HotKeyPressedEvent(HotKey_Pressed);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception:" + ex.ToString());
            }
        }
        private void DeactivateConfig()
        {
            try
            {
                // Relies on EnableHotkeyDialer still holding the value it had when ActivateConfig
                // ran, because that flag decides whether DialHotkey exists.
                if (config.EnableHotkeyDialer.Value)
                {
                    DialHotkey.HotKeyPressed -= new Hotkey.HotKeyPressedEvent(HotKey_Pressed);
                    DialHotkey.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.ToString());
            }
        }

        private void SingleInstanceParameter(object sender, GenericEventArgs<string> e)
        {
            try
            {
                // Arguments passed on by later instances are only logged.
                string command = e.Data;
                Logger.Log("URL Handler: " + command);
            }
            catch (Exception ex)
            {
                Logger.Log("URL Handler: Exception: " + ex.ToString());
            }
        }
        private bool CreateConversation(string strPhoneNumber)
        {
            bool retVal = false;
            try
            {
                // Start Teams Conversation
                string strCMD = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Microsoft\Teams\current\Teams.exe";
                // The number is passed as a tel: argument to Teams.exe under the user's local
                // application data folder.
                string strArguments = "tel:" + strPhoneNumber;
                Logger.Log("Create Conversation: " + strCMD + " Arguments: " + strArguments);
                System.Diagnostics.Process.Start(strCMD, strArguments);

                // True means only that the process was started; any exception, such as a missing
                // executable, is logged and gives false.
                retVal = true;
            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.ToString());
            }
            return retVal;
        }

        private bool SetForegroundWindowEx(Window window)
        {
            // Gives ShowDialog time on the UI thread to create the dialog's window handle before
            // it is looked up.
            Thread.Sleep(100);
            bool bolResult = false;
            try
            {
                IntPtr lThreadForeWin, lThreadWindow;
                // Posted to the UI thread because the window and its WindowInteropHelper belong to
                // that thread.
                dispatcher.BeginInvoke((Action)(() =>
                {

                    IntPtr lWindow = new WindowInteropHelper(window).Handle;
                    // With a zero second argument, GetWindowThreadProcessId returns only the
                    // thread id that owns the window.
                    lThreadWindow = GetWindowThreadProcessId(lWindow, IntPtr.Zero);
                    lThreadForeWin = GetWindowThreadProcessId(GetForegroundWindow(), IntPtr.Zero);
                    Logger.Log("SetForegroundWindowsEx: Handlers: " + lThreadWindow.ToString() + ":" + lThreadForeWin.ToString());
                    if (lThreadWindow == lThreadForeWin)
                    {
                        bolResult = SetForegroundWindow(lWindow);
                    }
                    else
                    {
                        // If the foreground window belongs to another thread, its input is
                        // attached to the dialog's thread so that SetForegroundWindow is allowed,
                        // then detached again.
                        AttachThreadInput(lThreadForeWin, lThreadWindow, true);
                        bolResult = SetForegroundWindow(lWindow);
                        AttachThreadInput(lThreadForeWin, lThreadWindow, false);
                    }
                    Logger.Log("SetForegroundWindowsEx: " + bolResult.ToString());
                }));
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            return bolResult;
        }

    }
}
