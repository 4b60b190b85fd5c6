/*
 * Looks up contacts with HTTP GET requests. pURL is a format string whose {0} receives the
 * URL-encoded number. Each constructor stores the URL and credentials and calls Connect, which
 * builds one HttpClient whose base address is the URL's scheme, host and port. Its default headers
 * ask for JSON and may add Basic or Bearer authorization. Search sends only the path and query of
 * each candidate URL, trimming one more trailing character per attempt up to the inherited
 * cutDigits. It maps the first success response into an Address and reads the phone fields from
 * the raw JSON tree.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Web;

namespace TeamsWizard
{
    internal class ContactLookupREST : ContactLookup
    {
        /// <summary>
        /// Set by whichever constructor is used; Connect turns it into the client's default
        /// Authorization header, or into none.
        /// </summary>
        private enum AuthenticationType
        {
            NoAuthentication,
            BasicAuthentication,
            BearerAuthentication
        }

        internal class Token
        {
            [JsonPropertyName("access_token")]
            public string AccessToken { get; set; }

            [JsonPropertyName("token_type")]
            public string TokenType { get; set; }

            [JsonPropertyName("expires_in")]
            public int ExpiresIn { get; set; }

            [JsonPropertyName("expires_on")]
            public DateTime ExpiresOn { get; set; }

            [JsonPropertyName("refresh_token")]
            public string RefreshToken { get; set; }
        }

        /// <summary>
        /// Shape of a success response; default options need the JSON keys to match these names
        /// exactly. The two phone fields are read from the parsed tree instead of from this object.
        /// </summary>
        public class Contact
        {
            public string displayName { get; set; }
            public string firstName { get; set; }
            public string lastName { get; set; }
            public string title { get; set; }
            public string companyName { get; set; }
            public string mobilePhone { get; set; }
            public string phone { get; set; }
            public string street { get; set; }
            public string zip { get; set; }
            public string city { get; set; }
            public string country { get; set; }
            public string email { get; set; }
        }

        private AuthenticationType pAuthenticationType;
        private string pURL = String.Empty;
        private string pClientId = String.Empty;
        private string pClientSecret = String.Empty;
        private string pBearerToken = String.Empty;
        private Token pToken;
        private string pTokenURL = String.Empty;
        private string pTokenPath = String.Empty;
        private string pScope = String.Empty;

        /// <summary>
        /// Keeps only scheme, host and port of pURL, dropping path and query; Connect uses it as
        /// the base address of every request.
        /// </summary>
        private string baseURL
        {
            get
            {
                return new Uri(pURL).GetLeftPart(UriPartial.Authority);
            }
        }

        private string queryURL
        {
            get
            {
                return new Uri(pURL).GetLeftPart(UriPartial.Query);
            }
        }

        /// <summary>
        /// Holds Connect's result from the constructor; Disconnect sets it to false.
        /// </summary>
        public bool IsConnected;

        /// <summary>
        /// Shared by every request that GetREST sends. Connect creates it and Disconnect disposes
        /// it.
        /// </summary>
        HttpClient client;

        /// <summary>
        /// Creates no client, so a later Search fails inside GetREST on each attempt and returns a
        /// not-found Address.
        /// </summary>
        public ContactLookupREST()
        {

        }

        public ContactLookupREST(string URL)
        {
            this.pURL = URL;
            this.pAuthenticationType = AuthenticationType.NoAuthentication;
            // No Authorization header is added for this form.
            this.IsConnected = this.Connect();
        }

        public ContactLookupREST(string URL, string UserId, string Password)
        {
            this.pURL = URL;
            this.pClientId = UserId;
            this.pClientSecret = Password;
            this.pAuthenticationType = AuthenticationType.BasicAuthentication;
            // UserId and Password become the Basic credentials.
            this.IsConnected = this.Connect();
        }

        public ContactLookupREST(string URL, string BearerToken)
        {
            this.pURL = URL;
            this.pBearerToken = BearerToken;
            this.pAuthenticationType = AuthenticationType.BearerAuthentication;
            // The token is sent unchanged as the Bearer value.
            this.IsConnected = this.Connect();
        }

        public override Address Search(string strTelNumber)
        {
            Address address = new Address();

            try
            {
                for (int i = 0; i <= this.cutDigits; i++)
                {
                    // For example "+4930" with i = 2 gives "+49"; a cutDigits larger than the
                    // length throws, and the outer catch returns the not-found Address.
                    var telNumber = strTelNumber.Substring(0, strTelNumber.Length - i);

                    // HttpUtility.UrlEncode turns "+" into "%2b", so "+4930" is placed into the
                    // URL as "%2b4930".
                    var requestUrl = string.Format(this.pURL, HttpUtility.UrlEncode(telNumber));

                    // The host part is dropped because the client's BaseAddress supplies scheme,
                    // host and port; only path and query go into the request.
                    var requestPath = new Uri(requestUrl).PathAndQuery;

                    Contact contact = new Contact();
                    // GetREST returns null if the request throws; this number is then skipped and
                    // the next, shorter one is tried.
                    HttpResponseMessage response = GetREST(requestPath, ref contact);
                    if (response == null)
                    {
                        continue;
                    }

                    Logger.Log(response.Content.ToString());
                    // A non-success status skips this number and tries the next, shorter one.
                    if (response.IsSuccessStatusCode)
                    {
                        address.Title = contact.title;
                        address.Firstname = contact.firstName;
                        address.Name = contact.lastName;
                        address.Organisation = contact.companyName;
                        address.AddressLine1 = contact.street;
                        address.ZIP = contact.zip;
                        address.City = contact.city;
                        address.Country = contact.country;
                        address.EMail = contact.email;
                        // Records how many trailing characters were cut before the match, for
                        // example 2 when "+49" matched for "+4930".
                        address.Quality = i;
                        address.DataSource = "Generic REST";
                        address.IsFound = true;

                        // parse json to find additional fields
                        JsonNode jsonTree = JsonNode.Parse(response.Content.ReadAsStringAsync().Result);
                        // "$.mobilePhone" is the path of a top-level property, so only a property
                        // directly on the root object is found; a JSON null or a missing property
                        // leaves the field null.
                        address.MobileNumber = GetJsonNode("$.mobilePhone", jsonTree)?.ToString();
                        address.TelephoneNumber = GetJsonNode("$.phone", jsonTree)?.ToString();
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log("ContactLookupREST: Exception: " + e.ToString());
            }
            return address;
        }

        /// <summary>
        /// Builds the client and its default headers; returns false if anything throws, for example
        /// when pURL is not a valid absolute URI.
        /// </summary>
        private bool Connect()
        {
            bool result = false;

            try
            {
                client = new HttpClient();
                // When baseURL throws, the client is already created but has no base address;
                // every later relative request then throws inside GetREST and is skipped.
                client.BaseAddress = new Uri(baseURL);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                switch (this.pAuthenticationType)
                {

                    case AuthenticationType.BasicAuthentication:
                        // https://docs.microsoft.com/en-us/aspnet/web-api/overview/advanced/http-authentication
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(ASCIIEncoding.ASCII.GetBytes(this.pClientId + ":" + this.pClientSecret)));

                        break;
                    case AuthenticationType.BearerAuthentication:
                        // https://docs.microsoft.com/en-us/aspnet/web-api/overview/security/authentication-and-authorization-in-aspnet-web-api
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.pBearerToken);
                        break;
                    case AuthenticationType.NoAuthentication:
                    default:
                        break;
                }
                result = true;

            }
            catch (Exception e)
            {
                Logger.Log("Exception in " + e.Source + ": " + e.Message);
            }

            return result;
        }

        /// <summary>
        /// Disposes the shared client; later searches then fail inside GetREST on each attempt and
        /// return not found.
        /// </summary>
        public bool Disconnect()
        {
            bool result = false;

            try
            {
                this.client.Dispose();
                this.IsConnected = false;
                result = true;
            }
            catch (Exception e)
            {
                Logger.Log("Exception in " + e.Source + ": " + e.Message);
            }

            return result;


        }

        private Token GetToken()
        {
            Token result = null;
            try
            {
                if (this.pToken != null)
                {
                    if (this.pToken.ExpiresOn >= DateTime.UtcNow.AddSeconds(10))
                    {
                        result = this.pToken;
                    }
                    else if (this.pToken.RefreshToken != null)
                    {
                        result = this.GetAccessTokenByRefreshToken(this.pClientId, this.pClientSecret, this.pToken.RefreshToken);
                    }
                }

                if (result == null)
                {
                    result = this.GetAccessToken(this.pClientId, this.pClientSecret, this.pScope);
                }
            }
            catch (Exception e)
            {
                Logger.Log("Exception in " + e.Source + ": " + e.Message);
            }

            return result;

        }
        private Token GetAccessTokenByRefreshToken(string clientId, string clientSecret, string refreshToken)
        {
            Token result = null;

            try
            {
                Dictionary<string, string> loginData = new Dictionary<string, string>
                    {
                        { "grant_type", "refresh_token" },
                        { "refresh_token", refreshToken },
                        { "client_id", clientId},
                        { "client_secret", clientSecret},
                    };

                client = new HttpClient();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.BaseAddress = new Uri(pTokenURL);
                var httpResult = client.PostAsync(this.pTokenPath, new FormUrlEncodedContent(loginData)).Result;

                if (httpResult.IsSuccessStatusCode)
                {
                    string json = httpResult.Content.ReadAsStringAsync().Result;
                    if (json != string.Empty)
                    {
                        JsonSerializerOptions options = new JsonSerializerOptions { };
                        options.Converters.Add(new DateTimeConverterUsingUnixEpoch());
                        options.Converters.Add(new IntConverterUsingString());
                        result = JsonSerializer.Deserialize<Token>(json, options);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log("Exception in " + e.Source + ": " + e.Message);
            }
            return result;
        }

        private Token GetAccessToken(string clientId, string clientSecret, string resource)
        {
            Token result = null;

            Dictionary<string, string> loginData = new Dictionary<string, string>
                {
                    { "grant_type", "client_credentials" },
                    { "resource", resource },
                    { "client_id", clientId},
                    { "client_secret", clientSecret },
                };

            client = new HttpClient();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.BaseAddress = new Uri(this.pTokenURL);
            var httpResult = client.PostAsync(this.pTokenPath, new FormUrlEncodedContent(loginData)).Result;

            if (httpResult.IsSuccessStatusCode)
            {
                string json = httpResult.Content.ReadAsStringAsync().Result;
                if (json != string.Empty)
                {
                    JsonSerializerOptions options = new JsonSerializerOptions { };
                    options.Converters.Add(new DateTimeConverterUsingUnixEpoch());
                    options.Converters.Add(new IntConverterUsingString());
                    result = JsonSerializer.Deserialize<Token>(json, options);
                }
            }
            return result;
        }

        /// <summary>
        /// Sends a GET through the shared client and returns the response even when its status is
        /// not a success, so the caller can check it. responseObject is replaced only for a success
        /// with a non-empty body. If the request throws, null is returned. If only deserialization
        /// throws, the response is still returned and responseObject keeps its previous value.
        /// </summary>
        internal HttpResponseMessage GetREST<T>(string requestUri, ref T responseObject)
        {
            HttpResponseMessage result = null;
            try
            {
                HttpResponseMessage response = client.GetAsync(requestUri).Result;
                result = response;
                if (response.IsSuccessStatusCode)
                {
                    string json = response.Content.ReadAsStringAsync().Result;
                    if (json != string.Empty)
                    {
                        var options = new JsonSerializerOptions { };
                        options.Converters.Add(new DateTimeOffsetConverterUsingDateTimeParse());
                        options.Converters.Add(new IntConverterUsingString());
                        responseObject = JsonSerializer.Deserialize<T>(json, options);
                    }

                }
            }

            catch (Exception e)
            {
                Logger.Log("Exception in " + e.Source + ": " + e.Message);
            }
            return result;
        }

        /// <summary>
        /// Depth-first search through arrays and objects for the first node whose full JSON path
        /// equals path, for example "$.phone" or "$.list[0]". It returns null when nothing matches
        /// or when jsonNode is a plain value or null. A hit is also written to the console.
        /// </summary>
        private static JsonNode GetJsonNode(string path, JsonNode jsonNode)
        {
            JsonNode result = null;
            if (jsonNode is JsonArray)
            {
                JsonArray jNodes = (JsonArray)jsonNode;
                foreach (JsonNode item in jNodes)
                {
                    if (item?.GetPath() == path)
                    {
                        result = item;
                        Console.WriteLine(string.Format("Found {0}: {1}", path, result));
                        break;
                    }
                    else
                    {
                        result = GetJsonNode(path, item);
                        if (result != null)
                        {
                            break;
                        }
                    }
                }
            }
            if (jsonNode is JsonObject)
            {
                JsonObject jNodes = (JsonObject)jsonNode;
                var enumerator = jNodes.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    // A null property value has no path; the recursive call with null then returns
                    // null, and the walk continues.
                    if (enumerator.Current.Value?.GetPath() == path)
                    {
                        result = enumerator.Current.Value;
                        Console.WriteLine(string.Format("Found {0}: {1}", path, result));
                        break;
                    }
                    else
                    {
                        result = GetJsonNode(path, enumerator.Current.Value);
                        if (result != null)
                        {
                            break;
                        }
                    }
                }
            }
            return result;
        }
    }
}
