/*
 * Declares each setting as a ConfigValue field with its registry value name and default, and
 * exposes a few derived values. ConfigForm finds the settings by reflection over every instance
 * field of a ConfigValue type, public or private, so a new field here also becomes a row in that
 * grid. IsLicensed ties two settings together: every configured SIP domain must appear in the
 * domain list decrypted from LicenseKey.
 */
using System;
using System.Linq;
using System.Reflection;

namespace TeamsWizard
{
    /// <summary>
    /// Every setting of the program; the registry value name is the member name. Each Value is read
    /// from the registry when it is asked for, so a new Configuration is cheap and never stale.
    /// </summary>
    public class Configuration
    {
        #region Settings
        public readonly ConfigValue<bool> DebugLogging = new ConfigValue<bool>("DebugLogging", false);
        public readonly ConfigValue<bool> HideMenuConfig = new ConfigValue<bool>("HideMenuConfig", false);
        public readonly ConfigValue<bool> HideMenuExit = new ConfigValue<bool>("HideMenuExit", false);
        /// <summary>
        /// A culture name such as "de-CH"; App.SelectCulture leaves the system culture in place
        /// when given an empty name, as with this default.
        /// </summary>
        public readonly ConfigValue<string> CultureInfo = new ConfigValue<string>("CultureInfo", "");

        public readonly ConfigValue<bool> EnableHotkeyDialer = new ConfigValue<bool>("EnableHotkeyDialer", true);
        public readonly ConfigValue<bool> HotKeyDialPrompt = new ConfigValue<bool>("HotKeyDialPrompt", true);
        /// <summary>
        /// Win32 MOD_ flags: Alt 1, Ctrl 2, Shift 4, Win 8; the default is Ctrl+Shift.
        /// </summary>
        public readonly ConfigValue<int> HotKeyDialModifier = new ConfigValue<int>("HotKeyDialModifier", 6);
        /// <summary>
        /// Virtual-key code; the default is D.
        /// </summary>
        public readonly ConfigValue<int> HotKeyDialKey = new ConfigValue<int>("HotKeyDialKey", 0x44);
        /// <summary>
        /// Private and read through HotKeyDialCountryCode below; ConfigForm still lists it because
        /// it reflects over non-public fields too and strips the leading "p", so the row is named
        /// HotKeyDialCountryCode.
        /// </summary>
        private readonly ConfigValue<string> pHotKeyDialCountryCode = new ConfigValue<string>("HotKeyDialCountryCode", "+41");

        public readonly ConfigValue<bool> CustomBalloon = new ConfigValue<bool>("CustomBalloon", false);
        public readonly ConfigValue<int> CustomBalloonDisplayTime = new ConfigValue<int>("CustomBalloonDisplayTime", 10000);

        /// <summary>
        /// "type:regex[:cutDigits[:replacement]]", see MainWindow.GetAddress.
        /// </summary>
        public readonly ConfigValue<string[]> ContactLookupPatterns = new ConfigValue<string[]>("ContactLookupPatterns", new string[0]);
        /// <summary>
        /// Used as a ContactLookup cutDigits, 0 means a single try with the full number, and each
        /// extra digit adds one try with one more trailing digit dropped.
        /// </summary>
        public readonly ConfigValue<int> ContactLookupCutDigits = new ConfigValue<int>("ContactLookupCutDigits", 0);
        public readonly ConfigValue<string> ContactLookupTelsearchAPIKey = new ConfigValue<string>("ContactLookupTelsearchAPIKey", "");
        /// <summary>
        /// ContactLookupWeb reads this once per instance, in its field initialiser, and appends
        /// "?was=&lt;number&gt;&amp;key=&lt;key&gt;"; a changed value reaches only instances
        /// created afterwards.
        /// </summary>
        public readonly ConfigValue<string> ContactLookupTelsearchURL = new ConfigValue<string>("ContactLookupTelsearchURL", "https://tel.search.ch/api/");
        public readonly ConfigValue<string> ContactLookupKlicktelAPIKey = new ConfigValue<string>("ContactLookupKlicktelAPIKey", "");
        /// <summary>
        /// ContactLookupKlicktel reads this once per instance and appends
        /// "?key=&lt;key&gt;&amp;number=&lt;number&gt;"; a changed value reaches only instances
        /// created afterwards.
        /// </summary>
        public readonly ConfigValue<string> ContactLookupKlicktelURL = new ConfigValue<string>("ContactLookupKlicktelURL", "https://openapi.klicktel.de/searchapi/invers");
        public readonly ConfigValue<string> ContactLookupLDAPServer = new ConfigValue<string>("ContactLookupLDAPServer", "");
        public readonly ConfigValue<int> ContactLookupLDAPServerPort = new ConfigValue<int>("ContactLookupLDAPServerPort", 389);
        public readonly ConfigValue<string> ContactLookupLDAPBaseDN = new ConfigValue<string>("ContactLookupLDAPBaseDN", "");
        public readonly ConfigValue<string> ContactLookupLDAPUser = new ConfigValue<string>("ContactLookupLDAPUser", "");
        /// <summary>
        /// A ConfigCryptoString rather than a ConfigValue, so ConfigForm shows a non-empty value
        /// only as asterisks and never displays the stored text.
        /// </summary>
        public readonly ConfigCryptoString ContactLookupLDAPPassword = new ConfigCryptoString("ContactLookupLDAPPassword", "");
        /// <summary>
        /// {0} is the number searched for.
        /// </summary>
        public readonly ConfigValue<string> ContactLookupLDAPFilter = new ConfigValue<string>("ContactLookupLDAPFilter", "(|(telephoneNumber={0})(mobile={0}))");
        /// <summary>
        /// Folder of the TwixTel program.
        /// </summary>
        public readonly ConfigValue<string> ContactLookupTwixTelPath = new ConfigValue<string>("ContactLookupTwixTelPath", "");
        public readonly ConfigValue<string> ContactLookupETVInsideUser = new ConfigValue<string>("ContactLookupETVInsideUser", "");
        public readonly ConfigCryptoString ContactLookupETVInsidePassword = new ConfigCryptoString("ContactLookupETVInsidePassword", "");
        public readonly ConfigValue<string> ContactLookupETVInsideURL = new ConfigValue<string>("ContactLookupETVInsideURL", "https://api.multisource.ch");
        /// <summary>
        /// Format string with {0} for the number.
        /// </summary>
        public readonly ConfigValue<string> ContactLookupRESTURL = new ConfigValue<string>("ContactLookupRESTURL", "");
        public readonly ConfigValue<string> ContactLookupRESTUser = new ConfigValue<string>("ContactLookupRESTUser", "");
        public readonly ConfigCryptoString ContactLookupRESTPassword = new ConfigCryptoString("ContactLookupRESTPassword", "");
        public readonly ConfigCryptoString ContactLookupRESTBearerToken = new ConfigCryptoString("ContactLookupRESTBearerToken", "");
        public readonly ConfigValue<string> ContactLookupExternalAppPath = new ConfigValue<string>("ContactLookupExternalAppPath", "");
        public readonly ConfigValue<string> ContactLookupExternalAppArguments = new ConfigValue<string>("ContactLookupExternalAppArguments", "<PhoneNumber> <OutputFile>");
        public readonly ConfigValue<int> ContactLookupExternalAppTimeout = new ConfigValue<int>("ContactLookupExternalAppTimeout", 5000);

        /// <summary>
        /// ConfigForm skips this field by name, because the run-command rules are edited in
        /// ConfigFormRunCmd.
        /// </summary>
        public readonly ConfigValue<string[]> RunCmdItems = new ConfigValue<string[]>("RunCmdItems", new string[0]);
        /// <summary>
        /// Every entry must appear in the decrypted LicenseKey for IsLicensed to return true, and
        /// an empty list makes it return false.
        /// </summary>
        public readonly ConfigValue<string[]> SIPDomains = new ConfigValue<string[]>("SIPDomains", new string[0]);
        public readonly ConfigValue<string> LicenseKey = new ConfigValue<string>("LicenseKey", "");
        #endregion

        /// <summary>
        /// Read-only here; changes go through the private field, for example when ConfigForm sets
        /// its Value property by reflection.
        /// </summary>
        public string HotKeyDialCountryCode
        {
            get { return pHotKeyDialCountryCode.Value; }
        }

        /// <summary>
        /// The four-part version, major.minor.build.revision, of the executing assembly.
        /// </summary>
        public string Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        /// <summary>
        /// The bitness of the running process: IntPtr.Size is 8 in a 64-bit process, giving "64",
        /// and 4 in a 32-bit one, giving "32".
        /// </summary>
        public string Platform
        {
            get { return (IntPtr.Size * 8).ToString(); }
        }

        /// <summary>
        /// The licence key is the ';'-separated list of licensed SIP domains, encrypted with
        /// CryptoString. Licensed when it decrypts and holds every configured SIP domain, of which
        /// there must be at least one; any failure means unlicensed.
        /// </summary>
        public bool IsLicensed()
        {
            try
            {
                string[] domains = SIPDomains.Value;
                // No configured SIP domains counts as unlicensed, because All over an empty array
                // would otherwise return true.
                if (domains.Length == 0)
                {
                    return false;
                }
                // Splitting on ';' yields the licensed domains; if Decrypt throws, the catch below
                // logs the failure and returns false.
                string[] licensed = CryptoString.Decrypt(LicenseKey.Value, ConfigValue.Zauberwort).Split(';');
                // Matching ignores case: with SIPDomains {"example.com", "Sub.Example.com"} and a
                // decrypted list "example.com;sub.example.com;example.org", both are contained, so
                // the result is true; take sub.example.com out of the list and it is false.
                return domains.All(domain => licensed.Contains(domain, StringComparer.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, without the stack trace.
                Logger.Log("License check: " + ex.Message);
                return false;
            }
        }
    }
}
