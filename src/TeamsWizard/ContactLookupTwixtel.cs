using System;
using System.Diagnostics;
using System.IO;

namespace TeamsWizard
{
    /// <summary>
    /// Looks up a caller in the TwixTel directory by running its search program, which takes the
    /// number as its argument and prints one match per line with the tab-separated fields type
    /// (Person or Organisation), name, first name, street, ZIP, city and phone.
    /// </summary>
    internal class ContactLookupTwixtel : ContactLookup
    {
        internal const string SearchProgram = "TwixSearch";
        private readonly string pPath;

        /// <summary>
        /// path is the folder of the TwixTel program.
        /// </summary>
        public ContactLookupTwixtel(string path)
        {
            this.pPath = path;
        }

        /// <summary>
        /// Drops one more trailing digit per run until a match is printed or cutDigits is reached.
        /// </summary>
        public override Address Search(string strTelNumber)
        {
            Address address = new Address();
            try
            {
                for (int i = 0; i <= this.cutDigits; i++)
                {
                    var telNumber = strTelNumber.Substring(0, strTelNumber.Length - i);
                    ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(pPath, SearchProgram), telNumber);
                    startInfo.UseShellExecute = false;
                    startInfo.RedirectStandardOutput = true;
                    startInfo.CreateNoWindow = true;
                    string line;
                    using (Process process = Process.Start(startInfo))
                    {
                        line = process.StandardOutput.ReadLine();
                        process.StandardOutput.ReadToEnd();
                        process.WaitForExit();
                    }
                    if (!string.IsNullOrEmpty(line))
                    {
                        string[] fields = line.Split('\t');
                        address.SearchString = strTelNumber;
                        address.IsFound = true;
                        address.DataSource = "TwixTel";
                        if (fields[0] == "Organisation")
                        {
                            address.Type = Address.AddressType.Organization;
                            address.Organisation = fields[1];
                        }
                        else
                        {
                            address.Type = Address.AddressType.Person;
                            address.Name = fields[1];
                            address.Firstname = fields[2];
                        }
                        address.AddressLine1 = fields[3];
                        address.ZIP = fields[4];
                        address.City = fields[5];
                        address.TelephoneNumber = fields[6];
                        address.Quality = i;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log("ContactLookupTwixtel: Exception: " + e.ToString());
            }
            return address;
        }
    }
}
