/*
 * Bearer token reply from the lookup API's token call.
 */
using System;
using System.Text.Json.Serialization;

namespace TeamsWizard
{
    class Token
    {
        [JsonPropertyName("access_token")]
        public string AccessToken { get; set; }
        [JsonPropertyName("token_type")]
        public string TokenType { get; set; }
        /// <summary>
        /// Stores an absolute expiry: expires_in 3600 sets ExpiresOn to now plus one hour, and
        /// reading it at once gives just under 3599 seconds, truncated to 3598.
        /// </summary>
        [JsonPropertyName("expires_in")]
        public int ExpiresIn { get { return (int)ExpiresOn.Subtract(DateTime.Now.AddSeconds(1)).TotalSeconds; } set { ExpiresOn = DateTime.Now.AddSeconds(value); } }
        [JsonPropertyName("expires_on")]
        public DateTime ExpiresOn { get; set; }
        [JsonPropertyName("refresh_token")]
        public string RefreshToken { get; set; }
    }
}
