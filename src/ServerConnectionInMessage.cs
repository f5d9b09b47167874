/*
 * Incoming JSON envelope: Action names the operation, and Data is left untyped for later
 * interpretation.
 */
using Newtonsoft.Json;
using System;

namespace LorreTra
{
    class ServerConnectionInMessage
    {
        [JsonProperty("Action")]
        public string Action { get; set; }
        [JsonProperty("Data")]
        public object Data { get; set; }
    }
}
