/*
 * Looks up a contact by running a configured program for each candidate number and reading its
 * JSON answer from a temporary file. Search starts with the full number and drops one more
 * trailing character per attempt, up to the inherited cutDigits. For each attempt it fills the
 * argument template's "<PhoneNumber>" and "<OutputFile>" placeholders. The first file that
 * deserializes to a non-null Address ends the loop. Without debug mode the program runs hidden,
 * with stdin closed and stderr drained, and is killed on timeout. Any exception escaping an
 * attempt ends the search with the empty, not-found Address.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows;

namespace TeamsWizard
{
    internal class ContactLookupExternalApp : ContactLookup
    {
        private bool pAppDebug = false;
        private string pAppPath = String.Empty;
        private string pAppArgs = String.Empty;
        /// <summary>
        /// Milliseconds that WaitForExit allows the program per attempt.
        /// </summary>
        private int pAppTimeout = 5000;

        public ContactLookupExternalApp()
        {
        }

        public ContactLookupExternalApp(string AppPath, string Arguments, int Timeout, bool Debug)
        {
            this.pAppPath = AppPath;
            this.pAppArgs = Arguments;
            this.pAppTimeout = Timeout;
            this.pAppDebug = Debug;
        }

        public override Address Search(string phoneNumber)
        {
            Address address = new Address();
            try
            {
                // search for full phone number first, then drop last digit and search again, until cutDigits is reached or a call is found.
                for (int i = 0; i <= this.cutDigits; i++)
                {
                    // Trimming happens before the non-digit characters are stripped, so formatting
                    // characters count too: "+49 301" with i = 1 gives "+49 30", which becomes
                    // "+4930". A cutDigits larger than the length makes Substring throw, and the
                    // outer catch then ends the search.
                    var telNumber = phoneNumber.Substring(0, phoneNumber.Length - i);
                    telNumber = Regex.Replace(telNumber, @"[^\d\+]", String.Empty);
                    string jsonResult = String.Empty;
                    // GetTempFileName creates the file empty, so a program that writes nothing
                    // leaves its length at 0.
                    var outputFilename = System.IO.Path.GetTempFileName();
                    var args = this.pAppArgs.Replace("<PhoneNumber>", telNumber);
                    args = args.Replace("<OutputFile>", outputFilename);

                    Logger.Log("ContactLookupExternalApp: CmdLine: " + this.pAppPath + ", Arguments: " + args);

                    // Process external program
                    ProcessStartInfo startInfo = new ProcessStartInfo();

                    startInfo.FileName = this.pAppPath;
                    startInfo.Arguments = args;
                    // In debug mode none of these are set, so the program's window shows and a
                    // timed-out program is not killed.
                    if (!this.pAppDebug)
                    {
                        startInfo.RedirectStandardOutput = false;
                        startInfo.RedirectStandardInput = true;
                        startInfo.RedirectStandardError = true;
                        startInfo.UseShellExecute = false;
                        startInfo.CreateNoWindow = true;
                        startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    }

                    Process process = new Process();
                    process.StartInfo = startInfo;
                    try
                    {
                        process.Start();
                        // Redirected input gets its end at once, and redirected errors are read
                        // away, so the program never waits on either pipe.
                        if (!this.pAppDebug)
                        {
                            process.StandardInput.Close();
                            process.BeginErrorReadLine();
                        }

                        // On timeout the loop still goes on to read whatever the program has
                        // written so far.
                        if (!process.WaitForExit(this.pAppTimeout))
                        {
                            Logger.Log("ContactLookupExternalApp: App timed out! " + process.ProcessName);
                            if (!this.pAppDebug)
                            {
                                process.Kill();
                                Logger.Log("ContactLookupExternalApp: App killed.");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Log("ContactLookupExternalApp: Failed to start external app: " + e.ToString());
                    }
                    process.Dispose();

                    // Read after the wait even on timeout or start failure; a zero-length file
                    // or a JSON null leads to the next, shorter number.
                    if (new FileInfo(outputFilename).Length > 0)
                    {
                        jsonResult = File.ReadAllText(outputFilename);
                    }
                    File.Delete(outputFilename);
                    if (jsonResult != String.Empty)
                    {
                        Logger.Log("ContactLookupExternalApp: Search result: " + jsonResult);
                        JsonSerializerOptions options = new JsonSerializerOptions {};
                        // Default options match property names case-sensitively. A literal JSON
                        // null gives null and moves on to the next number, while malformed JSON
                        // throws and ends the whole search through the outer catch.
                        Address found = JsonSerializer.Deserialize<TeamsWizard.Address>(jsonResult, options);
                        if (found != null)
                        {
                            address = found;
                            // IsFound is set here whatever the JSON said.
                            address.IsFound = true;
                            break;
                        }
                    }

                }

            }
            catch (Exception excep)
            {

                Logger.Log("ContactLookupExternalApp: Exception: " + excep.ToString());
            }

            return address;
        }
    }
}
