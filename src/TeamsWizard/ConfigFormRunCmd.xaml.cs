/*
 * Dialog for editing rules, each of which pairs a match on a contact with a command line or URL,
 * its arguments and an event type. The constructor fills the three combo boxes, parses the stored
 * rule strings into grid rows and disables OK when the rules come from policy. OK turns the rows
 * back into strings sorted by Order and writes them through Configuration, so LoadRunCmdItems and
 * SaveRunCmdItems must agree on the field format. The classes below are the grid row, the
 * Key/Value pairs behind the combo boxes and the validation rule for the match expression.
 */
using System;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Text.RegularExpressions;

namespace TeamsWizard
{
    public partial class ConfigFormRunCmd
    {
        Configuration config;

        public ConfigFormRunCmd()
        {
            try
            {
                InitializeComponent();
                config = new Configuration();
                cmbMatchValue.ItemsSource = LoadRunCmdMatchValueEnum();
                cmbRunCmdType.ItemsSource = LoadRunCmdItemTypeEnum();
                cmbRunCmdEvent.ItemsSource = LoadRunCmdItemEventEnum();
                RunCmdItems.ItemsSource = LoadRunCmdItems();
                // OK is the only path that writes the rules, so rules set by policy stay read-only
                // here while Cancel still works.
                cmdOk.IsEnabled = config.RunCmdItems.Source != ConfigSource.GPO;
            }
            catch (Exception ex)
            {
                Logger.Log("Config RunCmd: " + ex.ToString());
            }
        }

        #region Helper 
        /// <summary>
        /// Parses stored rules of the form "matchValue":"matchExp":"cmdLine":"cmdArg":type[:event];
        /// a malformed rule is logged and skipped, and the rules after it are still loaded.
        /// </summary>
        private List<RunCmdItemDataGrid> LoadRunCmdItems()
        {
            List<RunCmdItemDataGrid> dgItems = new List<RunCmdItemDataGrid>();

            int i = 0;
            foreach (string s in config.RunCmdItems.Value)
            {
                try
                {
                    // Orders go 10, 20, 30 and advance even for a rule that fails to parse; the
                    // gaps let an edited Order such as 15 fall between two rules, because saving
                    // sorts by Order.
                    i = i + 10;
                    // Splits only on colons followed by an even number of quotes, that is, colons
                    // outside quoted fields: "contact":"a:b":"x":"":0:1 gives six fields and keeps
                    // a:b whole.
                    string[] ss = Regex.Split(s, ":(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
                    for (int x = 0; x <= ss.Length - 1; x++)
                    {
                        // An empty field makes Substring throw and skips this rule.
                        if (ss[x].Substring(0, 1) == "\"")
                        {
                            // Drops the first and last character; only the opening quote is
                            // checked.
                            ss[x] = ss[x].Substring(1, ss[x].Length - 2);
                        }
                    } 
                    // Undoes the doubled quotes written by SaveRunCmdItems; match expression,
                    // command and arguments are escaped this way.
                    ss[1] = ss[1].Replace("\"\"", "\"");
                    ss[2] = ss[2].Replace("\"\"", "\"");
                    ss[3] = ss[3].Replace("\"\"", "\"");
                    string MatchValue = ss[0];
                    string MatchExp = ss[1];
                    string CmdLine = ss[2];
                    string CmdArg = ss[3];
                    // A rule with fewer than five fields throws on this index or earlier, and the
                    // catch skips it.
                    RunCmdItem.RunCmdType CmdType = (RunCmdItem.RunCmdType)Convert.ToInt32(ss[4]);
                    RunCmdItem.RunCmdEvent CmdEvent = RunCmdItem.RunCmdEvent.CallingIn;
                    // Five-field rules carry no event and keep CallingIn; exactly six fields set
                    // the event, and rules with seven or more fields also keep CallingIn.
                    if (ss.Length == 6)
                    {
                        CmdEvent = (RunCmdItem.RunCmdEvent)Convert.ToInt32(ss[5]);
                    }
                    dgItems.Add(new RunCmdItemDataGrid()
                    {
                        Order = i,
                        MatchValue = MatchValue,
                        MatchExp = MatchExp,
                        CmdLine = CmdLine,
                        CmdArg = CmdArg,
                        CmdType = CmdType,
                        CmdEvent = CmdEvent
                    });
                }
                catch (Exception ex)
                {
                    Logger.Log("Config RunCmd: " + ex.ToString());
                }
            }
            return dgItems;
        }

        /// <summary>
        /// Builds one six-field string per row in ascending Order, with ties keeping grid order.
        /// Null fields are replaced in the row objects themselves: MatchValue becomes "contact" and
        /// the others become empty strings.
        /// </summary>
        private string[] SaveRunCmdItems(List<RunCmdItemDataGrid> RunCmdItems)
        {
            String[] ret = new string[RunCmdItems.Count];
            try
            {
                int i = 0;
                foreach (RunCmdItemDataGrid rci in RunCmdItems.OrderBy(o => o.Order).ToList())
                {
                    rci.MatchValue = (rci.MatchValue == null) ? "contact" : rci.MatchValue;
                    rci.MatchExp = (rci.MatchExp == null) ? "" : rci.MatchExp;
                    rci.CmdLine = (rci.CmdLine == null) ? "" : rci.CmdLine;
                    rci.CmdArg = (rci.CmdArg == null) ? "" : rci.CmdArg;
                    // Doubling the quotes inside the three free-text fields keeps the splitter's
                    // quote count even: a command say "hi" is written as "say ""hi""", which
                    // LoadRunCmdItems turns back into the original text.
                    ret[i] = "\"" + rci.MatchValue + "\":\"" + rci.MatchExp.Replace("\"", "\"\"") + "\":\"" + rci.CmdLine.Replace("\"", "\"\"") + "\":\"" + rci.CmdArg.Replace("\"", "\"\"") + "\":" + ((int)rci.CmdType).ToString() + ":" + ((int)rci.CmdEvent).ToString();
                    i++;
                }
            }
            catch (Exception ex)
            {
                // If a row throws, the entries from that row onward stay null and the partly
                // filled array is still returned.
                Logger.Log("Config RunCmd: " + ex.ToString());
            }
            return ret;
        }

        private List<RunCmdItemTypeEnum> LoadRunCmdItemTypeEnum()
        {
            return new List<RunCmdItemTypeEnum>()
            {
                new RunCmdItemTypeEnum(){Key = RunCmdItem.RunCmdType.Cmd, Value = "Command Line"},
                new RunCmdItemTypeEnum(){Key = RunCmdItem.RunCmdType.URL, Value = "URL"}
            };
        }

        private List<RunCmdItemEventEnum> LoadRunCmdItemEventEnum()
        {
            return new List<RunCmdItemEventEnum>()
            {
                new RunCmdItemEventEnum(){Key = RunCmdItem.RunCmdEvent.Unknown, Value = "Undefined"},
                new RunCmdItemEventEnum(){Key = RunCmdItem.RunCmdEvent.OnThePhone, Value = "On the phone"},
                new RunCmdItemEventEnum(){Key = RunCmdItem.RunCmdEvent.CallingIn, Value = "Incoming Call"}
            };
        }

        /// <summary>
        /// The only choice is contact, the same key SaveRunCmdItems writes for a row with no
        /// MatchValue.
        /// </summary>
        private List<RunCmdMatchValueEnum> LoadRunCmdMatchValueEnum()
        {
            return new List<RunCmdMatchValueEnum>()
            {
                new RunCmdMatchValueEnum(){Key = "contact", Value = "Contact"}
            };
        }
        #endregion

        #region Events
        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            // The cast relies on the constructor having set ItemsSource to the List from
            // LoadRunCmdItems; the rows are written back before the dialog closes with
            // DialogResult true.
            config.RunCmdItems.Value = SaveRunCmdItems((List<RunCmdItemDataGrid>)RunCmdItems.ItemsSource);
            this.DialogResult = true;
            this.Close();
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without writing anything, so edits made in the grid are dropped.
            this.DialogResult = false;
            this.Close();
        }
        #endregion
    }

    #region Class
    /// <summary>
    /// One grid row; Order decides the save order and is assigned 10, 20, ... on load.
    /// </summary>
    public class RunCmdItemDataGrid
    {
        public int Order { get; set; }
        public RunCmdItem.RunCmdEvent CmdEvent { get; set; }
        public string MatchValue { get; set; }
        public string MatchExp { get; set; }
        public RunCmdItem.RunCmdType CmdType { get; set; }
        public string CmdLine { get; set; }
        public string CmdArg { get; set; }
    }

    /// <summary>
    /// Key/Value pairs of this kind are built by the Load...Enum helpers as combo box item sources.
    /// </summary>
    public class RunCmdItemTypeEnum
    {
        public RunCmdItem.RunCmdType Key { get; set; }
        public string Value { get; set; }
    }

    public class RunCmdItemEventEnum
    {
        public RunCmdItem.RunCmdEvent Key { get; set; }
        public string Value { get; set; }
    }

    public class RunCmdMatchValueEnum
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Rejects an empty match expression and any pattern Helper.IsValidRegex refuses; when both
    /// checks fail, the regex message replaces the required message because it is assigned second.
    /// </summary>
    public class MatchExpValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            ValidationResult ret = new ValidationResult(true, null);
            try
            {
                String strValue = value.ToString();
                if (strValue == String.Empty)
                {
                    ret = new ValidationResult(false, "Value is required. Use .* to match all.");
                }
                if (!Helper.IsValidRegex(strValue))
                {
                    ret = new ValidationResult(false, "RegEx pattern not valid. Use .* to match all.");
                }
            }
            catch (Exception e)
            {
                // A null value makes ToString throw above, so the value is logged and reported as
                // valid.
                Logger.Log("RegEx validation rule error: " + e.Message);
            }
            return ret;
        }
    }
    #endregion
}
