using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace TeamsWizard
{
    /// <summary>
    /// Lists every setting of Configuration with its value and source. Settings set by policy are
    /// read-only; OK writes the changed ones to HKCU, Cancel discards. The run-command rules have
    /// their own dialog.
    /// </summary>
    public partial class ConfigForm : Window
    {
        private readonly List<ConfigFormItem> pItems = new List<ConfigFormItem>();

        public ConfigForm()
        {
            try
            {
                InitializeComponent();
                Configuration config = new Configuration();
                foreach (FieldInfo field in typeof(Configuration).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (typeof(ConfigValue).IsAssignableFrom(field.FieldType) && field.Name != nameof(config.RunCmdItems))
                    {
                        pItems.Add(new ConfigFormItem(field.Name.StartsWith("p") ? field.Name.Substring(1) : field.Name, field.GetValue(config)));
                    }
                }
                ConfigItems.ItemsSource = pItems;
            }
            catch (Exception ex)
            {
                Logger.Log("Config: " + ex.ToString());
            }
        }

        private void cmdRunCmd_Click(object sender, RoutedEventArgs e)
        {
            ConfigFormRunCmd runCmd = new ConfigFormRunCmd();
            runCmd.Owner = this;
            runCmd.ShowDialog();
        }

        /// <summary>
        /// Every changed value is converted before the first one is written, so a value that
        /// does not convert leaves the dialog open and nothing saved.
        /// </summary>
        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var changes = pItems.Where(item => item.Value != item.OriginalValue).Select(item => new { item.Setting, Value = item.Parse() }).ToList();
                foreach (var change in changes)
                {
                    change.Setting.GetType().GetProperty("Value").SetValue(change.Setting, change.Value);
                }
                this.DialogResult = true;
            }
            catch (FormatException ex)
            {
                MessageBox.Show(this, ex.Message, this.Title);
            }
        }
    }

    /// <summary>
    /// A row of the configuration grid; Setting is the ConfigValue or ConfigCryptoString behind it.
    /// </summary>
    public class ConfigFormItem
    {
        public ConfigFormItem(string name, object setting)
        {
            Name = name;
            Setting = setting;
            object value = setting.GetType().GetProperty("Value").GetValue(setting);
            if (setting is ConfigCryptoString)
            {
                value = string.IsNullOrEmpty((string)value) ? "" : ConfigFormSecret;
            }
            OriginalValue = value is string[] lines ? string.Join(Environment.NewLine, lines) : Convert.ToString(value);
            Value = OriginalValue;
            Source = (ConfigSource)setting.GetType().GetProperty("Source").GetValue(setting);
        }

        private const string ConfigFormSecret = "********";
        public string Name { get; }
        public object Setting { get; }
        public string OriginalValue { get; }
        public string Value { get; set; }
        public ConfigSource Source { get; }
        public bool IsReadOnly
        {
            get { return Source == ConfigSource.GPO; }
        }

        /// <summary>
        /// The edited text as the setting's type: bool, int, string, or one line per entry.
        /// </summary>
        public object Parse()
        {
            Type type = Setting.GetType().GetProperty("Value").PropertyType;
            if (type == typeof(string[]))
            {
                return Value.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
            return Convert.ChangeType(Value, type);
        }
    }
}
