/*
 * Searches an LDAP directory for a phone number through System.DirectoryServices and maps the
 * first matching entry's attributes onto an Address. The constructor builds the LDAP path and
 * credentials once. Search binds with them and runs the filter, widening it one step at a time
 * with a trailing wildcard, up to cutDigits dropped digits.
 */
using System;
using System.DirectoryServices;

namespace TeamsWizard
{
    /// <summary>
    /// Looks up a caller in an LDAP directory with a simple bind; an empty user binds anonymously.
    /// </summary>
    internal class ContactLookupLDAP : ContactLookup
    {
        private readonly string pPath;
        private readonly string pUser;
        private readonly string pPassword;
        private readonly string pFilter;

        /// <summary>
        /// filter is a format string with {0} for the number, e.g. (|(telephoneNumber={0})(mobile={0})).
        /// </summary>
        public ContactLookupLDAP(string server, int port, string baseDN, string user, string password, string filter)
        {
            this.pPath = "LDAP://" + server + ":" + port + "/" + baseDN;
            this.pUser = string.IsNullOrEmpty(user) ? null : user;
            // The password is dropped along with an empty user, so both are null and the bind is
            // anonymous.
            this.pPassword = string.IsNullOrEmpty(user) ? null : password;
            this.pFilter = filter;
        }

        /// <summary>
        /// A number shortened by dropped digits is searched with a trailing wildcard, so it finds
        /// the longer numbers it begins.
        /// </summary>
        public override Address Search(string strTelNumber)
        {
            Address address = new Address();
            try
            {
                // AuthenticationTypes.None selects a simple bind instead of secure (Negotiate)
                // authentication.
                using (DirectoryEntry root = new DirectoryEntry(pPath, pUser, pPassword, AuthenticationTypes.None))
                {
                    for (int i = 0; i <= this.cutDigits; i++)
                    {
                        // Example with cutDigits 1: "0441234567" is searched first, then
                        // "044123456*", which also matches "0441234568"; Quality records which try
                        // matched.
                        var telNumber = strTelNumber.Substring(0, strTelNumber.Length - i) + (i > 0 ? "*" : "");
                        // The number is inserted at every {0} in the filter.
                        using (DirectorySearcher searcher = new DirectorySearcher(root, string.Format(pFilter, telNumber)))
                        {
                            // Only the first entry is used, even when several match.
                            SearchResult result = searcher.FindOne();
                            if (result != null)
                            {
                                address.SearchString = strTelNumber;
                                address.IsFound = true;
                                address.DataSource = "LDAP";
                                // An entry without a surname (sn) counts as an organisation.
                                address.Type = Property(result, "sn") == null ? Address.AddressType.Organization : Address.AddressType.Person;
                                address.Firstname = Property(result, "givenName");
                                address.Name = Property(result, "sn");
                                address.Title = Property(result, "title");
                                // The o attribute takes precedence, and company is the fallback.
                                address.Organisation = Property(result, "o") ?? Property(result, "company");
                                address.AddressLine1 = Property(result, "street");
                                address.ZIP = Property(result, "postalCode");
                                address.City = Property(result, "l");
                                address.Country = Property(result, "c");
                                address.TelephoneNumber = Property(result, "telephoneNumber");
                                address.MobileNumber = Property(result, "mobile");
                                address.EMail = Property(result, "mail");
                                address.Quality = i;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log("ContactLookupLDAP: Exception: " + e.ToString());
            }
            return address;
        }

        /// <summary>
        /// Returns the first value of a possibly multi-valued attribute, or null when the entry
        /// lacks that attribute.
        /// </summary>
        private static string Property(SearchResult result, string name)
        {
            return result.Properties.Contains(name) ? result.Properties[name][0].ToString() : null;
        }
    }
}
