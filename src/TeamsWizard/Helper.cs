using System;
using System.Text.RegularExpressions;

namespace TeamsWizard
{
    public static class Helper
    {
        /// <summary>
        /// True when the pattern compiles as a .NET regular expression.
        /// </summary>
        public static bool IsValidRegex(string pattern)
        {
            try
            {
                new Regex(pattern);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
