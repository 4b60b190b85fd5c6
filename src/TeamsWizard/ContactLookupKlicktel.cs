/*
 * Queries the klicktel reverse-search web API with an HTTP GET that carries the API key and number
 * in its query string, parses the JSON reply and maps the first entry of the first result onto an
 * Address. The endpoint comes from the configuration once per instance. How many trailing digits
 * may be dropped comes from the cutDigits set by the base ContactLookup.Search overload.
 */
using System;
using System.Net.Http;
using System.Text.Json;

namespace TeamsWizard
{
    /// <summary>
    /// Looks up a caller in klicktel's reverse search, which answers JSON.
    /// </summary>
    internal class ContactLookupKlicktel : ContactLookup
    {
        private readonly string pApiKey;
        /// <summary>
        /// Read once when the instance is created, so a later change to the setting takes a new
        /// instance to apply.
        /// </summary>
        private readonly string pURL = new Configuration().ContactLookupKlicktelURL.Value;

        public ContactLookupKlicktel(string apiKey)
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
                        // Example: "0301234567" with cutDigits 2 tries "0301234567", then
                        // "030123456", then "03012345"; if the second matches, Quality is 1. A
                        // cutDigits larger than the number's length makes Substring throw, and the
                        // catch returns the address unfound.
                        var telNumber = strTelNumber.Substring(0, strTelNumber.Length - i);
                        HttpResponseMessage response = client.GetAsync(pURL + "?key=" + Uri.EscapeDataString(pApiKey) + "&number=" + Uri.EscapeDataString(telNumber)).Result;
                        if (!response.IsSuccessStatusCode)
                        {
                            Logger.Log("ContactLookupKlicktel: " + (int)response.StatusCode + " " + response.ReasonPhrase);
                            break;
                        }
                        // Only results[0] is inspected; a reply that lacks response or results
                        // makes GetProperty throw KeyNotFoundException, which the catch logs.
                        JsonElement result = JsonDocument.Parse(response.Content.ReadAsStringAsync().Result).RootElement.GetProperty("response").GetProperty("results")[0];
                        if (result.GetProperty("total").GetInt32() > 0)
                        {
                            JsonElement entry = result.GetProperty("entries")[0];
                            JsonElement location = entry.GetProperty("location");
                            address.SearchString = strTelNumber;
                            address.IsFound = true;
                            address.DataSource = "klicktel";
                            // A business keeps its name in lastname, so that value becomes
                            // Organisation; any other entry type is treated as a person.
                            if (Text(entry, "entrytype") == "business")
                            {
                                address.Type = Address.AddressType.Organization;
                                address.Organisation = Text(entry, "lastname");
                            }
                            else
                            {
                                address.Type = Address.AddressType.Person;
                                address.Name = Text(entry, "lastname");
                                address.Firstname = Text(entry, "firstname");
                            }
                            // Text returns null for a missing field and concatenating null gives
                            // an empty string, so Trim leaves only whichever part exists.
                            address.AddressLine1 = (Text(location, "street") + " " + Text(location, "streetnumber")).Trim();
                            address.ZIP = Text(location, "postcode");
                            address.City = Text(location, "city");
                            address.TelephoneNumber = Text(entry.GetProperty("phonenumbers")[0], "number");
                            address.Quality = i;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log("ContactLookupKlicktel: Exception: " + e.ToString());
            }
            return address;
        }

        /// <summary>
        /// Returns null when the property is absent, so an optional field does not throw.
        /// </summary>
        private static string Text(JsonElement element, string name)
        {
            return element.TryGetProperty(name, out JsonElement value) ? value.GetString() : null;
        }
    }
}
