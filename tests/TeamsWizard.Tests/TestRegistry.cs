using Microsoft.Win32;

namespace TeamsWizard.Tests
{
    /// <summary>
    /// Writes and removes the registry values a test sets; Mono keeps them under ~/.mono/registry
    /// (HKLM under /etc/mono/registry).
    /// </summary>
    internal static class TestRegistry
    {
        internal static readonly string[] Roots = { ConfigValue.RegistryBaseGPO, ConfigValue.RegistryBaseHKCU, ConfigValue.RegistryBaseHKCUlegacy, ConfigValue.RegistryBaseHKLM };

        internal static void Set(string root, string name, object value)
        {
            Registry.SetValue(root, name, value);
        }

        internal static void Delete(string name)
        {
            foreach (string root in Roots)
            {
                RegistryKey hive = root.StartsWith("HKEY_LOCAL_MACHINE") ? Registry.LocalMachine : Registry.CurrentUser;
                using (RegistryKey key = hive.OpenSubKey(root.Substring(root.IndexOf('\\') + 1), true))
                {
                    key?.DeleteValue(name, false);
                }
            }
        }
    }
}
