using TeamsWizard;
using Xunit;

namespace TeamsWizard.Tests
{
    /// <summary>
    /// Each source is created from the settings as MainWindow.GetAddress creates it, and searched
    /// in the stand-ins that DirectoryServers starts.
    /// </summary>
    public class ContactLookupTests : IClassFixture<DirectoryServers>
    {
        private const string Anna = "+41441234567";
        private const string BeispielAG = "+41315550100";
        /// <summary>
        /// Shared by all tests. Create reads the settings anew, so a setting changed in a test
        /// applies to the next lookup created.
        /// </summary>
        private readonly Configuration config = new Configuration();

        private ContactLookup Create(ContactLookup.DatasourceType type)
        {
            switch (type)
            {
                case ContactLookup.DatasourceType.TelSearchCH:
                    return new ContactLookupWeb(config.ContactLookupTelsearchAPIKey.Value);
                case ContactLookup.DatasourceType.KlicktelDE:
                    return new ContactLookupKlicktel(config.ContactLookupKlicktelAPIKey.Value);
                case ContactLookup.DatasourceType.LDAP:
                    return new ContactLookupLDAP(config.ContactLookupLDAPServer.Value, config.ContactLookupLDAPServerPort.Value, config.ContactLookupLDAPBaseDN.Value, config.ContactLookupLDAPUser.Value, config.ContactLookupLDAPPassword.Value, config.ContactLookupLDAPFilter.Value);
                case ContactLookup.DatasourceType.TwixTel:
                    return new ContactLookupTwixtel(config.ContactLookupTwixTelPath.Value);
                case ContactLookup.DatasourceType.ETVInside:
                    return new ContactLookupETVInside(config.ContactLookupETVInsideUser.Value, config.ContactLookupETVInsidePassword.Value);
                case ContactLookup.DatasourceType.REST:
                    return new ContactLookupREST(config.ContactLookupRESTURL.Value, config.ContactLookupRESTUser.Value, config.ContactLookupRESTPassword.Value);
                default:
                    return new ContactLookupExternalApp(config.ContactLookupExternalAppPath.Value, config.ContactLookupExternalAppArguments.Value, config.ContactLookupExternalAppTimeout.Value, config.DebugLogging.Value);
            }
        }

        [Fact]
        public void TelSearch_FindsAPerson()
        {
            Address address = Create(ContactLookup.DatasourceType.TelSearchCH).Search(Anna, 0);

            Assert.True(address.IsFound);
            Assert.Equal(Address.AddressType.Person, address.Type);
            Assert.Equal("Anna Muster", address.Firstname + " " + address.Name);
            // The street line joins the street and the house number.
            Assert.Equal("Bahnhofstrasse 12, 8001 Zürich", address.AddressLine1 + ", " + address.ZIP + " " + address.City);
            Assert.Equal(0, address.Quality);
        }

        [Fact]
        public void Klicktel_FindsAnOrganisation()
        {
            Address address = Create(ContactLookup.DatasourceType.KlicktelDE).Search("+49895550100", 0);

            Assert.True(address.IsFound);
            Assert.Equal(Address.AddressType.Organization, address.Type);
            Assert.Equal("Muster GmbH", address.Organisation);
            Assert.Equal("Hauptstrasse 1, 80331 München", address.AddressLine1 + ", " + address.ZIP + " " + address.City);
        }

        [Fact]
        public void LDAP_FindsAPerson()
        {
            Address address = Create(ContactLookup.DatasourceType.LDAP).Search(Anna, 0);

            Assert.True(address.IsFound);
            Assert.Equal("Dr. Anna Muster, Example", address.Title + " " + address.Firstname + " " + address.Name + ", " + address.Organisation);
            // The directory entry also fills the mobile number and the e-mail.
            Assert.Equal("+41791234567 anna.muster@example.ch", address.MobileNumber + " " + address.EMail);
        }

        [Fact]
        public void TwixTel_FindsAnOrganisation()
        {
            Address address = Create(ContactLookup.DatasourceType.TwixTel).Search(BeispielAG, 0);

            Assert.True(address.IsFound);
            Assert.Equal(Address.AddressType.Organization, address.Type);
            Assert.Equal("Beispiel AG, Marktgasse 5, 3011 Bern", address.Organisation + ", " + address.AddressLine1 + ", " + address.ZIP + " " + address.City);
        }

        [Fact]
        public void ETVInside_FindsAnOrganisation()
        {
            Address address = Create(ContactLookup.DatasourceType.ETVInside).Search(BeispielAG, 0);

            Assert.True(address.IsFound);
            Assert.Equal(Address.AddressType.Organization, address.Type);
            Assert.Equal("Beispiel AG", address.Organisation);
            Assert.Equal(BeispielAG, address.TelephoneNumber);
        }

        [Fact]
        public void ETVInside_UnreachableService_FindsNothing()
        {
            string url = config.ContactLookupETVInsideURL.Value;
            // Nothing listens on port 1 of loopback, so the connection is refused. The search must
            // then report not found rather than throw.
            config.ContactLookupETVInsideURL.Value = "http://127.0.0.1:1";
            try
            {
                Assert.False(Create(ContactLookup.DatasourceType.ETVInside).Search(BeispielAG, 0).IsFound);
            }
            finally
            {
                // Restored in finally because the other tests read the same registry setting.
                config.ContactLookupETVInsideURL.Value = url;
            }
        }

        [Fact]
        public void REST_KeepsPhoneAndMobileApart()
        {
            Address address = Create(ContactLookup.DatasourceType.REST).Search(Anna, 0);

            Assert.True(address.IsFound);
            Assert.Equal("Anna Muster", address.Firstname + " " + address.Name);
            Assert.Equal(Anna, address.TelephoneNumber);
            // The mobile number must not overwrite the telephone number.
            Assert.Equal("+41791234567", address.MobileNumber);

            // Beispiel AG has no title (null) and no mobile number (left out).
            Assert.Equal(BeispielAG, Create(ContactLookup.DatasourceType.REST).Search(BeispielAG, 0).TelephoneNumber);
        }

        [Fact]
        public void ExternalApp_ReadsTheAddressTheAppWrites()
        {
            // The script answers only the exact number, and one dropped digit still leaves one
            // extra.
            Assert.False(Create(ContactLookup.DatasourceType.ExternalApp).Search(Anna + "89", 1).IsFound);

            Address address = Create(ContactLookup.DatasourceType.ExternalApp).Search(Anna + "89", 2);

            Assert.True(address.IsFound);
            Assert.Equal("Anna Muster", address.Firstname + " " + address.Name);
        }

        [Theory]
        [InlineData(ContactLookup.DatasourceType.TelSearchCH)]
        [InlineData(ContactLookup.DatasourceType.KlicktelDE)]
        [InlineData(ContactLookup.DatasourceType.LDAP)]
        [InlineData(ContactLookup.DatasourceType.TwixTel)]
        [InlineData(ContactLookup.DatasourceType.REST)]
        public void LongerNumber_IsFoundOnlyAfterDroppingDigits(ContactLookup.DatasourceType type)
        {
            // The number carries two digits beyond the stored entry, so dropping one digit still
            // misses it.
            Assert.False(Create(type).Search(Anna + "89", 1).IsFound);

            Address address = Create(type).Search(Anna + "89", 2);
            Assert.True(address.IsFound);
            // Quality reports the two dropped digits.
            Assert.Equal(2, address.Quality);
        }

        [Theory]
        [InlineData(ContactLookup.DatasourceType.TelSearchCH)]
        [InlineData(ContactLookup.DatasourceType.KlicktelDE)]
        [InlineData(ContactLookup.DatasourceType.LDAP)]
        [InlineData(ContactLookup.DatasourceType.TwixTel)]
        [InlineData(ContactLookup.DatasourceType.ETVInside)]
        [InlineData(ContactLookup.DatasourceType.REST)]
        [InlineData(ContactLookup.DatasourceType.ExternalApp)]
        public void UnknownNumber_IsNotFound(ContactLookup.DatasourceType type)
        {
            // No source holds this number, so each must return an address with IsFound false.
            Assert.False(Create(type).Search("+41999999999", 0).IsFound);
        }

        [Fact]
        public void RefusedKeyOrCredential_FindsNothing()
        {
            // Every source must swallow a refused key or credential and report nothing found.
            Assert.False(new ContactLookupWeb("wrong").Search(Anna, 0).IsFound);
            Assert.False(new ContactLookupKlicktel("wrong").Search(Anna, 0).IsFound);
            Assert.False(new ContactLookupETVInside(DirectoryServers.User, "wrong").Search(Anna, 0).IsFound);
            Assert.False(new ContactLookupREST(config.ContactLookupRESTURL.Value, "wrong-token").Search(Anna, 0).IsFound);
            // The admin DN with a wrong password makes the bind fail.
            Assert.False(new ContactLookupLDAP(config.ContactLookupLDAPServer.Value, config.ContactLookupLDAPServerPort.Value, config.ContactLookupLDAPBaseDN.Value, DirectoryServers.LdapAdmin, "wrong", config.ContactLookupLDAPFilter.Value).Search(Anna, 0).IsFound);
        }
    }
}
