using System;
using Microsoft.Win32;

namespace TeamsWizard
{
    public enum ConfigSource
    {
        None,
        Default,
        GPO,
        HKCU,
        HKLM
    }

    /// <summary>
    /// The registry roots a setting is looked up in, in this order: policy, user, legacy user,
    /// machine; and the passphrase secrets and the licence key are encrypted with.
    /// </summary>
    public abstract class ConfigValue
    {
        public const string RegistryBaseGPO = @"HKEY_CURRENT_USER\Software\Policies\TeamsWizard";
        public const string RegistryBaseHKCU = @"HKEY_CURRENT_USER\Software\TeamsWizard\Config";
        public const string RegistryBaseHKCUlegacy = @"HKEY_CURRENT_USER\Software\TeamsWizard";
        public const string RegistryBaseHKLM = @"HKEY_LOCAL_MACHINE\Software\TeamsWizard";
        internal const string Zauberwort = "TeamsWizard:Abrakadabra";
    }

    /// <summary>
    /// A typed registry setting (bool and int as DWORD, string as REG_SZ, string[] as
    /// REG_MULTI_SZ), read fresh on every get; the first root that holds it wins, else the default.
    /// A set always writes to HKCU.
    /// </summary>
    public class ConfigValue<T> : ConfigValue
    {
        private readonly string strRegValue;
        private readonly T pDefault;

        public ConfigValue(string strRegValue, T defaultValue)
        {
            this.strRegValue = strRegValue;
            this.pDefault = defaultValue;
        }

        public T Value
        {
            get
            {
                ConfigSource source;
                return GetValue(out source);
            }
            set
            {
                try
                {
                    object regValue = value is bool b ? (b ? 1 : 0) : (object)value;
                    Registry.SetValue(RegistryBaseHKCU, strRegValue, regValue);
                }
                catch (Exception ex)
                {
                    Logger.Log("Exception: " + ex.ToString());
                }
            }
        }

        public ConfigSource Source
        {
            get
            {
                ConfigSource source;
                GetValue(out source);
                return source;
            }
        }

        private T GetValue(out ConfigSource source)
        {
            string[] roots = { RegistryBaseGPO, RegistryBaseHKCU, RegistryBaseHKCUlegacy, RegistryBaseHKLM };
            ConfigSource[] sources = { ConfigSource.GPO, ConfigSource.HKCU, ConfigSource.HKCU, ConfigSource.HKLM };
            try
            {
                for (int i = 0; i < roots.Length; i++)
                {
                    object regValue = Registry.GetValue(roots[i], strRegValue, null);
                    if (regValue != null)
                    {
                        source = sources[i];
                        return (T)Convert.ChangeType(regValue, typeof(T));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.ToString());
            }
            source = ConfigSource.Default;
            return pDefault;
        }
    }
}
