/*
 * Looks up a telephone number in a REST directory API and maps the first hit into an Address. The
 * constructor that takes credentials fetches a bearer token once. Search converts the number from
 * +form to national digits and posts it to the lookup endpoint through PostREST, which takes a
 * token from GetToken and deserializes the JSON reply into ETVInsideAddress. Search then copies
 * the name, address and phone fields back, converting the numbers to +form. Every HTTP call blocks
 * on .Result, and failures are logged and end in empty or default results rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace TeamsWizard
{
    class ContactLookupETVInside : ContactLookup
    {
        /// <summary>
        /// Replaced by a fresh HttpClient on every token request and every PostREST call.
        /// </summary>
        HttpClient client = null;
        /// <summary>
        /// Set only by the credential constructor; GetToken does not store a newly fetched token
        /// here, so once this one runs low every request fetches another.
        /// </summary>
        Token AccessToken;
        string UserId = String.Empty;
        string Password = String.Empty;
        /// <summary>
        /// The API base URL is read once per instance from a new Configuration.
        /// </summary>
        string ApiURL = new Configuration().ContactLookupETVInsideURL.Value;
        /// <summary>
        /// Leaves AccessToken null, so the first request asks for a token with empty credentials.
        /// </summary>
        public ContactLookupETVInside() : base()
        {
        }

        public ContactLookupETVInside(string userId, string password) : this()
        {
            UserId = userId;
            Password = password;
            AccessToken = GetAccessToken(userId, password);
        }

        private Token GetAccessToken(string clientId, string clientSecret)
        {
            Token token = null;
            try
            {
                // Credentials travel escaped in the query string of a POST with an empty body;
                // null credentials become empty strings.
                string tokenCall = "api/auth/AccessToken?username=" + Uri.EscapeDataString(clientId ?? string.Empty) + "&password=" + Uri.EscapeDataString(clientSecret ?? string.Empty);
                client = new HttpClient();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // Relative paths resolve against this base: with a base path of /x/, the token
                // call goes to /x/api/auth/AccessToken, while the lookup path, which has a leading
                // slash, resolves from the host root to /api/etv/lookuplight.
                client.BaseAddress = new Uri(ApiURL);
                HttpResponseMessage res = client.PostAsync(tokenCall, new StringContent(string.Empty)).Result;
                if (res.IsSuccessStatusCode)
                {
                    var content = res.Content.ReadAsStringAsync().Result;
                    // A failed status or an empty body leaves the token null, which makes PostREST
                    // skip its request.
                    if (content != string.Empty)
                    {
                        var options = new JsonSerializerOptions();
                        // Deserializing expires_in sets ExpiresOn relative to the current time.
                        token = JsonSerializer.Deserialize<Token>(content, options);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.ToString());
            }
            return token;

        }

        public override Address Search(string strTelNumber)
        {
            Address oAddress = new Address();
            try
            {
                string nationalNumber = ConvertE164ToTelephoneNumber(strTelNumber);
                ETVInsideAddress eTVInsideWebResponse = new ETVInsideAddress();
                var dict = new Dictionary<string, string>()
                {
                    { "value", nationalNumber }
                };
                // If the post fails, the response stays the empty instance created above, and its
                // DataCount of 0 leads to the not-found path.
                PostREST("/api/etv/lookuplight", dict, ref eTVInsideWebResponse);
                // Without a hit the Address is returned exactly as it was constructed.
                if (eTVInsideWebResponse != null && !eTVInsideWebResponse.IsError && eTVInsideWebResponse.DataCount > 0)
                {
                    oAddress.SearchString = strTelNumber;
                    oAddress.IsFound = true;
                    // Only the first Datum, SourceInfo, EtvRecord and EntryAdd are read; an empty
                    // or missing array throws here or below, and the catch returns the fields
                    // filled so far.
                    oAddress.DataSource = "ETVInside " + eTVInsideWebResponse.Data[0].SourceInfo[0].SourceDescription;
                    // TypeCode BUS marks a business, whose name comes from Lastname; every other
                    // code is treated as a person.
                    if (eTVInsideWebResponse.Data[0].EtvRecords[0].TypeCode == "BUS")
                    {
                        oAddress.Type = Address.AddressType.Organization;
                        oAddress.Organisation = eTVInsideWebResponse.Data[0].EtvRecords[0].EntryAdds[0].Lastname;
                    }
                    else
                    {
                        oAddress.Type = Address.AddressType.Person;
                        oAddress.Firstname = eTVInsideWebResponse.Data[0].EtvRecords[0].EntryAdds[0].Firstname;
                        oAddress.Name = eTVInsideWebResponse.Data[0].EtvRecords[0].EntryAdds[0].Lastname;
                        oAddress.Title = eTVInsideWebResponse.Data[0].EtvRecords[0].EntryAdds[0].Title;
                    }
                    // Null parts become empty strings and Trim only clears the ends: Street
                    // "Main", no suffix and HouseNo "5" give "Main  5" with two inner spaces.
                    oAddress.AddressLine1 = eTVInsideWebResponse.Data[0].EtvRecords[0].EntryAdds[0].Street + " " + eTVInsideWebResponse.Data[0].EtvRecords[0].EntryAdds[0].StreetSuffix + " " + eTVInsideWebResponse.Data[0].EtvRecords[0].EntryAdds[0].HouseNo;
                    oAddress.AddressLine1 = oAddress.AddressLine1.Trim();
                    oAddress.City = eTVInsideWebResponse.Data[0].EtvRecords[0].EntryAdds[0].Location;
                    oAddress.ZIP = eTVInsideWebResponse.Data[0].EtvRecords[0].EntryAdds[0].Zip;
                    oAddress.Country = eTVInsideWebResponse.Data[0].EtvRecords[0].EntryAdds[0].Country;
                    // A null Services array throws ArgumentNullException, which the
                    // SystemException catch also handles.
                    Service sTelephone = eTVInsideWebResponse.Data[0].EtvRecords[0].EntryAdds[0].Services.FirstOrDefault(item => item.TypeGrpCode == "TEL");
                    if (sTelephone != null)
                    {
                        oAddress.TelephoneNumber = ConvertTelephoneNumberToE164(sTelephone.Value);
                        // NoPromo follows the first TEL service only; the mobile entry does not
                        // change it.
                        oAddress.NoPromo = sTelephone.IsNoAdvert;
                    }
                    Service sMobile = eTVInsideWebResponse.Data[0].EtvRecords[0].EntryAdds[0].Services.FirstOrDefault(item => item.TypeGrpCode == "NATEL");
                    if (sMobile != null)
                    {
                        oAddress.MobileNumber = ConvertTelephoneNumberToE164(sMobile.Value);
                    }
                    oAddress.Quality = 0;
                }
            }
            catch (SystemException se)
            {
                Logger.Log("ContactLookup ETVInside Exception: " + se.ToString());
            }
            return oAddress;
        }

        /// <summary>
        /// Reuses the stored token while at least 10 seconds remain; otherwise it requests a new
        /// one with the saved credentials and returns it without storing it.
        /// </summary>
        private Token GetToken()
        {
            Token token = null;
            try
            {
                if (AccessToken != null && AccessToken.ExpiresIn >= 10)
                {
                    token = AccessToken;
                }
                else
                {
                    token = GetAccessToken(UserId, Password);
                }
            }
            catch (Exception e)
            {
                Logger.Log("Exception in " + e.Source + ": " + e.Message);
            }
            return token;
        }

        internal string ConvertTelephoneNumberToE164(string telephoneNumber)
        {
            string number = String.Empty;
            try
            {
                // Removes whitespace, parentheses and slashes, then turns a 00 prefix into + and a
                // single leading 0 into +41: "044 123 45 67" becomes "0441234567" and then
                // "+41441234567".
                number = Regex.Replace(telephoneNumber, "[\\s\\(\\)\\/]", "");
                // Dashes or other characters left in the number stop both patterns from matching,
                // so such a number comes back only stripped.
                number = Regex.Replace(number, "^00([1-9]\\d+)$", "+$1");
                number = Regex.Replace(number, "^0([1-9]\\d+)$", "+41$1");
            }
            catch (Exception e)
            {
                // A null input throws in Regex.Replace, and the method returns an empty string.
                Logger.Log("Exception in " + e.Source + ": " + e.Message);
            }
            return number;
        }
        internal string ConvertE164ToTelephoneNumber(string E164)
        {
            string number = String.Empty;
            try
            {
                number = E164;
                // The +41 rule must run first; otherwise the general rule would turn +41441234567
                // into 0041441234567 instead of 0441234567.
                number = Regex.Replace(number, "^\\+41(\\d+)$", "0$1");
                number = Regex.Replace(number, "^\\+(\\d+)$", "00$1");
            }
            catch (Exception e)
            {
                // On null input, number is already null when Regex.Replace throws, so the method
                // returns null.
                Logger.Log("Exception in " + e.Source + ": " + e.Message);
            }
            return number;
        }

        /// <summary>
        /// Returns true for any success status, even with an empty body, and only then replaces
        /// responseObject; without a token no request is sent and the method returns false.
        /// </summary>
        internal bool PostREST<T>(string requestUri, object payload, ref T responseObject)
        {
            bool ret = false;
            try
            {
                Token token = GetToken();
                if (token != null)
                {
                    client = new HttpClient();
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.BaseAddress = new System.Uri(ApiURL);
                    // The payload is serialized to JSON, so Search's dictionary is sent as a body
                    // of the form {"value":"0441234567"}.
                    StringContent content = new StringContent(JsonSerializer.Serialize(payload), System.Text.Encoding.UTF8, "application/json");
                    HttpResponseMessage res = client.PostAsync(requestUri, content).Result;
                    if (res.IsSuccessStatusCode)
                    {
                        var result = res.Content.ReadAsStringAsync().Result;
                        ret = true;
                        if (result != string.Empty)
                        {
                            var options = new JsonSerializerOptions();
                            responseObject = JsonSerializer.Deserialize<T>(result, options);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log("Exception in " + e.Source + ": " + e.Message);
            }
            return ret;
        }

    }
}
