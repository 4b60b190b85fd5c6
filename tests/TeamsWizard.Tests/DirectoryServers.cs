using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TeamsWizard.Tests
{
    /// <summary>
    /// Starts the stand-in directory server from stubs/ and Debian's slapd with a small LDIF on
    /// loopback ports, and points the lookup settings at them and at the stand-ins of TwixTel and an
    /// external app; Dispose stops both and removes the settings.
    /// </summary>
    public class DirectoryServers : IDisposable
    {
        internal const string Key = "test-key";
        internal const string User = "wizard";
        internal const string Password = "pa55word";
        internal const string Token = "test-token";
        internal const string LdapAdmin = "cn=admin,dc=example,dc=ch";
        internal const string LdapPassword = "secret";
        private static readonly string[] Settings =
        {
            "ContactLookupTelsearchURL", "ContactLookupTelsearchAPIKey", "ContactLookupKlicktelURL", "ContactLookupKlicktelAPIKey",
            "ContactLookupETVInsideURL", "ContactLookupETVInsideUser", "ContactLookupETVInsidePassword",
            "ContactLookupRESTURL", "ContactLookupRESTUser", "ContactLookupRESTPassword", "ContactLookupTwixTelPath",
            "ContactLookupExternalAppPath", "ContactLookupLDAPServer", "ContactLookupLDAPServerPort", "ContactLookupLDAPBaseDN"
        };
        private const string Ldif = @"dn: dc=example,dc=ch
objectClass: dcObject
objectClass: organization
dc: example
o: Example

dn: cn=Anna Muster,dc=example,dc=ch
objectClass: inetOrgPerson
cn: Anna Muster
givenName: Anna
sn: Muster
title: Dr.
o: Example
street: Bahnhofstrasse 12
postalCode: 8001
l: Zuerich
telephoneNumber: +41441234567
mobile: +41791234567
mail: anna.muster@example.ch
";
        private const string ExternalApp = "#!/bin/sh\n[ \"$1\" = \"+41441234567\" ] && printf '{\"Firstname\":\"Anna\",\"Name\":\"Muster\",\"DataSource\":\"External\"}' > \"$2\"\nexit 0\n";
        /// <summary>
        /// A fresh folder per run keeps parallel or leftover runs apart. Dispose deletes it.
        /// </summary>
        private readonly string pFolder = Path.Combine(Path.GetTempPath(), "TeamsWizardTests" + Guid.NewGuid().ToString("N"));
        private readonly Process pServer;
        private readonly Process pSlapd;

        public DirectoryServers()
        {
            string stubs = Path.GetDirectoryName(typeof(DirectoryServers).Assembly.Location);
            // Walks up from the test assembly's folder to the first folder holding stubs.
            while (!Directory.Exists(Path.Combine(stubs, "stubs")))
            {
                stubs = Path.GetDirectoryName(stubs);
            }
            stubs = Path.Combine(stubs, "stubs");
            Directory.CreateDirectory(Path.Combine(pFolder, "db"));
            Configuration config = new Configuration();

            // The server accepts only these credentials, so the tests can also try wrong ones.
            pServer = Start("python3", $"\"{stubs}/directory_server.py\" --key {Key} --user {User} --password {Password} --token {Token}");
            // The port is the third space-separated word of the server's first output line.
            // ReadLine blocks until the server prints it.
            string url = "http://127.0.0.1:" + pServer.StandardOutput.ReadLine().Split(' ')[2];
            config.ContactLookupTelsearchURL.Value = url + "/tel/";
            config.ContactLookupTelsearchAPIKey.Value = Key;
            config.ContactLookupKlicktelURL.Value = url + "/klicktel/";
            config.ContactLookupKlicktelAPIKey.Value = Key;
            config.ContactLookupETVInsideURL.Value = url;
            config.ContactLookupETVInsideUser.Value = User;
            config.ContactLookupETVInsidePassword.Value = Password;
            // {0} stays literal for the REST lookup to fill with the number.
            config.ContactLookupRESTURL.Value = url + "/rest/{0}";
            config.ContactLookupRESTUser.Value = User;
            config.ContactLookupRESTPassword.Value = Password;
            // The stubs folder serves as the TwixTel folder.
            config.ContactLookupTwixTelPath.Value = stubs;

            string app = Path.Combine(pFolder, "lookup.sh");
            File.WriteAllText(app, ExternalApp);
            // Waited for, since the script must be executable before any lookup runs it.
            Start("chmod", "+x " + app).WaitForExit();
            config.ContactLookupExternalAppPath.Value = app;

            string conf = Path.Combine(pFolder, "slapd.conf");
            File.WriteAllText(conf, string.Join("\n", "include /etc/ldap/schema/core.schema", "include /etc/ldap/schema/cosine.schema",
                "include /etc/ldap/schema/inetorgperson.schema", "modulepath /usr/lib/ldap", "moduleload back_mdb", "database mdb",
                "suffix \"dc=example,dc=ch\"", $"rootdn \"{LdapAdmin}\"", $"rootpw {LdapPassword}", $"directory {pFolder}/db", ""));
            File.WriteAllText(Path.Combine(pFolder, "data.ldif"), Ldif);
            // slapadd writes the LDIF into the database before slapd opens it, so it must finish
            // first.
            Start("/usr/sbin/slapadd", $"-f {conf} -l {pFolder}/data.ldif").WaitForExit();
            // Binding to port 0 lets the system pick a free port, which is released again for
            // slapd to take.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            pSlapd = Start("/usr/sbin/slapd", $"-f {conf} -h ldap://127.0.0.1:{port}/ -d 0");
            // Polls up to 100 times at 100 ms each, about 10 seconds, and goes on even if slapd
            // never answers.
            for (int i = 0; i < 100 && !Accepts(port); i++)
            {
                Thread.Sleep(100);
            }
            // The lookup binds anonymously here: under Mono, closing an authenticated connection
            // races with the LDAP library's reader thread and now and then crashes the test host.
            config.ContactLookupLDAPServer.Value = "127.0.0.1";
            config.ContactLookupLDAPServerPort.Value = port;
            config.ContactLookupLDAPBaseDN.Value = "dc=example,dc=ch";
        }

        public void Dispose()
        {
            // Both servers are killed, not stopped gently. The settings are removed afterwards so
            // later runs start from the defaults.
            pServer.Kill();
            pSlapd.Kill();
            foreach (string name in Settings)
            {
                TestRegistry.Delete(name);
            }
            // The recursive delete also removes the database folder.
            Directory.Delete(pFolder, true);
        }

        private static Process Start(string program, string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(program, arguments);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            return Process.Start(startInfo);
        }

        private static bool Accepts(int port)
        {
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", port))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
