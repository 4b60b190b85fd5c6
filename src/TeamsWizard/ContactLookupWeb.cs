/*
 * Queries the tel.search.ch API with an HTTP GET carrying the number and API key, parses the Atom
 * XML reply and maps its first entry onto an Address. The endpoint URL is read from the
 * configuration once per instance. The cutDigits set by the base ContactLookup.Search overload
 * decides how many shortened numbers are tried.
 */
using System;
using System.Net.Http;
using System.Xml.Linq;

namespace TeamsWizard
{
    /// <summary>
    /// Looks up a caller in tel.search.ch, whose answer is an Atom feed with one entry per match.
    /// </summary>
    internal class ContactLookupWeb : ContactLookup
    {
        /// <summary>
        /// The Atom elements, such as entry, and the service's own fields live in these two XML
        /// namespaces; an element name without its namespace would not match.
        /// </summary>
        private static readonly XNamespace atom = "http://www.w3.org/2005/Atom";
        private static readonly XNamespace tel = "http://tel.search.ch/api/spec/result/1.0/";
        private readonly string pApiKey;
        /// <summary>
        /// Read once at construction, so a changed setting applies only to instances created
        /// afterwards.
        /// </summary>
        private readonly string pURL = new Configuration().ContactLookupTelsearchURL.Value;

        public ContactLookupWeb(string apiKey)
        {
            this.pApiKey = apiKey;
        }

        /// <summary>
        /// Drops one more trailing digit per try until a match is found or cutDigits is reached; a
        /// refused request ends the search.
        /// </summary>
        public override Address Search(string strTelNumber)
        {
            Address address = new Address();
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    for (int i = 0; i <= this.cutDigits; i++)
                    {
                        // Example: "0441234567" with cutDigits 1 tries "0441234567", then
                        // "044123456"; a match on the second sets Quality to 1.
                        var telNumber = strTelNumber.Substring(0, strTelNumber.Length - i);
                        HttpResponseMessage response = client.GetAsync(pURL + "?was=" + Uri.EscapeDataString(telNumber) + "&key=" + Uri.EscapeDataString(pApiKey)).Result;
                        if (!response.IsSuccessStatusCode)
                        {
                            Logger.Log("ContactLookupWeb: " + (int)response.StatusCode + " " + response.ReasonPhrase);
                            break;
                        }
                        // A feed with no entry means no match for this number, and the loop goes
                        // on to the next, shorter one.
                        XElement entry = XDocument.Parse(response.Content.ReadAsStringAsync().Result).Root.Element(atom + "entry");
                        if (entry != null)
                        {
                            address.SearchString = strTelNumber;
                            address.IsFound = true;
                            address.DataSource = "tel.search.ch";
                            // Converting a missing element to string yields null instead of
                            // throwing, so absent fields stay null.
                            if ((string)entry.Element(tel + "type") == "Organisation")
                            {
                                address.Type = Address.AddressType.Organization;
                                address.Organisation = (string)entry.Element(tel + "name");
                            }
                            else
                            {
                                address.Type = Address.AddressType.Person;
                                address.Name = (string)entry.Element(tel + "name");
                                address.Firstname = (string)entry.Element(tel + "firstname");
                            }
                            // A missing street or street number contributes an empty string, and
                            // Trim removes the leftover space.
                            address.AddressLine1 = ((string)entry.Element(tel + "street") + " " + (string)entry.Element(tel + "streetno")).Trim();
                            address.ZIP = (string)entry.Element(tel + "zip");
                            address.City = (string)entry.Element(tel + "city");
                            address.TelephoneNumber = (string)entry.Element(tel + "phone");
                            address.Quality = i;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log("ContactLookupWeb: Exception: " + e.ToString());
            }
            return address;
        }
    }
}
