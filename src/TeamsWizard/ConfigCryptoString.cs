/*
 * Reads and writes one string setting in the registry, hiding encryption behind the Value
 * property. A read searches the GPO, HKCU, legacy HKCU and HKLM bases in that order, stops at the
 * first hit and records in Source where the value came from. It also decrypts any value that
 * starts with "encrypted:". A write encrypts the value, adds that prefix and always stores it
 * under HKCU.
 */
using System;
using Microsoft.Win32;
using System.Windows;

namespace TeamsWizard
{
    public class ConfigCryptoString : ConfigValue
    {
        private readonly string strRegValue;
        /// <summary>
        /// Holds the constructor default until a registry value is found; if no location has the
        /// value, the last value read, or the default, stays.
        /// </summary>
        private string pValue = null;
        private ConfigSource pSource;
        private readonly string prefix = "encrypted:";

        public ConfigCryptoString(string strRegValue)
        {
            this.strRegValue = strRegValue;
        }
         
        public ConfigCryptoString(string strRegValue, string defaultValue)
        {
            this.strRegValue = strRegValue;
            this.pValue = defaultValue;
        }

        public string Value
        {
            get
            {
                // Every read goes back to the registry, so Value reflects changes made outside
                // this object.
                GetValue();
                if (pValue != null && pValue.StartsWith(prefix))
                {
                    pValue = pValue.Substring(prefix.Length);
                    // The setter passes the same Zauberwort argument, so a value written through
                    // this class can be read back through it.
                    pValue = CryptoString.Decrypt(pValue, Zauberwort);
                }
                return pValue;
            }
            set
            {
                pValue = prefix + CryptoString.Encrypt(value, Zauberwort);
                // Source reads None after a write until the next read of Value looks the setting
                // up again.
                pSource = ConfigSource.None;
                SetValue();
            }
        }
         
        public ConfigSource Source
        {
            get { return pSource; }
        }

        private void GetValue()
        {
            try
            {
                pSource = ConfigSource.Default;
                object regValue = Registry.GetValue(RegistryBaseGPO, strRegValue, null);
                if (regValue != null)
                {
                    // A value that is not a string makes this cast throw; the exception is logged,
                    // Source stays Default and the later locations are not tried.
                    pValue = (string)regValue;
                    pSource = ConfigSource.GPO;
                    return;
                }
                regValue = Registry.GetValue(RegistryBaseHKCU, strRegValue, null);
                if (regValue != null)
                {
                    pValue = (string)regValue;
                    pSource = ConfigSource.HKCU;
                    return;
                }
                regValue = Registry.GetValue(RegistryBaseHKCUlegacy, strRegValue, null);
                if (regValue != null)
                {
                    pValue = (string)regValue;
                    pSource = ConfigSource.HKCU;
                    return;
                }
                regValue = Registry.GetValue(RegistryBaseHKLM, strRegValue, null);
                if (regValue != null)
                {
                    pValue = (string)regValue;
                    pSource = ConfigSource.HKLM;
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.ToString());
            }
        }

        public void SetValue()
        {
            try
            {
                Registry.SetValue(RegistryBaseHKCU, strRegValue, pValue, RegistryValueKind.String);
            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.ToString());
            }
        }
    }
}
