namespace TeamsWizard
{
    /// <summary>
    /// The kinds of a run-command rule; stored in RunCmdItems as their numbers.
    /// </summary>
    public class RunCmdItem
    {
        public enum RunCmdType
        {
            Cmd,
            URL
        }

        public enum RunCmdEvent
        {
            Unknown,
            OnThePhone,
            CallingIn
        }
    }
}
