/*
 * Holds the JSON login reply: a key, a logged-in flag and a licence expiry time.
 */
using Newtonsoft.Json;
using System;

namespace LorreTra
{
    class ServerConnectionLoginResult
    {
        [JsonProperty("Key")]
        public string Key { get; set; }
        [JsonProperty("LoggedIn")]
        public bool LoggedIn { get; set; }
        /// <summary>
        /// This is a non-nullable DateTime, so an absent field leaves DateTime.MinValue. A JSON
        /// null fails deserialization.
        /// </summary>
        [JsonProperty("LicExpiresAt")]
        public DateTime LicExpiresAt { get; set; }
    }
}
